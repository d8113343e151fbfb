/*
 * Pickup that heals a Player-tagged collider's HealthSystem by healthBuff when entered, then
 * destroys itself even if none was found.
 */
using UnityEngine;

namespace Code.Gameplay.Character.Stats
{
    public class HealthBuff : MonoBehaviour
    {
        [SerializeField] private int healthBuff = 50;
    
        private void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Player")) return;
    
            other.GetComponent<HealthSystem>()?.Heal(healthBuff);
        
            Destroy(gameObject);
        }
    }
}
