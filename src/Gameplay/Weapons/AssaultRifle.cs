/*
 * Sets the inherited weapon type to assault rifle and its fire mode to automatic, after base
 * setup.
 */
using UnityEngine;

namespace Code.Gameplay.Weapons
{
    public class AssaultRifle : WeaponBase
    {
        protected override void Awake()
        {
            base.Awake();
            weaponType = WeaponType.AssaultRifle;
            fireMode = FireMode.Automatic;
        }
    }
}
