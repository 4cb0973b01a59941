// Stand-in for UnityEngine: Time, Random, Debug, Application, SystemInfo, Screen, their enums and the inspector attributes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }

        internal static void Clear()
        {
            time = deltaTime = realtimeSinceStartup = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public static class Random
    {
        /// <summary>
        /// The seed is fixed, so every run and every reset draws the same numbers; Unity seeds its
        /// generator differently at each start.
        /// </summary>
        static System.Random rng = new System.Random(12345);

        internal static void ResetStandIn() => rng = new System.Random(12345); // stand-in only

        public static int Range(int min, int max) => min >= max ? min : rng.Next(min, max);
        /// <summary>
        /// NextDouble never returns 1, whereas Unity's Random.value can give both 0 and 1.
        /// </summary>
        public static float value => (float)rng.NextDouble();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(Text(message));
        public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + Text(message));
        public static void LogError(object message) => Console.Out.WriteLine("Error: " + Text(message));
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

        static string Text(object message) => message == null ? "Null" : message.ToString();
    }

    public enum RuntimePlatform { OSXPlayer = 1, IPhonePlayer = 8, Android = 11 }

    public enum SystemLanguage { English = 10, Russian = 30 }

    public static class Application
    {
        public static readonly List<string> openedURLs = new List<string>(); // stand-in only

        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English; // setter: stand-in only

        /// <summary>
        /// Only sets EngineHost.QuitRequested, and Step keeps running; Unity closes the player.
        /// </summary>
        public static void Quit() => EngineHost.QuitRequested = true;
        /// <summary>
        /// Only records the URL in openedURLs and opens nothing, unlike Unity.
        /// </summary>
        public static void OpenURL(string url) => openedURLs.Add(url);

        internal static void ResetStandIn() // stand-in only
        {
            openedURLs.Clear();
            systemLanguage = SystemLanguage.English;
        }
    }

    public static class SystemInfo
    {
        public const string DefaultDeviceId = "0123456789abcdef0123456789abcdef"; // stand-in only

        public static string deviceUniqueIdentifier { get; set; } = DefaultDeviceId; // setter: stand-in only
        public static string deviceModel => "Stand-in Phone";
        public static string operatingSystem => "Android OS 9 / API-28";

        internal static void ResetStandIn() => deviceUniqueIdentifier = DefaultDeviceId; // stand-in only
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is always 1280 by 720 here; Unity reports the real one.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
    }

    public enum SendMessageOptions { RequireReceiver = 0 }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute
    {
        public readonly float height;
        public SpaceAttribute(float height) { this.height = height; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}

namespace UnityEngine
{
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;
    }
}
