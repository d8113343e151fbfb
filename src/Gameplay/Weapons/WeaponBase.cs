/*
 * Holds a weapon's ammo, fire timing and audio settings, spawns Bullet projectiles from a fire
 * point, and runs the reload and bolt-cycling delays as coroutines. Callers drive it through three
 * calls. StartShooting and StopShooting set the trigger state that Shoot reads for each fire mode,
 * and Reload moves reserve ammo into the magazine after reloadTime. Subclasses set weaponType and
 * fireMode in Awake after calling the base, and can hook OnShoot, which runs after every shot.
 * fireRate is a minimum interval in seconds between shots, not a number of shots per second.
 */
using System;
using System.Collections;
using Code.Gameplay.Camera;
using UnityEngine;

namespace Code.Gameplay.Weapons
{
    public abstract class WeaponBase : MonoBehaviour
    {
        [SerializeField] protected WeaponType weaponType;
        [SerializeField] protected string weaponName;
        [SerializeField] protected FireMode fireMode;
        [SerializeField] protected int currentAmmo;
        
        [SerializeField] protected float damage = 20f;
        /// <summary>
        /// Minimum seconds between shots; it also throttles the empty sound. The default 0.5 allows
        /// at most two shots a second.
        /// </summary>
        [SerializeField] protected float fireRate = 0.5f;
        [SerializeField] protected float bulletSpeed = 50f;
        [SerializeField] protected int magazineSize = 10;
        [SerializeField] protected int reserveAmmo = 30;
        [SerializeField] protected float reloadTime = 1.5f;
        /// <summary>
        /// Divided by 100 and used as the radius of a random offset added to the forward vector,
        /// not a true angle in degrees.
        /// </summary>
        [SerializeField] protected float spreadAngle = 1f;

        /// <summary>
        /// When left unset, Start falls back to the camera controller's transform.
        /// </summary>
        public Transform _firePoint;
        [SerializeField] protected GameObject bulletPrefab;
        [SerializeField] protected ParticleSystem muzzleFlash;

        [SerializeField] protected AudioClip shootSound;
        [SerializeField] protected AudioClip reloadSound;
        [SerializeField] protected AudioClip emptySound;
        protected AudioSource audioSource;

        protected bool isShooting;
        protected bool isReloading;
        /// <summary>
        /// Set by the first semi-automatic shot and cleared only by StopShooting.
        /// </summary>
        protected bool firedThisPull;
        protected bool isCyclingBolt;
        protected float lastShotTime;
        /// <summary>
        /// A separate timer from lastShotTime, so empty-trigger clicks are throttled on their own
        /// schedule.
        /// </summary>
        protected float lastShotTryTime;
        
        public WeaponType Type => weaponType;
        public int CurrentAmmo => currentAmmo;
        public int ReserveAmmo => reserveAmmo;
        public int MagazineSize => magazineSize;
        public bool IsReloading => isReloading;
        public float FireRate => fireRate;
        public string WeaponName => weaponName;

        protected virtual void Awake()
        {
            audioSource = GetComponent<AudioSource>();
            
            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
            }
            
            // The magazine always starts full, replacing any serialized currentAmmo value.
            currentAmmo = magazineSize;
        }

        protected virtual void Start()
        {
            if (!_firePoint)
            {
                _firePoint = FindFirstObjectByType<CameraController>().transform;
            }

            if (muzzleFlash != null)
            {
                muzzleFlash.Stop();
            }
        }

        public void OnEnable()
        {
            // Deactivation stops a running reload or bolt delay, so it is not left half done.
            isReloading = false;
            // Unity stops a behaviour's coroutines when it is deactivated, so without this reset
            // the flags would stay set and block shooting and reloading.
            isCyclingBolt = false;
            if (muzzleFlash != null)
            {
                muzzleFlash.Stop();
            }
        }

