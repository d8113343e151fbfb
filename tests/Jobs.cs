/*
 * End-to-end tests of the game. Each test restarts the host through Game, types control values,
 * key presses, clicks and waits, then checks objects found by type or name against expected
 * numbers. Together they cover the service container, input mapping, the menu, camera and
 * movement, shooting, weapon switching, health, pickups and the enemy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Code.DI;
using Code.Gameplay.Camera;
using Code.Gameplay.Character.Stats;
using Code.Gameplay.Weapons;
using Code.Input;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One test for each job, run as the host runs it.
    /// </summary>
    public class Jobs
    {
        [Fact]
        public void StartUpRegistersTheInputServiceKeptAcrossTheSceneLoad()
        {
            // Stays on the menu without clicking, so the service is resolved before any scene
            // load. The asserts then show that the same container object survived into Gameplay
            // and still returns the same service instance.
            Game.Menu();
            var container = Game.Find<DIContainer>();
            var service = container.Resolve<IInputService>();

            Game.Type("click Start", "wait 20");

            Assert.Equal("Gameplay", Engine.Scene);
            Assert.Same(container, Game.Find<DIContainer>());
            Assert.Same(service, container.Resolve<IInputService>());
        }

        [Fact]
        public void ActionsDriveThePolledPropertiesAndReturnToZero()
        {
            Game.Play();
            var input = Game.Find<DIContainer>().Resolve<IInputService>();

            // Each line sets one bound control. The pressed and held properties read true while
            // the value is 1 and read false again once it is 0.
            Game.Type("<Gamepad>/leftStick 0.5 1", "<Mouse>/delta 3 -2", "<Keyboard>/space 1",
                "<Keyboard>/leftShift 1", "<Mouse>/leftButton 1");
            Assert.Equal(new Vector2(0.5f, 1f), input.MoveInput);
            Assert.Equal(new Vector2(3f, -2f), input.LookInput);
            Assert.True(input.JumpPressed && input.SprintHeld && input.AttackPressed);

            Game.Type("<Gamepad>/leftStick 0 0", "<Mouse>/delta 0 0", "<Keyboard>/space 0",
                "<Keyboard>/leftShift 0", "<Mouse>/leftButton 0");
            Assert.Equal(Vector2.zero, input.MoveInput);
            Assert.Equal(Vector2.zero, input.LookInput);
            Assert.False(input.JumpPressed || input.SprintHeld || input.AttackPressed);
        }

        [Fact]
        public void MenuAnimatesFollowsThePointerAndStartLoadsGameplay()
        {
            // After a single wait the intro is midway, so scale, alpha and volume must all sit
            // strictly between their start and end values.
            Game.Menu("wait 1");
            var logo = Engine.FindAll<TMP_Text>().Single();
            var fader = Engine.FindAll<Image>().Single(i => i.name == "Fader");
            var background = Engine.FindAll<Image>().Single(i => i.name == "Background");
            var music = Engine.FindAll<AudioSource>().Single();
            Assert.InRange(logo.transform.localScale.x, 0.05f, 0.95f);
            Assert.InRange(logo.color.a, 0.05f, 0.95f);
            Assert.InRange(fader.color.a, 0.05f, 0.95f);
            Assert.InRange(music.volume, 0.05f, 0.95f);

            // On the stub's default 1920 by 1080 screen, the pointer at 1440, 540 is right of
            // centre and vertically centred, so the parallax root must shift left by 12.5 and not
            // move vertically.
            Game.Type("<Mouse>/position 1440 540", "wait 60");
            Assert.InRange(logo.transform.localScale.x, 0.95f, 1.1f);
            Assert.InRange(logo.color.a, 0.8f, 1f);
            Assert.Equal(0f, fader.color.a, 3);
            Assert.Equal(1f, music.volume, 3);
            Assert.InRange(background.transform.localScale.x, 1.001f, 1.3f);
            var parallax = Engine.FindAll<Transform>().Single(t => t.name == "ParallaxRoot").localPosition;
            Assert.Equal(-12.5f, parallax.x, 1);
            Assert.Equal(0f, parallax.y, 1);

            // Ten waits after the click the fade is still partway and the scene is unchanged. Ten
            // more waits finish the load.
            Game.Type("click Start", "wait 10");
            Assert.Equal("MainMenu", Engine.Scene);
            Assert.InRange(fader.color.a, 0.01f, 0.99f);
            Game.Type("wait 10");
            Assert.Equal("Gameplay", Engine.Scene);
        }

        [Fact]
        public void LookTurnsTheCameraWhichFollowsTheCharacter()
        {
            Game.Play();
            var camera = Game.Find<CameraController>().transform;

            // A horizontal delta of 10 held for 10 waits must yaw the camera 30 degrees, measured
            // by Atan2 from +z toward +x. The player moves afterwards, so the camera must catch up
            // to the player's position plus 1.6 in y.
            Game.Type("<Mouse>/delta 10 0", "wait 10", "<Mouse>/delta 0 0");
            Game.Place(Game.Player, 3f, 0f, 4f);
            Game.Type("wait 10");

            Assert.Equal(30f, MathF.Atan2(camera.forward.x, camera.forward.z) * 180f / MathF.PI, 1);
            Assert.Equal(3f, camera.position.x, 2);
            Assert.Equal(1.6f, camera.position.y, 2);
            Assert.Equal(4f, camera.position.z, 2);
        }

        [Fact]
        public void StickWalksRelativeToTheCameraAndTheCharacterFacesIt()
        {
            Game.Play();

            // A delta of 30 held for 10 waits is three times the turn in the camera test, 90
            // degrees. A forward stick therefore walks the player along +x, and the player turns
            // to face that way.
            Game.Type("<Mouse>/delta 30 0", "wait 10", "<Mouse>/delta 0 0", "<Gamepad>/leftStick 0 1", "wait 50");

            var player = Game.Player.transform;
            Assert.InRange(player.position.x, 4f, 5f);
            Assert.Equal(0f, player.position.z, 2);
            Assert.Equal(1f, player.forward.x, 2);
        }

        [Fact]
        public void AttackFiresBulletsThatDamageWhatTheyHit()
        {
            Game.Play();
            var enemy = Game.Enemy.GetComponent<HealthSystem>();
            Game.Place(enemy, 0f, 1f, 8f);

            // Holding the button for 30 waits must take the count only to 9. A release and a new
            // press fire the second shot.
            Game.Type("<Mouse>/leftButton 1", "wait 30");
            Assert.Equal(9, Game.Weapon.CurrentAmmo);
            Game.Type("<Mouse>/leftButton 0", "wait 1", "<Mouse>/leftButton 1", "wait 1", "<Mouse>/leftButton 0");
            Assert.Equal(8, Game.Weapon.CurrentAmmo);
            Game.Type("wait 10");

            // By this point both bullets must have hit, left the enemy at 20 and been removed.
            Assert.Equal(20f, enemy.CurrentHealth);
            Assert.Equal(0, Game.Bullets);
        }

        [Fact]
        public void WeaponsSpawnUnderTheHolderAndKeysOrWheelSelectOne()
        {
            Game.Play();
            var holder = Engine.FindAll<Transform>().Single(t => t.name == "WeaponHolder");
            WeaponType Active() => Engine.FindAll<WeaponBase>().Single(w => w.transform.parent == holder).Type;
            Assert.Equal(WeaponType.Pistol, Active());

            // Key 3 selects the rifle directly. Scroll 1 then moves to the pistol and scroll -1
            // moves back, with one weapon under the holder each time.
            Game.Type("key 3", "wait 1");
            Assert.Equal(WeaponType.Rifle, Active());
            Game.Type("scroll 1", "wait 1");
            Assert.Equal(WeaponType.Pistol, Active());
            Game.Type("scroll -1", "wait 1");
            Assert.Equal(WeaponType.Rifle, Active());
            Assert.Same(Game.Weapon, Engine.FindAll<WeaponBase>().Single(w => w.transform.parent == holder));
        }

        [Fact]
        public void DamageLowersHealthAndDeathStopsControl()
        {
            Game.Play();
            var health = Game.Player.HealthSystem;
            var changes = new List<float>();
            var deaths = 0;
            health.OnHealthChanged += (current, _) => changes.Add(current);
            health.OnDied += () => deaths++;

            // 30 damage leaves 70 and 500 leaves 0 with a single death. The extra 10 after death
            // must record no change.
            health.TakeDamage(30f);
            // Attack is pressed while the player is alive, so the later check shows that death
            // clears shooting. The stick input after death must not move the player off z 0.
            Game.Type("<Mouse>/leftButton 1", "wait 1");
            health.TakeDamage(500f);
            health.TakeDamage(10f);
            Game.Type("<Gamepad>/leftStick 0 1", "wait 20");

            var shooting = typeof(WeaponBase).GetField("isShooting", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.False((bool)shooting.GetValue(Game.Weapon));

            Assert.Equal(new[] { 70f, 0f }, changes);
            Assert.Equal(1, deaths);
            Assert.Equal(0f, Game.Player.transform.position.z, 3);
        }

        [Fact]
        public void PickupHealsThePlayerWhoTouchesItAndDisappears()
        {
            Game.Play();
            // 60 damage leaves 40. Walking forward reaches the pickup at z 3, and the expected 90
            // means it heals 50.
            Game.Player.HealthSystem.TakeDamage(60f);
            var pickup = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/HealthBuff"));
            Game.Place(pickup.transform, 0f, 0f, 3f);

            Game.Type("<Gamepad>/leftStick 0 1", "wait 50");

            Assert.Equal(90f, Game.Player.HealthSystem.CurrentHealth);
            Assert.False(pickup);
        }

        [Fact]
        public void EnemyClosesInShootsAndDropsAPickupAtDeath()
        {
            Game.Play();
            var enemy = Game.Enemy;
            Game.Place(Game.Player, 0f, 0f, 7f);

            // After 100 waits the enemy must stand 14.5 to 16 units farther along z than the
            // player at 7, and must have hurt the player.
            Game.Type("wait 100");
            Assert.InRange(enemy.transform.position.z, 21.5f, 23f);
            Assert.True(Game.Player.HealthSystem.CurrentHealth < 100f);

            // The pickup exists right after the 60 damage, one unit below the enemy. The enemy
            // itself lingers past 45 waits and is gone by 55.
            enemy.TakeDamage(60f);
            var drop = Engine.FindAll<HealthBuff>().Single().transform.position;
            Assert.Equal(enemy.transform.position.y - 1f, drop.y, 3);
            Game.Type("wait 45");
            Assert.True(enemy);
            Game.Type("wait 10");
            Assert.False(enemy);
        }
    }
}
