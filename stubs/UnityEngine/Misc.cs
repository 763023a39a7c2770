// Stand-in for Unity's static services (Time, Random, Debug, Application, Screen, QualitySettings),
// its attributes and ScriptableObject; Unity itself can't be had here.
using System;
using System.IO;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)] public class CreateAssetMenuAttribute : Attribute { public string fileName; public string menuName; }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type type) { } }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T { name = typeof(T).Name };
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public static class Random
    {
        private static System.Random _rng = new System.Random();
        public static void InitState(int seed) => _rng = new System.Random(seed);
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : _rng.Next(minInclusive, maxExclusive);
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
        /// <summary>
        /// Draws from System.Random.NextDouble, so the value stays below 1 and the float Range
        /// never returns its max, unlike Unity, where Random.value and the float Range include both
        /// ends.
        /// </summary>
        public static float value => (float)_rng.NextDouble();
        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }
    }

    public static class Debug
    {
        public static void LogError(object message) => Console.WriteLine("[error] " + message);
        public static void LogException(Exception e) => Console.WriteLine("[exception] " + e);
    }

    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }

    public static class Application
    {
        public static bool isEditor => false;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        // The player's data folder sits in the working folder, so saves land in ./Saves.
        public static string dataPath => Path.Combine(Directory.GetCurrentDirectory(), "Game_Data");
        /// <summary>
        /// Points at the working folder, unlike Unity, which gives a per-user folder for the
        /// application.
        /// </summary>
        public static string persistentDataPath => Directory.GetCurrentDirectory();
        /// <summary>
        /// Only sets a flag on Host and does not end the program itself, unlike Unity, which closes
        /// the player.
        /// </summary>
        public static void Quit() => Host.QuitRequested = true;
    }

    public struct RefreshRate
    {
        public uint numerator, denominator;
        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
    }

    public struct Resolution
    {
        public int width, height;
        public RefreshRate refreshRateRatio;
        public override string ToString() => $"{width} x {height} @ {refreshRateRatio.value:F0}Hz";
    }

    public static class Screen
    {
        private static Resolution Res(int w, int h) => new Resolution { width = w, height = h, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } };
        /// <summary>
        /// A fixed list and a fixed 1920 x 1080 at 60 Hz, unlike Unity, which reports the real
        /// display's modes.
        /// </summary>
        public static Resolution[] resolutions => new[] { Res(1280, 720), Res(1600, 900), Res(1920, 1080), Res(2560, 1440) };
        public static Resolution currentResolution => Res(1920, 1080);
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; fullScreen = fullscreen; }
        internal static void Reset() => SetResolution(1920, 1080, true);
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
        private static int _level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => _level = index;
        public static int GetQualityLevel() => _level;
    }
}

namespace UnityEngine.Serialization { internal static class NamespaceAnchor { } }
namespace UnityEngine.Audio { internal static class NamespaceAnchor { } }
namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)] public class BurstCompileAttribute : Attribute { }
}
