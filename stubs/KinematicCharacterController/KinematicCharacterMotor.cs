// Stand-in for the Kinematic Character Controller package: the motor, the callbacks it makes on its
// character controller, and its grounding report. It moves by velocity and finds the ground by a short ray;
// it does not collide with walls.
using UnityEngine;

namespace KinematicCharacterController
{
    public struct HitStabilityReport
    {
    }

    public struct CharacterGroundingReport
    {
        public bool IsStableOnGround;
        public Vector3 GroundNormal;
    }

    public interface ICharacterController
    {
        void BeforeCharacterUpdate(float deltaTime);
        void UpdateRotation(ref Quaternion currentRotation, float deltaTime);
        void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime);
        void PostGroundingUpdate(float deltaTime);
        void AfterCharacterUpdate(float deltaTime);
        bool IsColliderValidForCollisions(Collider coll);
        void OnGroundHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport);
        void OnMovementHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport);
        void ProcessHitStabilityReport(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint,
            Vector3 atCharacterPosition, Quaternion atCharacterRotation, ref HitStabilityReport hitStabilityReport);
        void OnDiscreteCollisionDetected(Collider hitCollider);
    }

    public class KinematicCharacterMotor : MonoBehaviour
    {
        private const float GroundProbeHeight = 0.5f;
        private const float GroundProbeDepth = 0.1f;

        public ICharacterController CharacterController;
        public CharacterGroundingReport GroundingStatus;

        private Vector3 _velocity;
        private float _forceUngroundTime;

        public Transform Transform => transform;

        public Vector3 CharacterUp => transform.up;

        public Vector3 CharacterForward => transform.forward;

        public Vector3 GetDirectionTangentToSurface(Vector3 direction, Vector3 surfaceNormal) =>
            Vector3.Cross(surfaceNormal, Vector3.Cross(direction, CharacterUp)).normalized;

        /// <summary>
        /// In the package this argument defaults to 0.1 seconds; here it must be given.
        /// </summary>
        public void ForceUnground(float time) => _forceUngroundTime = time;

        /// <summary>
        /// This stub never calls IsColliderValidForCollisions, OnGroundHit, OnMovementHit,
        /// ProcessHitStabilityReport or OnDiscreteCollisionDetected. The package's motor calls them
        /// during its probes and sweeps.
        /// </summary>
        private void FixedUpdate()
        {
            if (CharacterController == null)
            {
                return;
            }

            var deltaTime = Time.deltaTime;
            CharacterController.BeforeCharacterUpdate(deltaTime);
            var rotation = transform.rotation;
            CharacterController.UpdateRotation(ref rotation, deltaTime);
            transform.rotation = rotation;
            CharacterController.UpdateVelocity(ref _velocity, deltaTime);
            transform.position += _velocity * deltaTime;

            _forceUngroundTime -= deltaTime;
            var groundFound = Physics.Raycast(transform.position + CharacterUp * GroundProbeHeight,
                CharacterUp * -1f, out var hit, GroundProbeHeight + GroundProbeDepth, -1);
            GroundingStatus.IsStableOnGround = _forceUngroundTime <= 0f && groundFound;
            if (GroundingStatus.IsStableOnGround)
            {
                transform.position = hit.point;
                GroundingStatus.GroundNormal = hit.normal;
            }

            CharacterController.PostGroundingUpdate(deltaTime);
            CharacterController.AfterCharacterUpdate(deltaTime);
        }
    }
}
