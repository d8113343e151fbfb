/*
 * Helpers for the tests in Jobs. Menu restarts the host through Program.Start and feeds it command
 * lines. Play also clicks Start and waits 20, which is enough for the Gameplay scene to load. The
 * lookups search live objects by type on each read, so they follow scene changes. Parallel test
 * runs are turned off because every test drives the same static host and engine.
 */
using System.Linq;
using Code.Gameplay.Character.Core;
using Code.Gameplay.Character.Inventory;
using Code.Gameplay.Enemy;
using Code.Gameplay.Weapons;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts a fresh world through the host and types lines to it as a player would.
    /// </summary>
    internal static class Game
    {
        public static void Play() => Menu("click Start", "wait 20");

        public static void Menu(params string[] lines)
        {
            Program.Start();
            Type(lines);
        }

        public static void Type(params string[] lines)
        {
            foreach (var line in lines)
            {
                // A null reply counts as empty, and any reply that contains "error" fails the
                // test.
                Assert.DoesNotContain("error", Program.Handle(line) ?? "");
            }
        }

        public static T Find<T>() where T : Object => Object.FindFirstObjectByType<T>();

        public static CharacterProvider Player => Find<CharacterProvider>();

        public static WeaponInventory Inventory => Find<WeaponInventory>();

        public static WeaponBase Weapon => Inventory.CurrentWeapon;

        public static SimpleEnemy Enemy => Find<SimpleEnemy>();

        public static int Bullets => Engine.FindAll<Bullet>().Count();

        public static void Place(Component component, float x, float y, float z) =>
            component.transform.position = new Vector3(x, y, z);
    }
}
