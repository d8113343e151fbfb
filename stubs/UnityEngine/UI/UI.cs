// Stand-in for the Unity engine's uGUI and TextMesh Pro: buttons, images and text that hold their state.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = new(1f, 1f, 1f, 1f);
        public bool raycastTarget = true;

        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
    }

    public class Button : Behaviour
    {
        public ButtonClickedEvent onClick = new();

        public class ButtonClickedEvent
        {
            private Action _calls;

            public void AddListener(Action call) => _calls += call;

            public void RemoveListener(Action call) => _calls -= call;

            public void Invoke() => _calls?.Invoke();
        }
    }
}

namespace TMPro
{
    public class TMP_Text : Graphic
    {
    }
}
