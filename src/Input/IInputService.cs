/*
 * Input abstraction: switches named action maps on and off and exposes per-frame look, move, jump,
 * sprint and attack values, plus raw binding hooks addressed by numeric map and action ids.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Code.Input
{
    /// <summary>
    /// Names the maps passed to EnableMap and DisableMap.
    /// </summary>
    public enum ActionMapping
    {
        MainMenu,
        Gameplay,
        UI,
    }
    
    public interface IInputService
    {
        void EnableMap(ActionMapping actionMap);
        void DisableMap(ActionMapping actionMap);
        
        Vector2 MainMenuParallax { get; }
        
        Vector2 LookInput { get; }
        Vector2 MoveInput { get; }
        bool JumpPressed { get; }
        bool SprintHeld { get; }
        bool AttackPressed { get; }
        
        void DebugBindAction(int mapId, int actionId, System.Action<InputAction.CallbackContext> action);

        void DebugUnbindAction(int mapId, int actionId, System.Action<InputAction.CallbackContext> action);
    }
}
