using Code.Gameplay.Character.Core;
using UnityEngine;
using KinematicCharacterController;

namespace Code.Gameplay.Character.Controller
{
    /// <summary>
    /// Turns raw axes into camera-relative world movement and a yaw-only facing.
    /// </summary>
    public class CharacterInputHandler
    {
        private readonly float _sprintAngleThresholdCos;
        
        public Vector3 MoveInputVector { get; set; }
        public Vector3 LookInputVector { get; set; }
        public bool IsSprinting { get; set; }
        public Quaternion FirstPersonCameraRotation { get; set; }
        public bool ShouldApplyCameraRotation { get; private set; }

        public CharacterInputHandler(float sprintAngleThreshold)
        {
            // Stored as a cosine. A threshold of 30° gives about 0.866.
            _sprintAngleThresholdCos = Mathf.Cos(Mathf.Deg2Rad * sprintAngleThreshold);
        }

        /// <summary>
        /// Sprinting compares only the forward axis with the cosine: at 30°, forward 0.9 sprints
        /// and 0.8 does not. Diagonal input (1,1) is clamped to about (0.71,0.71).
        /// </summary>
        public void ProcessInputs(
            ref CharacterInputs inputs,
            KinematicCharacterMotor motor)
        {
            // Check if sprinting
            IsSprinting = inputs.SprintPressed && inputs.MoveAxisForward > _sprintAngleThresholdCos;
            
            // Calculate movement vector
            var moveInputVector = Vector3.ClampMagnitude(
                new Vector3(inputs.MoveAxisRight, 0f, inputs.MoveAxisForward), 
                1f);

            // Process first person inputs
            HandleFirstPersonInputs(ref inputs, moveInputVector, motor);
        }

        private void HandleFirstPersonInputs(
            ref CharacterInputs inputs,
            Vector3 moveInputVector,
            KinematicCharacterMotor motor)
        {
            // Extract horizontal rotation from camera (first person only uses horizontal rotation)
            FirstPersonCameraRotation = ExtractHorizontalRotation(inputs.CameraRotation, motor);
            ShouldApplyCameraRotation = true;
            
            // Transform movement relative to camera's forward direction (planar)
            var cameraPlanarRotation = Quaternion.LookRotation(
                inputs.CameraPlanarDirection, 
                motor.CharacterUp);
            
            MoveInputVector = cameraPlanarRotation * moveInputVector;
            LookInputVector = inputs.CameraPlanarDirection;
        }

        private static Quaternion ExtractHorizontalRotation(Quaternion cameraRotation, KinematicCharacterMotor motor)
        {
            // Get camera's forward direction
            var cameraForward = cameraRotation * Vector3.forward;
            
            // Project it onto the horizontal plane (remove vertical component)
            var horizontalForward = Vector3.ProjectOnPlane(cameraForward, Vector3.up).normalized;
            
            // Handle edge cases
            if (horizontalForward.sqrMagnitude < 0.01f)
            {
                // Looking straight up or down leaves almost no horizontal forward. Keeping the
                // current facing avoids a zero-length LookRotation.
                horizontalForward = motor.CharacterForward;
            }
            
            // Return rotation that looks in the horizontal direction
            return Quaternion.LookRotation(horizontalForward, motor.CharacterUp);
        }
    }
}