        /// <summary>
        /// Checks run in order: reloading or bolt cycling, cooldown, then empty magazine, which plays
        /// the empty sound instead of firing.
        /// </summary>
        public virtual void Shoot()
        {
            if (isReloading || isCyclingBolt) 
                return;
            
            // Example: with fireRate 0.5 and the last shot at t=2.0, every call before t=2.5 is
            // ignored.
            if (Time.time - lastShotTime < fireRate) 
                return;

            if (currentAmmo <= 0)
            {
                PlayEmptySound();
                return;
            }

            switch (fireMode)
            {
                case FireMode.SemiAutomatic:
                    // One shot per trigger pull; StopShooting releases the trigger.
                    if (isShooting && !firedThisPull)
                    {
                        firedThisPull = true;
                        PerformShot();
                    }
                    break;
                case FireMode.Automatic:
                    PerformShot();
                    break;
                case FireMode.BoltAction:
                    // Bolt action fires only while the trigger is held. The bolt coroutine starts
                    // before the shot, so later Shoot calls return early for reloadTime seconds.
                    if (!isShooting) 
                        return;
                    StartCoroutine(BoltActionDelay());
                    PerformShot();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected virtual void PerformShot()
        {
            // Ammo is spent and the cooldown restarts even when no bullet prefab is assigned.
            currentAmmo--;
            lastShotTime = Time.time;
            SpawnBullet();
            
            if (muzzleFlash)
            {
                muzzleFlash.Play();
            }
            
            if (shootSound)
            {
                audioSource.PlayOneShot(shootSound);
            }

            OnShoot();
        }

        protected virtual void SpawnBullet()
        {
            if (!bulletPrefab) 
                return;

            // With the default spreadAngle of 1, the offset is at most 0.01 units on a unit
            // forward vector, about half a degree.
            var spread = UnityEngine.Random.insideUnitSphere * (spreadAngle / 100f);
            var direction = (_firePoint.forward + spread).normalized;

            var bullet = Instantiate(
                bulletPrefab, 
                _firePoint.position,
                Quaternion.LookRotation(direction)
                ).GetComponent<Bullet>();
            
            // A prefab without a Bullet component is still spawned but is never given speed,
            // damage or direction.
            if (bullet)
            {
                bullet.Initialize(bulletSpeed, damage, direction);
            }
        }

        protected virtual void OnShoot() { }

        public virtual void StartShooting()
        {
            // Fires once right away in every mode; repeated automatic fire needs further Shoot
            // calls.
            isShooting = true;
            Shoot();
        }

        public virtual void StopShooting()
        {
            isShooting = false;
            firedThisPull = false;
            if (muzzleFlash != null)
            {
                muzzleFlash.Stop();
            }
        }

        public virtual void Reload()
        {
            if (isReloading) 
                return;
            
            // Reload is refused with no reserve ammo or with a full magazine, so no coroutine
            // starts in those cases.
            if (reserveAmmo <= 0) 
                return;
            
            if (currentAmmo == magazineSize) 
                return;

            StartCoroutine(ReloadCoroutine());
        }

        protected virtual IEnumerator ReloadCoroutine()
        {
            isReloading = true;

            if (reloadSound)
            {
                audioSource.PlayOneShot(reloadSound);
            }
            
            // The amounts are computed after the wait, so any AddAmmo call made during the reload
            // is counted.
            yield return new WaitForSeconds(reloadTime);

            // Example: magazine 10, current 3, reserve 5 needs 7 but takes 5, leaving 8 in the
            // magazine and 0 in reserve.
            var ammoNeeded = magazineSize - currentAmmo;
            var ammoToReload = Mathf.Min(ammoNeeded, reserveAmmo);

            currentAmmo += ammoToReload;
            reserveAmmo -= ammoToReload;

            isReloading = false;
        }

        protected virtual void PlayEmptySound()
        {
            if (Time.time - lastShotTryTime < fireRate)
                return;
            
            lastShotTryTime = Time.time;
            
            if (emptySound)
            {
                audioSource.PlayOneShot(emptySound);
            }
        }

        public virtual void AddAmmo(int amount)
        {
            // Reserve ammo has no upper cap.
            reserveAmmo += amount;
        }

        protected virtual IEnumerator BoltActionDelay()
        {
            isCyclingBolt = true;
            // The bolt delay reuses reloadTime as its length.
            yield return new WaitForSeconds(reloadTime);
            isCyclingBolt = false;
        }
    }
}
