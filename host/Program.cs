// The host's part: the start. Loads the MainMenu scene, reads typed lines, runs frames of the engine's loop
// and prints what the scene holds.
using System;
using System.Globalization;
using System.Linq;
using Code.Gameplay.Camera;
using Code.Gameplay.Character.Core;
using Code.Gameplay.Character.Inventory;
using Code.Gameplay.Character.Stats;
using Code.Gameplay.Enemy;
using KinematicCharacterController;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Runs the game from a console. Start resets the engine, registers the scene builders, asks
    /// for MainMenu and steps one frame. Main then passes each typed line to Handle until input
    /// ends or a frame sets Quit. Handle turns a line into engine input, or into a wait that steps
    /// frames and answers with Status. Status reads the live scene back as text: the menu's tween
    /// targets, or the player, camera, enemies and pickups of any other scene.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Start();
            Console.WriteLine(Status());
            string line;
            while (!Engine.Quit && (line = Console.ReadLine()) != null)
            {
                var reply = Handle(line);
                if (reply != null)
                {
                    Console.WriteLine(reply);
                }
            }

            if (Engine.Quit)
            {
                Console.WriteLine("quit");
            }
        }

        public static void Start()
        {
            // Invariant culture makes float.TryParse accept "0.5" and the F2 formats print a dot,
            // whatever the machine's locale.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Engine.Reset();
            Scenes.Register();
            SceneManager.LoadScene("MainMenu");
            // Status needs one Step first, since Engine.Step is where a pending scene is built and
            // its behaviours started.
            Engine.Step();
        }

        /// <summary>
        /// Takes one typed line; returns what to print, or null.
        /// </summary>
        public static string Handle(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Each word after the command becomes its float or null, so "scroll 0.5" gives [0.5]
            // and "scroll up" gives [null], which the branches below reject.
            var numbers = words.Skip(1).Select(w => float.TryParse(w, out var n) ? n : (float?)null).ToArray();
            // A blank line, or one of only spaces, splits into no words and prints nothing.
            if (words.Length == 0)
            {
                return null;
            }

            // A count that is not an integer falls through to the final error. The loop also stops
            // early once a stepped frame sets Quit.
            if (words[0] == "wait" && words.Length == 2 && int.TryParse(words[1], out var frames))
            {
                for (var i = 0; i < frames && !Engine.Quit; i++)
                {
                    Engine.Step();
                }

                return Status();
            }

            if (words[0] == "key" && words.Length == 2 && Key(words[1]) is { } key)
            {
                // The key lasts for the next Step only, which clears Input.Keys and Input.Axes at
                // its end; scroll below works the same way.
                Engine.PressKey(key);
            }
            else if (words[0] == "scroll" && numbers.Length == 1 && numbers[0] is { } scroll)
            {
                Engine.SetAxis("Mouse ScrollWheel", scroll);
            }
            else if (words[0] == "click" && words.Length == 2 &&
                     Engine.FindAll<Button>().FirstOrDefault(b => b.name == words[1]) is { } button)
            {
                // Runs the handlers at once, outside any frame. Only a Button on an active object
                // is found, and the first one with that name wins.
                button.onClick.Invoke();
            }
            else if (words[0].StartsWith('<') && numbers.Length is 1 or 2 && numbers.All(n => n != null))
            {
                // "<Mouse>/delta 3 -2" sends Vector2(3, -2), and one number sends a float. An
                // all-zero value cancels the actions bound to that path instead of performing
                // them.
                InputSystem.SetControl(words[0],
                    numbers.Length == 1 ? numbers[0].Value : new Vector2(numbers[0].Value, numbers[1].Value));
            }
            else
            {
                return $"error: cannot read '{line}'";
            }

            return null;
        }

        /// <summary>
        /// "3" gives KeyCode.Alpha1 + 2, which is Alpha3. Any name other than R or 1 to 9 gives
        /// null, and the key command becomes an error.
        /// </summary>
        private static KeyCode? Key(string name) =>
            name == "R" ? KeyCode.R : name.Length == 1 && name[0] is >= '1' and <= '9' ? KeyCode.Alpha1 + (name[0] - '1') : null;

        private static string Vector(Vector3 v) => $"({v.x:F2}, {v.y:F2}, {v.z:F2})";

        private static T Named<T>(string name) where T : Component =>
            Engine.FindAll<T>().FirstOrDefault(c => c.name == name);

        public static string Status()
        {
            if (Engine.Scene == "MainMenu")
            {
                var logo = Named<TMP_Text>("Logo");
                return $"scene MainMenu | logo scale {logo.transform.localScale.x:F2} alpha {logo.color.a:F2}" +
                       $" | fader alpha {Named<Image>("Fader").color.a:F2}" +
                       $" | music volume {Named<AudioSource>("Music").volume:F2}" +
                       $" | parallax root {Vector(Named<Transform>("ParallaxRoot").localPosition)}";
            }

            var text = $"scene {Engine.Scene}";
            var player = Engine.FindAll<CharacterProvider>().FirstOrDefault();
            // Unity's bool conversion is false when no provider was found, so a scene without a
            // player skips this part.
            if (player)
            {
                var grounded = player.GetComponent<KinematicCharacterMotor>().GroundingStatus.IsStableOnGround;
                var weapon = player.GetComponent<WeaponInventory>().CurrentWeapon;
                text += $"\nplayer {Vector(player.transform.position)} {(grounded ? "grounded" : "airborne")}" +
                        $" | health {player.HealthSystem.CurrentHealth:F0}" +
                        (player.enabled ? "" : " | no control") +
                        $" | {weapon.WeaponName} ammo {weapon.CurrentAmmo} reserve {weapon.ReserveAmmo}" +
                        (weapon.IsReloading ? " reloading" : "");
            }

            var camera = Engine.FindAll<CameraController>().FirstOrDefault();
            if (camera)
            {
                var forward = camera.transform.forward;
                // Yaw runs from +z toward +x, so forward (1, 0, 0) gives 90.0. Pitch is positive
                // looking down, so forward.y = -0.5 gives 30.0.
                text += $"\ncamera yaw {MathF.Atan2(forward.x, forward.z) * 180f / MathF.PI:F1}" +
                        $" pitch {-MathF.Asin(forward.y) * 180f / MathF.PI:F1}";
            }

            var enemies = Engine.FindAll<SimpleEnemy>().ToArray();
            text += enemies.Length == 0 ? "\nenemy gone" : "";
            foreach (var enemy in enemies)
            {
                text += $"\nenemy {Vector(enemy.transform.position)} health {enemy.GetComponent<HealthSystem>().CurrentHealth:F0}";
            }

            var pickups = Engine.FindAll<HealthBuff>().Select(p => Vector(p.transform.position)).ToArray();
            return text + $"\npickups {(pickups.Length == 0 ? "none" : string.Join(" ", pickups))}";
        }
    }
}
