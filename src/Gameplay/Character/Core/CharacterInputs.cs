/*
 * Per-frame input snapshot built by CharacterProvider and passed by reference into the character
 * controller.
 */
using UnityEngine;

namespace Code.Gameplay.Character.Core
{
    public struct CharacterInputs
    {
        public float MoveAxisForward;
        public float MoveAxisRight;
        
        public Quaternion CameraRotation;
        public Vector3 CameraPlanarDirection;
        
        public bool JumpPressed;
        public bool SprintPressed;
    }
}
