// Stand-in for Unity's Input System: the actions asset read from its JSON, its maps and actions, and the
// device controls that the host sets by binding path.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    public class InputActionAsset
    {
        public InputActionMap[] actionMaps { get; private set; }

        public static InputActionAsset FromJson(string json)
        {
            using var document = JsonDocument.Parse(json);
            var asset = new InputActionAsset
            {
                actionMaps = document.RootElement.GetProperty("maps").EnumerateArray()
                    .Select(map => new InputActionMap(map)).ToArray(),
            };
            InputSystem.Assets.Add(asset);
            return asset;
        }
    }

    public class InputActionMap
    {
        internal bool Enabled;

        internal InputActionMap(JsonElement map)
        {
            var bindings = map.GetProperty("bindings").EnumerateArray()
                .Select(b => (action: b.GetProperty("action").GetString(), path: b.GetProperty("path").GetString()))
                .ToArray();
            actions = map.GetProperty("actions").EnumerateArray()
                .Select(a => a.GetProperty("name").GetString())
                .Select(name => new InputAction(name, bindings.Where(b => b.action == name).Select(b => b.path).ToArray()))
                .ToArray();
        }

        public InputAction[] actions { get; }

        public InputAction FindAction(string actionNameOrId) => actions.FirstOrDefault(a => a.name == actionNameOrId);

        public void Enable() => Enabled = true;

        public void Disable() => Enabled = false;
    }

    public class InputAction
    {
        internal readonly string[] Paths;

        internal InputAction(string name, string[] paths)
        {
            this.name = name;
            Paths = paths;
        }

        internal string name { get; }

        public event Action<CallbackContext> performed;

        public event Action<CallbackContext> canceled;

        internal void Actuate(object value, bool released) =>
            (released ? canceled : performed)?.Invoke(new CallbackContext(value));

        public struct CallbackContext
        {
            private readonly object _value;

            internal CallbackContext(object value)
            {
                _value = value;
            }

            public T ReadValue<T>() where T : struct => (T)_value;
        }
    }

    /// <summary>
    /// The devices: a control holds the value it is set to, and each action of an enabled map bound to it is
    /// performed with that value, or canceled when the value returns to zero.
    /// </summary>
    public static class InputSystem
    {
        internal static readonly List<InputActionAsset> Assets = new();

        public static void SetControl(string path, object value)
        {
            var released = value is Vector2 v ? v.x == 0f && v.y == 0f : (float)value == 0f;
            foreach (var action in Assets.SelectMany(a => a.actionMaps).Where(m => m.Enabled)
                         .SelectMany(m => m.actions).Where(a => a.Paths.Contains(path)).ToArray())
            {
                action.Actuate(value, released);
            }
        }
    }
}
