/*
 * Feeds player input to the character each frame. Update reads the input service and camera, packs
 * a CharacterInputs snapshot for the controller, then maps attack, scroll, R and number keys to
 * the weapon inventory. Services and the camera are looked up in Start, and death reported by the
 * health system disables player control. Move and jump come through the input service, while
 * scroll and keys are read from Unity's legacy input.
 */
using Code.DI;
using UnityEngine;
using Code.Input;
using Code.Gameplay.Camera;
using Code.Gameplay.Character.Controller;
using Code.Gameplay.Character.Inventory;
using Code.Gameplay.Character.Stats;

namespace Code.Gameplay.Character.Core
{
    public class CharacterProvider : MonoBehaviour
    {
        [SerializeField] private CustomCharacterController customCharacterController;
        [SerializeField] private Transform cameraFollowPoint;
        [SerializeField] private HealthSystem healthSystem;
        [SerializeField] private WeaponInventory weaponInventory;
    
        private IInputService _inputService;
        private CameraController _cameraController;
    
        public HealthSystem HealthSystem => healthSystem;
    
        private void Start()
        {
            // Without a DIContainer this stays null, and HandleCharacterInput then does nothing
            // every frame.
            _inputService = FindFirstObjectByType<DIContainer>()?.Resolve<IInputService>();
            _inputService?.EnableMap(ActionMapping.Gameplay);
            _cameraController = FindFirstObjectByType<CameraController>();
        
            // Subscribe to health events
            if (healthSystem != null)
            {
                healthSystem.OnDied += HandleDeath;
            }
        }
    
        /// <summary>
        /// Disabling this component stops Update, so no further input reaches the controller or
        /// weapons.
        /// </summary>
        private void HandleDeath()
        {
            // Disable player control
            this.enabled = false;
            if (customCharacterController != null)
                customCharacterController.enabled = false;
            if (weaponInventory != null)
                weaponInventory.StopShootingCurrentWeapon();
        
            Debug.Log("Character died!");
        }
    
        private void HandleCharacterInput()
        {
            // Any missing dependency skips the whole frame, weapons included; HandleWeaponInput
            // relies on this check for its unchecked _inputService.
            if (_inputService == null || _cameraController == null || 
                customCharacterController == null) return;
        
            CharacterInputs characterInputs = new CharacterInputs();

            var moveInput =  _inputService.MoveInput;
            // Input y maps to forward and x to right.
            characterInputs.MoveAxisForward = moveInput.y;
            characterInputs.MoveAxisRight = moveInput.x;
            characterInputs.SprintPressed = _inputService.SprintHeld;
            characterInputs.JumpPressed = _inputService.JumpPressed;
            characterInputs.CameraRotation = _cameraController.GetCameraRotation();
            characterInputs.CameraPlanarDirection = _cameraController.GetPlanarDirection();
        
            customCharacterController.SetInputs(ref characterInputs);
            
            // Handle weapon inputs
            HandleWeaponInput();
        }
    
        /// <summary>
        /// StartShooting is sent each frame AttackPressed is true, and StopShooting each frame it
        /// is false.
        /// </summary>
        private void HandleWeaponInput()
        {
            if (weaponInventory == null) return;
        
            // Shooting
            if (_inputService.AttackPressed)
            {
                weaponInventory.ShootCurrentWeapon();
            }
            else
            {
                weaponInventory.StopShootingCurrentWeapon();
            }
        
            // Cycle weapons with scroll wheel
            float scrollDelta = UnityEngine.Input.GetAxis("Mouse ScrollWheel");
            // Any positive scroll selects the next weapon and any negative one the previous, one
            // weapon per frame regardless of size.
            if (scrollDelta > 0)
            {
                weaponInventory.NextWeapon();
            }
            else if (scrollDelta < 0)
            {
                weaponInventory.PreviousWeapon();
            }
        
            // Reload with R key
            if (UnityEngine.Input.GetKeyDown(KeyCode.R))
            {
                weaponInventory.ReloadCurrentWeapon();
            }
        
            // Weapon switching with number keys
            for (int i = 0; i < 9; i++)
            {
                // KeyCode.Alpha1 to Alpha9 are consecutive, so key 3 gives i = 2 and selects the
                // third weapon; indexes beyond the inventory are ignored by SwitchWeapon.
                if (UnityEngine.Input.GetKeyDown(KeyCode.Alpha1 + i))
                {
                    weaponInventory.SwitchWeapon(i);
                }
            }
        }
    
        private void Update()
        {
            HandleCharacterInput();
        }
    
        private void OnDestroy()
        {
            if (healthSystem != null)
            {
                healthSystem.OnDied -= HandleDeath;
            }
        }
    }
}
