/*
 * Computes grounded velocity for the motor: keeps speed along the ground surface, eases toward a
 * camera-relative target speed, and applies a queued jump. The jump flag set by RequestJump
 * persists until a jump is applied or cancelled, and applying one starts the controller's
 * cooldown.
 */
using UnityEngine;
using KinematicCharacterController;

namespace Code.Gameplay.Character.Controller
{
    public class GroundMovementSystem
    {
        private readonly float _maxStableMoveSpeed;
        private readonly float _sprintMoveSpeed;
        private readonly float _stableMovementSharpness;
        private readonly float _jumpSpeed;
        
        public bool JumpRequested { get; private set; }

        public GroundMovementSystem(
            float maxStableMoveSpeed,
            float sprintMoveSpeed,
            float stableMovementSharpness,
            float jumpSpeed)
        {
            _maxStableMoveSpeed = maxStableMoveSpeed;
            _sprintMoveSpeed = sprintMoveSpeed;
            _stableMovementSharpness = stableMovementSharpness;
            _jumpSpeed = jumpSpeed;
        }

        /// <summary>
        /// Only sets the flag; false leaves an earlier request pending.
        /// </summary>
        public void RequestJump(bool jumpPressed)
        {
            if (jumpPressed)
            {
                JumpRequested = true;
            }
        }

        public void CancelJumpRequest()
        {
            JumpRequested = false;
        }

        public void UpdateVelocity(
            ref Vector3 currentVelocity,
            CharacterInputHandler inputHandler,
            KinematicCharacterMotor motor,
            float deltaTime)
        {
            // Redirecting the old velocity along the surface but restoring its magnitude keeps
            // speed when the ground slope changes.
            var currentVelocityMagnitude = currentVelocity.magnitude;
            var groundNormal = motor.GroundingStatus.GroundNormal;

            // Project velocity onto ground plane
            currentVelocity = motor.GetDirectionTangentToSurface(currentVelocity, groundNormal) * currentVelocityMagnitude;

            // Calculate movement direction
            var inputRight = Vector3.Cross(inputHandler.MoveInputVector, motor.CharacterUp);
            // Two cross products turn the planar input into a direction along the ground: on flat
            // ground, forward input (0,0,1) comes back as (0,0,1). Its length is then reset to the
            // input's magnitude.
            var reorientedInput = Vector3.Cross(groundNormal, inputRight).normalized * inputHandler.MoveInputVector.magnitude;

            // Determine target speed based on sprint state
            var targetSpeed = inputHandler.IsSprinting ? _sprintMoveSpeed : _maxStableMoveSpeed;
            var targetVelocity = reorientedInput * targetSpeed;

            // Smooth acceleration
            currentVelocity = Vector3.Lerp(
                currentVelocity,
                targetVelocity,
                1f - Mathf.Exp(-_stableMovementSharpness * deltaTime));

            // Handle jump
            if (JumpRequested)
            {
                // Replaces the velocity's component along CharacterUp with jumpSpeed: an up
                // component of -2 and a jumpSpeed of 10 leave 10.
                currentVelocity += 
                    (motor.CharacterUp * _jumpSpeed) - 
                    Vector3.Project(currentVelocity, motor.CharacterUp);
                
                JumpRequested = false;
                // Keeps the motor from snapping back to the ground for 0.1 s so the jump can leave
                // it.
                motor.ForceUnground(0.1f);
            
                // Start the character controller's jump cooldown
                CustomCharacterController customController =
                    motor.CharacterController as CustomCharacterController;
                
                if (customController != null)
                {
                    customController.TriggerJump();
                }
            }
        }
    }
}
