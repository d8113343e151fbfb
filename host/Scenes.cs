// The host's part: the MainMenu and Gameplay scenes and the prefabs, built out of the project's classes as
// Unity loads them from its scene and prefab files.
using System;
using System.Collections.Generic;
using System.IO;
using Code.DI;
using Code.Gameplay.Camera;
using Code.Gameplay.Character.Controller;
using Code.Gameplay.Character.Core;
using Code.Gameplay.Character.Inventory;
using Code.Gameplay.Character.Stats;
using Code.Gameplay.Enemy;
using Code.Gameplay.Weapons;
using Code.UI;
using KinematicCharacterController;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Builds each scene object by object. Register gives Engine a builder per scene name, and each
    /// builder creates GameObjects, adds components and fills their fields by name through
    /// Engine.Set. Engine runs a builder while loading, and Wake skips every behaviour until the
    /// builder returns. Every field set here is therefore in place before any Awake or OnEnable.
    /// Objects passed to Engine.MakePrefab leave the scene's object list, so the bullet, pickup and
    /// weapon templates are never updated or found by FindAll. They serve only as sources for
    /// copies.
    /// </summary>
    public static class Scenes
    {
        public static void Register()
        {
            // Engine.Step looks the pending scene name up in this table, so a load of an
            // unregistered name throws.
            Engine.AddScene("MainMenu", BuildMainMenu);
            Engine.AddScene("Gameplay", BuildGameplay);
        }

        /// <summary>
        /// The position is set after parenting, so it is local to the parent, or a world position
        /// when there is none.
        /// </summary>
        private static GameObject Make(string name, Transform parent = null, Vector3 localPosition = default)
        {
            var go = new GameObject(name);
            go.transform.parent = parent;
            go.transform.localPosition = localPosition;
            return go;
        }

        private static T Ui<T>(string name, Transform parent) where T : Component
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            go.transform.parent = parent;
            return go.AddComponent<T>();
        }

        private static AudioClip Clip(string name) => new() { name = name };

        private static void BuildMainMenu()
        {
            // The actions file is read from the program's own folder. File.ReadAllText throws if
            // it is missing, which aborts the menu build.
            var asset = InputActionAsset.FromJson(
                File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "InputActions.inputactions")));
            Make("Bootstrapper").AddComponent<Bootstrapper>().Set("inputActionAsset", asset);
            Make("Music").AddComponent<AudioSource>();

            var parallaxRoot = Make("ParallaxRoot").transform;
            var background = Ui<Image>("Background", parallaxRoot);
            var logo = Ui<TMP_Text>("Logo", parallaxRoot);
            var start = Ui<Button>("Start", parallaxRoot);
            var exit = Ui<Button>("Exit", parallaxRoot);
            // The fader has no parent, so moving ParallaxRoot leaves it in place.
            var fader = Ui<Image>("Fader", null);

            // Each name must be a field declared on MainMenuController or one of its base classes,
            // or Engine.Set throws MissingFieldException.
            Make("MainMenu").AddComponent<MainMenuController>()
                .Set("logotype", logo)
                .Set("startGameButton", start)
                .Set("exitButton", exit)
                .Set("parallaxRoot", parallaxRoot)
                .Set("fader", fader)
                .Set("backgroundImage", background);
        }

        private static void BuildGameplay()
        {
            // The floor is 1 thick and centred at y = -0.5, so its top is at y = 0, where the
            // player's feet start. The obstacle's 2-unit box at y = 1 spans y 0 to 2.
            Make("Floor", null, new Vector3(0f, -0.5f, 0f)).AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);
            Make("Obstacle", null, new Vector3(-4f, 1f, 12f)).AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 2f);

            var bullet = Make("Bullet");
            // The bullet is a trigger because Engine sends OnTriggerEnter only when a trigger
            // meets a non-trigger collider, such as the player's or enemy's box.
            bullet.AddComponent<BoxCollider>().Set("isTrigger", true).size = Vector3.one * 0.1f;
            bullet.AddComponent<AudioSource>();
            bullet.AddComponent<Bullet>().Set("impactSound", Clip("impact"));
            Engine.MakePrefab(bullet);

            var pickup = Make("HealthBuff");
            pickup.AddComponent<BoxCollider>().isTrigger = true;
            pickup.AddComponent<HealthBuff>();
            // The pickup goes into the engine's resources under Prefabs/HealthBuff rather than
            // into the scene.
            Engine.AddResource("Prefabs/HealthBuff", Engine.MakePrefab(pickup));

            // The enemy below is given weapons[0], the same Pistol component that the player's
            // list holds.
            var weapons = new List<WeaponBase>
            {
                Weapon<Pistol>("Pistol", 20f, 0.5f, 10, 30, 1.5f, bullet),
                Weapon<AssaultRifle>("Assault Rifle", 10f, 0.1f, 30, 90, 2f, bullet),
                Weapon<Rifle>("Rifle", 50f, 1.2f, 5, 15, 2.5f, bullet),
            };

            var player = Make("Player");
            player.tag = "Player";
            var body = player.AddComponent<BoxCollider>();
            // A box 1.8 high centred at 0.9 spans from the origin up to 1.8, so the origin is the
            // feet. The motor's ground ray then finds the floor top at y = 0.
            body.center = new Vector3(0f, 0.9f, 0f);
            body.size = new Vector3(0.8f, 1.8f, 0.8f);
            var motor = player.AddComponent<KinematicCharacterMotor>();
            var controller = player.AddComponent<CustomCharacterController>()
                .Set("motor", motor)
                .Set("characterTransform", player.transform)
                .Set("sprintAngleThreshold", 30f)
                .Set("maxStableMoveSpeed", 5f)
                .Set("sprintMoveSpeed", 9f)
                .Set("stableMovementSharpness", 15f)
                .Set("jumpSpeed", 7f)
                .Set("jumpCooldownDuration", 0.5f)
                .Set("gravity", new Vector3(0f, -20f, 0f));
            var health = player.AddComponent<HealthSystem>();
            // The follow point sits 1.6 above the feet, and the weapon holder is its child, so the
            // holder moves with the follow point.
            var followPoint = Make("CameraFollowPoint", player.transform, new Vector3(0f, 1.6f, 0f)).transform;
            var holder = Make("WeaponHolder", followPoint, new Vector3(0.3f, -0.2f, 0.5f)).transform;
            var inventory = player.AddComponent<WeaponInventory>()
                .Set("weapons", weapons)
                .Set("weaponHolder", holder);
            player.AddComponent<CharacterProvider>()
                .Set("customCharacterController", controller)
                .Set("cameraFollowPoint", followPoint)
                .Set("healthSystem", health)
                .Set("weaponInventory", inventory);

            var camera = Make("Main Camera");
            camera.AddComponent<Camera>();
            camera.AddComponent<CameraController>().Set("followTransform", followPoint);

            // The enemy stands 25 units along +z and is turned 180 degrees about y, so it faces -z
            // toward the player's start. The obstacle, spanning x -5 to -3, lies beside the line
            // between them, not on it.
            var enemy = Make("Enemy", null, new Vector3(0f, 1f, 25f));
            var enemyHealth = enemy.AddComponent<HealthSystem>().Set("maxHealth", 60f);
            enemy.AddComponent<SimpleEnemy>()
                .Set("healthSystem", enemyHealth)
                .Set("weapon", weapons[0])
                .Set("weaponPoint", Make("WeaponPoint", enemy.transform, new Vector3(0.3f, 0.5f, 0.3f)).transform)
                .Set("firePoint", Make("FirePoint", enemy.transform, new Vector3(0f, 0.5f, 0.7f)).transform)
                .Set("obstacleMask", (LayerMask)(-1));
            enemy.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        }

        private static T Weapon<T>(string name, float damage, float fireRate, int magazineSize, int reserveAmmo,
            float reloadTime, GameObject bullet) where T : WeaponBase
        {
            var go = Make(name);
            go.AddComponent<AudioSource>();
            var weapon = go.AddComponent<T>()
                .Set("weaponName", name)
                .Set("damage", damage)
                .Set("fireRate", fireRate)
                .Set("magazineSize", magazineSize)
                .Set("reserveAmmo", reserveAmmo)
                .Set("reloadTime", reloadTime)
                .Set("bulletPrefab", bullet)
                .Set("shootSound", Clip("shot"))
                .Set("reloadSound", Clip("reload"))
                .Set("emptySound", Clip("empty click"));
            // Once out of the scene's objects, the weapon gets no Start or Update and FindAll
            // skips it. The returned component still serves as a template.
            Engine.MakePrefab(go);
            return weapon;
        }
    }
}
