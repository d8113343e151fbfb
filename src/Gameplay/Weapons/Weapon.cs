/*
 * Enumerations for weapon kinds and firing behaviours.
 */
namespace Code.Gameplay.Weapons
{
    public enum WeaponType
    {
        Pistol,
        AssaultRifle,
        Rifle
    }

    public enum FireMode
    {
        SemiAutomatic,
        Automatic,
        BoltAction
    }
}
