// Stand-in for the Unity engine: time, logging, screen, application, resources, legacy input, coroutines
// and the components that only hold state or print.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public static class Time
    {
        public static float deltaTime => Engine.DeltaTime;

        public static float time => Engine.Frame * Engine.DeltaTime;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine($"warning: {message}");
    }

    public static class Screen
    {
        /// <summary>
        /// These are writable fields with fixed defaults, while Unity's are read-only and report
        /// the real display.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    public static class Application
    {
        public static void Quit() => Engine.Quit = true;
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => Engine.Assets.GetValueOrDefault(path) as T;
    }

    public enum KeyCode
    {
        R,
        Alpha1,
        Alpha2,
        Alpha3,
        Alpha4,
        Alpha5,
        Alpha6,
        Alpha7,
        Alpha8,
        Alpha9,
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> Keys = new();
        internal static readonly Dictionary<string, float> Axes = new();

        public static bool GetKeyDown(KeyCode key) => Keys.Contains(key);

        public static float GetAxis(string axisName) => Axes.GetValueOrDefault(axisName);
    }

    public class WaitForSeconds
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public class Camera : Behaviour
    {
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1f;

        public void PlayOneShot(AudioClip clip) => Console.WriteLine($"{name} plays {clip.name}");

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) =>
            Console.WriteLine($"One shot audio plays {clip.name}");
    }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// Play and Stop do nothing here, unlike Unity, where they start and stop emission.
        /// </summary>
        public void Play()
        {
        }

        public void Stop()
        {
        }
    }
}
