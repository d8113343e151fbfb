/*
 * Airborne velocity step: only adds gravity times deltaTime to the passed velocity, so horizontal
 * speed carries over unchanged.
 */
using UnityEngine;

namespace Code.Gameplay.Character.Controller
{
    public class AirMovementSystem
    {
        private readonly Vector3 _gravity;

        public AirMovementSystem(Vector3 gravity)
        {
            _gravity = gravity;
        }

        public void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime)
        {
            currentVelocity += _gravity * deltaTime;
        }
    }
}
