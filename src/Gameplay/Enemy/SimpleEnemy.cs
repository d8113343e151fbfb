/*
 * Drives a basic ranged enemy: within detectionRange it turns toward the target, closes in until
 * attackRange, fires when the cooldown and line of sight allow, and backs away inside
 * stopDistance, all on the horizontal plane through a CharacterController. Damage is forwarded to
 * its HealthSystem, whose death event disables the behaviour, spawns a health pickup and destroys
 * the enemy. The weapon, target and health system are resolved or spawned in Awake and Start.
 */
using UnityEngine;
using Code.Gameplay.Core;
using Code.Gameplay.Weapons;
using Code.Gameplay.Character.Core;
using Code.Gameplay.Character.Stats;

namespace Code.Gameplay.Enemy
{
    public class SimpleEnemy : MonoBehaviour, IDamageable
    {
        [SerializeField] private HealthSystem healthSystem;
        [SerializeField] private WeaponBase weapon;
        [SerializeField] private Transform weaponPoint;
        [SerializeField] private Transform firePoint;
        [SerializeField] private Transform target; // Player target
        [SerializeField] private float moveSpeed = 3f;
        [SerializeField] private float rotationSpeed = 5f;
        [SerializeField] private float detectionRange = 20f;
        [SerializeField] private float attackRange = 15f;
        [SerializeField] private float stopDistance = 5f;
        [SerializeField] private float attackCooldown = 1f;
        [SerializeField] private LayerMask obstacleMask;
        
        private float lastAttackTime;
        private bool isAttacking;
        private CharacterController characterController;
        
        /// <summary>
        /// With no HealthSystem the enemy counts as dead, so Update does nothing.
        /// </summary>
        public bool IsAlive => healthSystem != null && healthSystem.IsAlive;
        
        private void Awake()
        {
            // Get or add CharacterController
            characterController = GetComponent<CharacterController>();
            // Ensures Move has a CharacterController to act on even when the prefab lacks one.
            if (characterController == null)
            {
                characterController = gameObject.AddComponent<CharacterController>();
            }
            
            // Get health system
            if (healthSystem == null)
            {
                healthSystem = GetComponent<HealthSystem>();
            }
        }
        
        private void Start()
        {
            if (weapon)
            {
                // The serialized weapon is treated as a prefab: a copy is spawned on weaponPoint,
                // given the fire point, reloaded, and becomes the weapon used from here on.
                weapon = Instantiate(weapon.gameObject, weaponPoint).GetComponent<WeaponBase>();
                weapon._firePoint = firePoint;
                weapon.Reload();
                // The cooldown is overwritten to just exceed the fire rate: a FireRate of 0.5
                // gives 0.51.
                attackCooldown = weapon.FireRate + 0.01f;
            }
            
            if (healthSystem != null)
            {
                healthSystem.OnDied += HandleDeath;
            }
            
            // Find player if no target assigned
            if (target == null)
            {
                // Falls back to the first CharacterProvider in the scene as the player.
                CharacterProvider player = FindFirstObjectByType<CharacterProvider>();
                if (player != null)
                    target = player.transform;
            }
        }
        
        private void Update()
        {
            if (!IsAlive || target == null) return;
            
            // With the default ranges 20, 15 and 5: at 18 the enemy approaches, at 10 it only
            // attacks, at 3 it attacks and backs away, and beyond 20 it idles.
            float distanceToTarget = Vector3.Distance(transform.position, target.position);
            
            // Check if target is in detection range
            if (distanceToTarget <= detectionRange)
            {
                RotateTowardsTarget();
                
                // Attack if in attack range
                if (distanceToTarget <= attackRange)
                {
                    Attack();
                    
                    // Move away if too close
                    if (distanceToTarget < stopDistance)
                    {
                        MoveAway();
                    }
                }
                else
                {
                    // Move towards target
                    MoveTowardsTarget();
                }
            }
        }
        
        private void RotateTowardsTarget()
        {
            Vector3 directionToTarget = (target.position - transform.position).normalized;
            directionToTarget.y = 0; // Keep rotation on the horizontal plane
            
            Quaternion targetRotation = Quaternion.LookRotation(directionToTarget);
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * rotationSpeed);
        }
        
        private void MoveTowardsTarget()
        {
            Vector3 directionToTarget = (target.position - transform.position).normalized;
            // The step uses the flattened vector as is, so a height difference to the target
            // shortens it.
            directionToTarget.y = 0;
            
            characterController.Move(directionToTarget * (moveSpeed * Time.deltaTime));
        }
        
        private void MoveAway()
        {
            Vector3 directionAwayFromTarget = (transform.position - target.position).normalized;
            directionAwayFromTarget.y = 0;
            
            characterController.Move(directionAwayFromTarget * (moveSpeed * Time.deltaTime));
        }
        
        /// <summary>
        /// The cooldown timer is reset before the ammo check, so a reload also uses up one attack
        /// slot. Example: with attackCooldown 0.51 and the last attack at 10.0, the next is allowed
        /// at 10.51 or later.
        /// </summary>
        private void Attack()
        {
            // Check cooldown
            if (Time.time - lastAttackTime < attackCooldown) return;
            if (!weapon) return;
            // Check if there's line of sight (no obstacles)
            if (!HasLineOfSight()) return;
            
            lastAttackTime = Time.time;
            
            if (weapon.CurrentAmmo <= 0)
            {
                weapon.Reload();
                return;
            }
            
            // Each attack is a new trigger pull, which a semi-automatic weapon needs.
            weapon.StopShooting();
            weapon.StartShooting();
        }
        
        /// <summary>
        /// Casts from weaponPoint to the target against obstacleMask only: no hit means a clear
        /// line, and a hit counts only if the collider's own transform is the target.
        /// </summary>
        private bool HasLineOfSight()
        {
            if (!target) return false;
            
            Vector3 directionToTarget = (target.position - weaponPoint.position).normalized;
            float distanceToTarget = Vector3.Distance(weaponPoint.position, target.position);
            
            RaycastHit hit;
            if (Physics.Raycast(weaponPoint.position, directionToTarget, out hit, distanceToTarget, obstacleMask))
            {
                // Check if we hit the player or an obstacle
                return hit.collider.transform == target;
            }
            
            return true; // No obstacles in the way
        }
        
        private void HandleDeath()
        {
            // Disable this enemy behavior
            this.enabled = false;
            
            // Spawn an item
            GameObject go = Instantiate(Resources.Load<GameObject>("Prefabs/HealthBuff"));
            // The pickup is placed one unit below the enemy's position, and the enemy object is
            // removed a second later.
            go.transform.position =  new Vector3 (transform.position.x, transform.position.y - 1f, transform.position.z);
            
            Destroy(this.gameObject, 1f);
        }
        
        // IDamageable implementation
        public void TakeDamage(float damage)
        {
            // Forwards to the HealthSystem; without one the damage is dropped.
            healthSystem?.TakeDamage(damage);
        }

        public Transform GetTransform() { return transform; }
    }
}
