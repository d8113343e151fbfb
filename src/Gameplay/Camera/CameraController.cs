/*
 * Orbits a camera around a follow target from look input. Horizontal input turns a stored planar
 * direction about world up, and vertical input moves a clamped pitch angle; the two combine into a
 * target rotation the camera eases toward each LateUpdate. Position tracks the target with
 * frame-rate independent smoothing and no offset. The input service comes from the DIContainer in
 * Start, and the resulting rotation and planar direction are read to steer the character.
 */
using Code.DI;
using Code.Input;
using UnityEngine;

namespace Code.Gameplay.Camera
{
    public class CameraController : MonoBehaviour
    {
        [SerializeField]
        private float rotationSpeed = 0.3f;
        [SerializeField] 
        private float rotationSharpness = 50f;
        [SerializeField] 
        private float followSharpness = 50f;
        [SerializeField] 
        private float defaultVerticalAngle;
        [SerializeField] 
        private float minVerticalAngle = -60f;
        [SerializeField] 
        private float maxVerticalAngle = 60f;
        [SerializeField] 
        private Transform followTransform;
    
        private UnityEngine.Camera _camera;
        private Vector3 _currentFollowPosition;
        private Vector3 _planarDirection;
        private float _targetVerticalAngle;
        private IInputService _inputService;

        private void Awake()
        {
            _camera = GetComponent<UnityEngine.Camera>();
                
            // Without a Camera component the script disables itself, so LateUpdate never runs and
            // Initialize is skipped.
            if (!_camera)
            {
                enabled = false;
                return;
            }
                
            Initialize();
        }
        
        /// <summary>
        /// Start runs after every Awake of the objects loaded with it, so a Bootstrapper in the
        /// same scene has registered the service by then.
        /// </summary>
        private void Start()
        {
            _inputService = FindFirstObjectByType<DIContainer>()
                .Resolve<IInputService>();
        }

        private void Initialize()
        {
            _targetVerticalAngle = Mathf.Clamp(
                defaultVerticalAngle,
                minVerticalAngle,
                maxVerticalAngle);

            _planarDirection = followTransform != null 
                ? followTransform.forward 
                : Vector3.forward;

            _currentFollowPosition = followTransform != null 
                ? followTransform.position 
                : Vector3.zero;
        }

        private void LateUpdate()
        {
            if (followTransform)
            {
                UpdateCamera(Time.deltaTime, GetLookInput());
            }
        }
        
        private void UpdateCamera(float deltaTime, Vector3 lookInput)
        {
            HandleRotation(deltaTime, lookInput);
            HandlePosition(deltaTime);
        }
        
        /// <summary>
        /// Look input is used as a per-frame angle, not scaled by deltaTime: x of 10 with
        /// rotationSpeed 0.3 turns the planar direction 3 degrees. Slerp clamps its factor
        /// deltaTime * rotationSharpness, so at 50 and a 0.02 s frame it reaches 1 and the camera
        /// snaps to the target.
        /// </summary>
        private void HandleRotation(float deltaTime, Vector3 lookInput)
        {
            // Horizontal rotation (planar)
            var horizontalRotation = Quaternion.Euler(
                Vector3.up * (lookInput.x * rotationSpeed));
            
            _planarDirection = horizontalRotation * _planarDirection;

            // Calculate base rotation
            var planarRotation = Quaternion.LookRotation(
                _planarDirection, 
                followTransform.up);

            // Vertical rotation
            _targetVerticalAngle -= (lookInput.y * rotationSpeed);
            // Subtracting y means positive y lowers the pitch, which in Unity's Euler X tilts the
            // view upward. Example: angle 58, y of -10, speed 0.3 gives 61, clamped to 60.
            _targetVerticalAngle = Mathf.Clamp(
                _targetVerticalAngle,
                minVerticalAngle,
                maxVerticalAngle);

            var verticalRotation = Quaternion.Euler(
                _targetVerticalAngle, 
                0f, 
                0f);

            // Combine rotations
            var targetRotation = planarRotation * verticalRotation;

            // Smooth rotation
            transform.rotation = Quaternion.Slerp(
                transform.rotation,
                targetRotation,
                deltaTime * rotationSharpness);
        }

        /// <summary>
        /// Blend factor is 1 - e^(-followSharpness*dt): at 50 and 0.02 s the camera covers about
        /// 0.63 of the gap per frame.
        /// </summary>
        private void HandlePosition(float deltaTime)
        {
            // Smooth follow
            _currentFollowPosition = Vector3.Lerp(
                _currentFollowPosition,
                followTransform.position,
                1f - Mathf.Exp(-followSharpness * deltaTime));

            transform.position = _currentFollowPosition;
        }

        private Vector3 GetLookInput()
        {
            return _inputService.LookInput;
        }
        
        public Quaternion GetCameraRotation() => transform.rotation;
        
        public Vector3 GetPlanarDirection() => _planarDirection;
    }
}
