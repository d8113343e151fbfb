/*
 * Owns the player's weapons. The serialized list starts as prefabs and is replaced in Start by
 * spawned, hidden copies under weaponHolder, after which the entry at currentWeaponIndex is shown.
 * Switching, cycling and removal all route through that index and raise OnWeaponSwitched, while
 * shoot and reload calls go to whichever weapon is current.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Code.Gameplay.Weapons;

namespace Code.Gameplay.Character.Inventory
{
    public class WeaponInventory : MonoBehaviour
    {
        [SerializeField] private List<WeaponBase> weapons = new List<WeaponBase>();
        [SerializeField] private Transform weaponHolder;
        [SerializeField] private int currentWeaponIndex = 0;
    
        public event Action<WeaponBase> OnWeaponSwitched;
        public event Action OnWeaponsInitialized;
    
        /// <summary>
        /// Null when the list is empty.
        /// </summary>
        public WeaponBase CurrentWeapon => weapons.Count > 0 ? weapons[currentWeaponIndex] : null;
        public int WeaponCount => weapons.Count;
    
        private void Start()
        {
            // Initialize weapons
            InitializeWeapons();
        }
    
        private void InitializeWeapons()
        {
            // Spawn all weapons hidden
            for (int i = 0; i < weapons.Count; i++)
            {
                // Each prefab entry is overwritten by its spawned instance, so later code works
                // only on the copies.
                weapons[i] = Instantiate(weapons[i].gameObject, weaponHolder).GetComponent<WeaponBase>();
                weapons[i].gameObject.SetActive(false);
            }
        
            // Activate the current weapon
            if (weapons.Count > 0 && currentWeaponIndex < weapons.Count)
            {
                weapons[currentWeaponIndex].gameObject.SetActive(true);
                // Listeners added after this Start has run miss these first events.
                OnWeaponSwitched?.Invoke(weapons[currentWeaponIndex]);
            }
        
            OnWeaponsInitialized?.Invoke();
        }
    
        public void SwitchWeapon(int index)
        {
            if (index < 0 || index >= weapons.Count) return;
            // Out-of-range and repeated indexes return early with no event.
            if (index == currentWeaponIndex) return;
        
            // Deactivate current weapon
            weapons[currentWeaponIndex].gameObject.SetActive(false);
        
            // Switch to new weapon
            currentWeaponIndex = index;
            weapons[currentWeaponIndex].gameObject.SetActive(true);
        
            OnWeaponSwitched?.Invoke(weapons[currentWeaponIndex]);
        }
    
        public void NextWeapon()
        {
            if (weapons.Count == 0) return;
            int nextIndex = (currentWeaponIndex + 1) % weapons.Count;
            SwitchWeapon(nextIndex);
        }
    
        public void PreviousWeapon()
        {
            if (weapons.Count == 0) return;
            // Adding Count before the modulo keeps the index non-negative: with 3 weapons,
            // previous from 0 is (0-1+3)%3 = 2.
            int prevIndex = (currentWeaponIndex - 1 + weapons.Count) % weapons.Count;
            SwitchWeapon(prevIndex);
        }
    
        public void RemoveWeapon(WeaponBase weapon)
        {
            if (weapons.Contains(weapon))
            {
                int index = weapons.IndexOf(weapon);
            
                // If removing current weapon, switch to another
                weapons.Remove(weapon);
                Destroy(weapon.gameObject);
            
                // Shifts the index down when the removed weapon was at or before it. With [A,B,C]
                // and C current (2), removing A gives index 1, still C; removing C itself gives 1,
                // so B is shown.
                if (index <= currentWeaponIndex)
                {
                    currentWeaponIndex = Mathf.Max(0, currentWeaponIndex - 1);
                }
            
                // Re-activate correct weapon if any remain
                if (weapons.Count > 0)
                {
                    weapons[currentWeaponIndex].gameObject.SetActive(true);
                    OnWeaponSwitched?.Invoke(weapons[currentWeaponIndex]);
                }
            }
        }
    
        public void ReloadCurrentWeapon()
        {
            // These calls do nothing when the inventory is empty.
            CurrentWeapon?.Reload();
        }
    
        public void ShootCurrentWeapon()
        {
            CurrentWeapon?.StartShooting();
        }
    
        public void StopShootingCurrentWeapon()
        {
            CurrentWeapon?.StopShooting();
        }
    }
}
