/*
 * Adapts the kinematic motor's callback interface to this game's movement. SetInputs turns raw
 * inputs into camera-relative movement through CharacterInputHandler and queues jumps. The motor
 * then calls UpdateRotation and UpdateVelocity, which apply the horizontal camera rotation and
 * pick ground or air movement by grounding status. A jump cooldown is started by
 * GroundMovementSystem through TriggerJump and counted down in AfterCharacterUpdate.
 */
using Code.Gameplay.Character.Core;
using UnityEngine;
using KinematicCharacterController;

namespace Code.Gameplay.Character.Controller
{
    public class CustomCharacterController : MonoBehaviour, ICharacterController
    {
        [SerializeField] private KinematicCharacterMotor motor;
        [SerializeField] private Transform characterTransform;
        
        [SerializeField]
        private float sprintAngleThreshold;
        [SerializeField] 
        private float maxStableMoveSpeed;
        [SerializeField] 
        private float sprintMoveSpeed;
        [SerializeField] 
        private float stableMovementSharpness;
        [SerializeField] 
        private float jumpSpeed;
        [SerializeField]
        private float jumpCooldownDuration;
        [SerializeField] 
        private Vector3 gravity;
        
        private float _jumpCooldownTimer;
        private CharacterInputHandler _inputHandler;
        private GroundMovementSystem _groundMovement;
        private AirMovementSystem _airMovement;

        private float JumpCooldownDuration => jumpCooldownDuration;
        public bool CanJump => _jumpCooldownTimer <= 0f;

        /// <summary>
        /// Order matters: the helpers must exist before SetupCharacter writes to the input handler.
        /// </summary>
        private void Start()
        {
            InitializeComponents();
            SubscribeToMotor();
            SetupCharacter();
        }

        private void InitializeComponents()
        {
            _inputHandler = new CharacterInputHandler(sprintAngleThreshold);
        
            _groundMovement = new GroundMovementSystem(
                maxStableMoveSpeed,
                sprintMoveSpeed,
                stableMovementSharpness,
                jumpSpeed
            );
                
            _airMovement = new AirMovementSystem(
                gravity
            );
        }

        private void SubscribeToMotor()
        {
            // From here on the motor calls this object's ICharacterController methods.
            motor.CharacterController = this;
        }

        private void SetupCharacter()
        {
            // Seeds the stored rotation with the motor's current one so UpdateRotation does not
            // turn the character before any input arrives.
            _inputHandler.FirstPersonCameraRotation = motor.Transform.rotation;
        }
        
        public void SetInputs(ref CharacterInputs inputs)
        {
            _inputHandler.ProcessInputs(ref inputs, motor);
            
            // A press during cooldown is dropped; RequestJump(false) does not clear a request
            // already queued.
            if (inputs.JumpPressed && CanJump)
            {
                _groundMovement.RequestJump(true);
            }
            else
            {
                _groundMovement.RequestJump(false);
            }
        }

        public void UpdateRotation(ref Quaternion currentRotation, float deltaTime)
        {
            // The character takes the camera-derived horizontal rotation on each motor update.
            currentRotation = _inputHandler.FirstPersonCameraRotation;
        }

        /// <summary>
        /// The null-conditional calls skip movement while Start has not yet built the systems.
        /// </summary>
        public void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime)
        {
            // Apply movement based on ground state
            if (motor.GroundingStatus.IsStableOnGround)
            {
                _groundMovement?.UpdateVelocity(ref currentVelocity, _inputHandler, motor, deltaTime);
            }
            else
            {
                _airMovement?.UpdateVelocity(ref currentVelocity, deltaTime);
            }
        }
        
        public void TriggerJump()
        {
            // Example: a duration of 0.5 and motor steps of 0.02 s give 25 steps before CanJump is
            // true again.
            _jumpCooldownTimer = JumpCooldownDuration;
        }

        /// <summary>
        /// These callbacks are required by ICharacterController and do nothing here.
        /// </summary>
        public void BeforeCharacterUpdate(float deltaTime) { }

        public void PostGroundingUpdate(float deltaTime) { }

        public void AfterCharacterUpdate(float deltaTime)
        {
            // Counts down and clamps at zero, so CanJump becomes true once the cooldown has
            // elapsed.
            _jumpCooldownTimer -= deltaTime;
        
            if (_jumpCooldownTimer < 0f)
            {
                _jumpCooldownTimer = 0f;
            }
        }

        public bool IsColliderValidForCollisions(Collider coll)
        {
            // Every collider is treated as solid for the motor.
            return true;
        }

        public void OnGroundHit(
            Collider hitCollider,
            Vector3 hitNormal,
            Vector3 hitPoint,
            ref HitStabilityReport hitStabilityReport) { }

        public void OnMovementHit(
            Collider hitCollider,
            Vector3 hitNormal,
            Vector3 hitPoint,
            ref HitStabilityReport hitStabilityReport) { }

        public void ProcessHitStabilityReport(
            Collider hitCollider,
            Vector3 hitNormal,
            Vector3 hitPoint,
            Vector3 atCharacterPosition,
            Quaternion atCharacterRotation,
            ref HitStabilityReport hitStabilityReport) { }

        public void OnDiscreteCollisionDetected(Collider hitCollider) { }
    }
}
