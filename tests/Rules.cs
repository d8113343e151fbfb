/*
 * Xunit facts that each start from a fresh menu or play session through Game.Menu or Game.Play.
 * They drive the game with scripted input and wait commands passed to Game.Type, then assert on
 * the state of the DI container, input service, camera, character motor, weapons, health, pickups
 * and enemy AI. Edge cases are set up by writing named private fields through Set, which returns
 * the component so calls can chain. Results are read back through public properties, and one test
 * also reads captured console output.
 */
using System;
using System.IO;
using System.Linq;
using Code.DI;
using Code.Gameplay.Character.Controller;
using Code.Gameplay.Character.Stats;
using Code.Gameplay.Camera;
using Code.Gameplay.Weapons;
using Code.Input;
using KinematicCharacterController;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class Rules
    {
        [Fact]
        public void SecondRegistrationIsIgnoredAndAMissingServiceThrows()
        {
            Game.Menu();
            var container = Game.Find<DIContainer>();
            var first = container.Resolve<IInputService>();

            // A second registration for an interface that already has an instance must not replace
            // it. Assert.Same compares identity, so a swapped instance or a null would both fail.
            container.Register<IInputService>(null);

            Assert.Same(first, container.Resolve<IInputService>());
            // String was never registered. Assert.Throws<Exception> passes only for exactly
            // System.Exception, not for a subclass.
            Assert.Throws<Exception>(() => container.Resolve<string>());
        }

        [Fact]
        public void DisabledMapDeliversNothingAndDebugBindingsComeAndGo()
        {
            Game.Menu();
            var input = Game.Find<DIContainer>().Resolve<IInputService>();
            var calls = 0;
            Action<InputAction.CallbackContext> count = _ => calls++;

            // The stick event arrives while the move map is off, so MoveInput must still be zero
            // at the end.
            Game.Type("<Gamepad>/leftStick 0 1");
            // The debug callback is attached between the stick event and the first mouse move and
            // detached before the second, so exactly one event reaches count.
            input.DebugBindAction(0, 0, count);
            Game.Type("<Mouse>/position 10 10");
            input.DebugUnbindAction(0, 0, count);
            Game.Type("<Mouse>/position 20 20");

            Assert.Equal(Vector2.zero, input.MoveInput);
            Assert.Equal(1, calls);
            // The parallax value follows the latest mouse position whether or not the debug
            // callback is bound.
            Assert.Equal(new Vector2(20f, 20f), input.MainMenuParallax);
        }

        [Fact]
        public void ExitFadesOutAndQuits()
        {
            Game.Menu("wait 50", "click Exit", "wait 10");
            // Ten waits after the click are not enough to quit, so the fade takes between 10 and
            // 20 waits. The scene stays MainMenu throughout.
            Assert.False(Engine.Quit);

            Game.Type("wait 10");

            Assert.True(Engine.Quit);
            Assert.Equal("MainMenu", Engine.Scene);
        }

        [Fact]
        public void PitchIsHeldWithinItsLimits()
        {
            Game.Play();
            var camera = Game.Find<CameraController>().transform;
            // Pitch comes from the y of the camera's forward vector. A y of -0.866 gives an asin
            // of -60 degrees, which is negated to 60.
            float Pitch() => -MathF.Asin(camera.forward.y) * 180f / MathF.PI;

            // Deltas of 100 in either direction overshoot, so the angle must settle at plus or
            // minus 60 within one decimal.
            Game.Type("<Mouse>/delta 0 -100", "wait 5");
            Assert.Equal(60f, Pitch(), 1);
            Game.Type("<Mouse>/delta 0 100", "wait 5");
            Assert.Equal(-60f, Pitch(), 1);
        }

        [Fact]
        public void SprintRunsFasterOnlyWhenPushingForward()
        {
            Game.Play();
            Game.Type("<Keyboard>/leftShift 1", "<Gamepad>/leftStick 1 0", "wait 50");
            var sideways = Game.Player.transform.position.x;
            // Play is restarted so the forward run starts from the same state as the sideways run.
            Game.Play();
            Game.Type("<Keyboard>/leftShift 1", "<Gamepad>/leftStick 0 1", "wait 50");
            var forward = Game.Player.transform.position.z;

            // With shift held for 50 waits, sideways travel stays at 4 to 5 while forward travel
            // reaches 7.5 to 9, so sprint applies only to forward input.
            Assert.InRange(sideways, 4f, 5f);
            Assert.InRange(forward, 7.5f, 9f);
        }

        [Fact]
        public void JumpLeavesTheGroundLandsAndWaitsForItsCooldown()
        {
            Game.Play();
            // The cooldown is raised to 2 so the gap is measurable. Space stays held, so a second
            // jump comes only once the cooldown has run out after landing.
            Game.Find<CustomCharacterController>().Set("jumpCooldownDuration", 2f);
            var motor = Game.Find<KinematicCharacterMotor>();

            Game.Type("<Keyboard>/space 1", "wait 10");
            Assert.False(motor.GroundingStatus.IsStableOnGround);
            Assert.InRange(motor.transform.position.y, 0.5f, 1.5f);

            Game.Type("wait 40");
            Assert.True(motor.GroundingStatus.IsStableOnGround);
            Assert.Equal(0f, motor.transform.position.y, 3);

            Game.Type("wait 60");
            Assert.False(motor.GroundingStatus.IsStableOnGround);
        }

        [Fact]
        public void EmptyMagazineClicksInsteadOfFiring()
        {
            Game.Play();
            Game.Weapon.Set("currentAmmo", 0);
            var output = new StringWriter();
            var console = Console.Out;
            // Console output is redirected to catch the empty-click message and restored before
            // the asserts.
            Console.SetOut(output);

            Game.Type("<Mouse>/leftButton 1", "wait 5");
            Console.SetOut(console);

            Assert.Equal(0, Game.Bullets);
            Assert.Equal(0, Game.Weapon.CurrentAmmo);
            Assert.Contains("plays empty click", output.ToString());
        }

        [Fact]
        public void ReloadTakesFromTheReserveAfterTheReloadTimeAndOnlyWhenItCan()
        {
            Game.Play();
            var pistol = Game.Weapon.Set("currentAmmo", 3).Set("reserveAmmo", 5);

            // After 70 waits the reload is still running and the magazine is untouched. By 80 it
            // has moved all 5 reserve rounds, so 3 + 5 gives 8 and 0.
            Game.Type("key R", "wait 70");
            Assert.True(pistol.IsReloading);
            Assert.Equal(3, pistol.CurrentAmmo);
            Game.Type("wait 10");
            Assert.Equal((8, 0), (pistol.CurrentAmmo, pistol.ReserveAmmo));

            // With the reserve at 0, Reload does not start.
            pistol.Reload();
            Assert.False(pistol.IsReloading);
            // With 10 rounds loaded, Reload also refuses even though 5 are in reserve.
            pistol.Set("currentAmmo", 10).Set("reserveAmmo", 5).Reload();
            Assert.False(pistol.IsReloading);

            pistol.Set("currentAmmo", 3);
            // Switching away mid-reload, coming back and reloading again must end just as one
            // complete reload would, with 8 loaded and 0 in reserve.
            Game.Type("key R", "wait 10", "key 2", "wait 1", "key 1", "wait 1", "key R", "wait 80");
            Assert.Equal((8, 0), (pistol.CurrentAmmo, pistol.ReserveAmmo));
        }

        [Fact]
        public void OnlyTheAutomaticFiresUntriggeredAndTheRifleWaitsForItsBolt()
        {
            Game.Play();
            Game.Type("wait 50");
            var untriggered = new int[3];
            var triggered = new int[3];

            for (var i = 0; i < 3; i++)
            {
                // Slots 1 to 3 are tried in turn. Shoot without a pulled trigger spends ammo only
                // on slot 2, while StartShooting spends one round on each.
                Game.Type($"key {i + 1}", "wait 2");
                var weapon = Game.Weapon;
                var ammo = weapon.CurrentAmmo;
                weapon.Shoot();
                untriggered[i] = ammo - weapon.CurrentAmmo;
                weapon.StartShooting();
                triggered[i] = ammo - weapon.CurrentAmmo;
            }

            Assert.Equal(new[] { 0, 1, 0 }, untriggered);
            Assert.Equal(new[] { 1, 1, 1 }, triggered);

            // The loop ends on slot 3, which has just fired. Holding the button therefore spends
            // nothing for 100 waits and one round by 130.
            var rifle = Game.Weapon;
            var loaded = rifle.CurrentAmmo;
            Game.Type("<Mouse>/leftButton 1", "wait 100");
            Assert.Equal(loaded, rifle.CurrentAmmo);
            Game.Type("wait 30");
            Assert.Equal(loaded - 1, rifle.CurrentAmmo);
        }

        [Fact]
        public void PointBlankBulletHitsByTriggerContact()
        {
            Game.Play();
            var enemy = Game.Enemy.GetComponent<HealthSystem>();
            Game.Type("wait 5");
            // The enemy is placed directly in front of the player at point blank. One press and
            // release must leave it at 40 health.
            Game.Place(enemy, 0f, 1f, 1f);

            Game.Type("<Mouse>/leftButton 1", "wait 3", "<Mouse>/leftButton 0");

            Assert.Equal(40f, enemy.CurrentHealth);
        }

        [Fact]
        public void RemovingAnEarlierWeaponKeepsTheCurrentOne()
        {
            Game.Play();
            var inventory = Game.Inventory;
            var pistol = Game.Weapon;
            inventory.SwitchWeapon(2);
            var rifle = Game.Weapon;

            // Removing the pistol, which sits before the current weapon, must keep the rifle
            // selected and leave 2 weapons.
            inventory.RemoveWeapon(pistol);
            Game.Type("wait 1");

            Assert.Same(rifle, Game.Weapon);
            Assert.Equal(2, inventory.WeaponCount);
            // The wait lets a deferred destruction finish. Unity's bool conversion on the removed
            // pistol is then false.
            Assert.False(pistol);
        }

        [Fact]
        public void HealingIsCappedAndNeverRevives()
        {
            Game.Play();
            var health = Game.Player.HealthSystem;

            health.TakeDamage(30f);
            // 100 - 30 + 50 = 120 is capped to 100.
            health.Heal(50f);
            Assert.Equal(100f, health.CurrentHealth);

            health.TakeDamage(100f);
            // Healing after reaching 0 leaves health at 0 and the body dead.
            health.Heal(50f);
            Assert.Equal(0f, health.CurrentHealth);
            Assert.False(health.IsAlive);
        }

        [Fact]
        public void PickupIgnoresBodiesNotTaggedPlayer()
        {
            Game.Play();
            var pickup = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/HealthBuff"));
            Game.Place(pickup.transform, 0f, 0f, 40f);
            Game.Type("wait 1");

            Game.Place(pickup.transform, 0f, 1f, 25f);
            Game.Type("wait 2");

            // Unity's bool conversion would be false had the pickup been destroyed when touched at
            // its second spot.
            Assert.True(pickup);
        }

        [Fact]
        public void EnemyIdlesApproachesShootsAndBacksOffByRange()
        {
            Game.Play();
            Game.Type("wait 30");
            var enemy = Game.Enemy.transform;
            // The enemy's gun is the weapon whose grandparent transform is the enemy. Single
            // throws if there is none or more than one.
            var gun = Engine.FindAll<WeaponBase>().Single(w => w.transform.parent.parent == enemy);

            (int moved, int shots) Watch(float distance)
            {
                // The player is placed distance units toward -z from the enemy. After 30 waits the
                // function returns the sign of the enemy's z movement, rounded to 2 decimals so
                // that drift counts as 0, plus the rounds spent. For example, a move from 10 to
                // 9.7 gives -1.
                var z = enemy.position.z;
                var ammo = gun.CurrentAmmo;
                Game.Place(Game.Player, 0f, 0f, z - distance);
                Game.Type("wait 30");
                return (Math.Sign(MathF.Round(enemy.position.z - z, 2)), ammo - gun.CurrentAmmo);
            }

            // Expected results by distance: 21 idles, 17 approaches, 10 stands and shoots, and 3
            // backs away while shooting.
            Assert.Equal((0, 0), Watch(21f));
            Assert.Equal((-1, 0), Watch(17f));
            var shooting = Watch(10f);
            Assert.Equal(0, shooting.moved);
            Assert.True(shooting.shots > 0);
            var backing = Watch(3f);
            Assert.Equal(1, backing.moved);
            Assert.True(backing.shots > 0);
        }

        [Fact]
        public void EnemyHoldsFireWithoutLineOfSightAndReloadsWhenEmpty()
        {
            Game.Play();
            var enemy = Game.Enemy.transform;
            var gun = Engine.FindAll<WeaponBase>().Single(w => w.transform.parent.parent == enemy);
            var wall = Engine.FindAll<BoxCollider>().Single(c => c.name == "Obstacle");
            Game.Place(wall, 0f, 1f, 20f);
            Game.Place(Game.Player, 0f, 0f, 15f);

            Game.Type("wait 50");
            // With the wall between them, 50 waits leave the magazine at 10.
            Assert.Equal(10, gun.CurrentAmmo);

            // Moving the wall aside and emptying the magazine must start a reload within 30 waits.
            // After 60 more, the gun holds rounds and its reserve is 20.
            Game.Place(wall, -4f, 1f, 12f);
            gun.Set("currentAmmo", 0);
            Game.Type("wait 30");
            Assert.True(gun.IsReloading);
            Game.Type("wait 60");
            Assert.Equal(20, gun.ReserveAmmo);
            Assert.True(gun.CurrentAmmo > 0);
        }
    }
}
