/*
 * Contract for things that take damage, expose their transform and report liveness.
 */
using UnityEngine;

namespace Code.Gameplay.Core
{
    public interface IDamageable
    {
        void TakeDamage(float damage);
        Transform GetTransform();
        bool IsAlive { get; }
    }
}
