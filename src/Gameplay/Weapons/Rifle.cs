/*
 * Sets the inherited weapon type to rifle with bolt-action fire, which pauses after each shot.
 */
using UnityEngine;

namespace Code.Gameplay.Weapons
{
    public class Rifle : WeaponBase
    {
        protected override void Awake()
        {
            base.Awake();
            weaponType = WeaponType.Rifle;
            fireMode = FireMode.BoltAction;
        }
    }
}
