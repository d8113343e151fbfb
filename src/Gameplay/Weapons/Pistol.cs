/*
 * Sets the inherited weapon type to pistol with semi-automatic fire, one shot per trigger pull.
 */
using UnityEngine;

namespace Code.Gameplay.Weapons
{
    public class Pistol : WeaponBase
    {
        protected override void Awake()
        {
            base.Awake();
            weaponType = WeaponType.Pistol;
            fireMode = FireMode.SemiAutomatic;
        }
    }
}
