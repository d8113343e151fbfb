/*
 * Moves a spawned projectile in a straight line each frame once Initialize has given it speed,
 * damage and direction. Each frame it also raycasts ahead, by that frame's travel distance,
 * against the chosen layers to find a hit. A hit, whether by raycast or by trigger contact,
 * damages the first IDamageable found on the collider or its parents, spawns the optional impact
 * effect and destroys the bullet. A bullet that hits nothing is destroyed when its lifetime runs
 * out.
 */
using Code.Gameplay.Core;
using UnityEngine;

namespace Code.Gameplay.Weapons
{
    public class Bullet : MonoBehaviour
    {
        [SerializeField] private float lifeTime = 3f;
        /// <summary>
        /// -1 sets every bit, so by default the raycast tests all layers.
        /// </summary>
        [SerializeField] private LayerMask hitLayers = -1;
        [SerializeField] private GameObject impactEffect;
        [SerializeField] private AudioClip impactSound;

        private float _speed;
        private float _damage;
        private Vector3 _direction;
        private bool _isInitialized;
        
        private AudioSource _audioSource;

        public void Initialize(float speed, float damage, Vector3 direction)
        {
            _speed = speed;
            _damage = damage;
            // Normalized so the bullet covers exactly _speed units per second, whatever the length
            // of the passed vector.
            _direction = direction.normalized;
            _isInitialized = true;
            _audioSource = GetComponent<AudioSource>();
            
            // The lifetime countdown starts at initialization, not at spawn.
            Destroy(gameObject, lifeTime);
        }

        private void Update()
        {
            // Before Initialize runs, speed and direction are unset, so the bullet stays still.
            if (!_isInitialized)
                return;

            transform.position += _direction * (_speed * Time.deltaTime);
            transform.rotation = Quaternion.LookRotation(_direction);

            // The cast length is one frame's travel: at speed 50 and 60 fps it reaches about 0.83
            // units ahead.
            if (Physics.Raycast(transform.position, _direction, out var hit, _speed * Time.deltaTime, hitLayers))
            {
                HitTarget(hit);
            }
        }

        private void HitTarget(RaycastHit hit)
        {
            var damageable = hit.collider.GetComponentInParent<IDamageable>();
            damageable?.TakeDamage(_damage);
            
            if (impactEffect)
                Instantiate(impactEffect, hit.point, Quaternion.LookRotation(hit.normal));

            if (impactSound && _audioSource)
            {
                // The bullet is destroyed below, so the sound plays from a source of its own.
                AudioSource.PlayClipAtPoint(impactSound, hit.point, _audioSource.volume);
            }

            Destroy(gameObject);
        }

        private void OnTriggerEnter(Collider other)
        {
            var damageable = other.GetComponentInParent<IDamageable>();
            damageable?.TakeDamage(_damage);
            
            if (impactEffect != null)
            {
                // Trigger contact gives no surface normal, so the effect uses the bullet's
                // position and no rotation.
                Instantiate(impactEffect, transform.position, Quaternion.identity);
            }

            Destroy(gameObject);
        }
    }
}
