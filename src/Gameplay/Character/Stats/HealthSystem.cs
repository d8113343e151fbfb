/*
 * Tracks hit points between zero and maxHealth, reporting every change through OnHealthChanged and
 * reaching zero through OnDied. Once dead, both damage and healing are ignored, so OnDied is
 * raised at most once.
 */
using System;
using UnityEngine;
using Code.Gameplay.Core;

namespace Code.Gameplay.Character.Stats
{
    public class HealthSystem : MonoBehaviour, IDamageable
    {
        [SerializeField] private float maxHealth = 100f;
        [SerializeField] private float currentHealth;
        
        public event Action<float, float> OnHealthChanged;
        public event Action OnDied;
        
        public float CurrentHealth => currentHealth;
        public float MaxHealth => maxHealth;
        public float HealthPercentage => currentHealth / maxHealth;
        public bool IsAlive => currentHealth > 0;
        
        private void Awake()
        {
            // Overwrites any inspector value for currentHealth, so every instance starts full.
            currentHealth = maxHealth;
        }
        
        public void TakeDamage(float damage)
        {
            if (!IsAlive) return;
                
            // Example: 30 health and 50 damage give 0, which raises the change event and then Die.
            currentHealth = Mathf.Max(0, currentHealth - damage);
            OnHealthChanged?.Invoke(currentHealth, maxHealth);
                
            if (currentHealth <= 0)
            {
                Die();
            }
        }
        
        public void Heal(float amount)
        {
            if (!IsAlive) return;
                
            // Capped at maxHealth: 80 plus 50 gives 100.
            currentHealth = Mathf.Min(maxHealth, currentHealth + amount);
            OnHealthChanged?.Invoke(currentHealth, maxHealth);
        }
        
        private void Die()
        {
            OnDied?.Invoke();
        }

        public Transform GetTransform() { return transform; }
    }
}
