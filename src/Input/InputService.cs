/*
 * Wraps an InputActionAsset and turns its action callbacks into properties that can be polled. A
 * button action sets its bool true when performed and false when canceled. A vector action stores
 * the read value, or zero on cancel. Callbacks are registered once, in the constructor. Maps are
 * found by position: index 0 is read as the main menu map and index 1 as gameplay, and EnableMap
 * and DisableMap index the same list by the ActionMapping value.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Code.Input
{
    public class InputService : IInputService
    {
        public Vector2 MainMenuParallax { get; private set; }
        public Vector2 LookInput { get; private set; }
        public Vector2 MoveInput { get; private set; }
        /// <summary>
        /// Stays true from performed until canceled, so it reads as held rather than as a press
        /// lasting one frame.
        /// </summary>
        public bool JumpPressed { get; private set; }
        public bool SprintHeld { get; private set; }
        public bool AttackPressed { get; private set; }
        
        private readonly InputActionAsset _inputActionAsset;
        
        private InputAction _lmbInteractAction;

        public InputService(InputActionAsset inputActionAsset)
        {
            _inputActionAsset = inputActionAsset;
            SetupInputCallbacks();
        }

        private void SetupInputCallbacks()
        {
            SetupMainMenuInputCallbacks();
            SetupGameplayInputCallbacks();
        }

        private void SetupGameplayInputCallbacks()
        {
            // Index 1 must be the gameplay map, and the action names below must match it exactly.
            var map = _inputActionAsset.actionMaps[1];
            BindVector2(map, "Move", vector2 => MoveInput = vector2);
            BindVector2(map, "Look", vector2 => LookInput = vector2);
            BindButton(map, "Jump", b => JumpPressed = b);
            BindButton(map, "Sprint", b => SprintHeld = b);
            BindButton(map, "Attack", b => AttackPressed = b);
        }

        private void SetupMainMenuInputCallbacks()
        {
            var map = _inputActionAsset.actionMaps[0];
            // Parallax reads a screen-space pointer position, which MainMenuController compares
            // with the screen centre.
            BindVector2(map, "Parallax", v => MainMenuParallax = v);
        }

        private void BindButton(InputActionMap map, string actionName, Action<bool> setter)
        {
            var action = map.FindAction(actionName);
            // A missing action is skipped silently, and its property keeps its default value.
            if (action == null)
                return;

            action.performed += _ => setter(true);
            action.canceled += _ => setter(false);
        }
        
        private void BindVector2(InputActionMap map, string actionName, Action<Vector2> setter)
        {
            var action = map.FindAction(actionName);
            if (action == null)
                return;

            action.performed += ctx => setter(ctx.ReadValue<Vector2>());
            // Reset to zero on cancel, so releasing a stick or key stops the motion instead of
            // leaving the last value.
            action.canceled += _ => setter(Vector2.zero);
        }
        
        private void BindAxis(InputActionMap map, string actionName, Action<float> setter)
        {
            var action = map.FindAction(actionName);
            if (action == null)
                return;

            action.performed += ctx => setter(ctx.ReadValue<float>());
            action.canceled += _ => setter(0f);
        }

        /// <summary>
        /// The integer value of ActionMapping must equal the map's index in the asset.
        /// </summary>
        public void EnableMap(ActionMapping actionMap) => 
            _inputActionAsset.actionMaps[(int)actionMap].Enable();
        
        public void DisableMap(ActionMapping actionMap) => 
            _inputActionAsset.actionMaps[(int)actionMap].Disable();
        
        /// <summary>
        /// Binds by raw map and action indices and only to performed, so no cancel is delivered to
        /// the handler.
        /// </summary>
        public void DebugBindAction(int mapId, int actionId, Action<InputAction.CallbackContext> action) => 
            _inputActionAsset.actionMaps[mapId].actions[actionId].performed += action;
        
        public void DebugUnbindAction(int mapId, int actionId, Action<InputAction.CallbackContext> action) => 
            _inputActionAsset.actionMaps[mapId].actions[actionId].performed -= action;
    }
}
