// Stand-in for BepInEx 6 (IL2CPP): the plug-in attribute, the base class with its log and config
// file, and the coroutine wrapper. Only what src/ and the start call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPluginAttribute : Attribute
    {
        public BepInPluginAttribute(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
        }

        public string GUID { get; }
    }

    public static class Paths
    {
        /// <summary>
        /// Relative, so it resolves against the working directory, as in the game's folder.
        /// </summary>
        public static string ConfigPath { get; } = Path.Combine("BepInEx", "config");
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public void LogInfo(object data)
        {
            Console.WriteLine(data);
        }
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    /// <summary>
    /// Reads "[Section]" and "Key = Value" lines; Bind falls back to the default where the file,
    /// the key or a readable value is missing.
    /// </summary>
    public sealed class ConfigFile
    {
        private readonly Dictionary<string, string> _values = new();

        public ConfigFile(string path)
        {
            if (!File.Exists(path))
                return;

            string section = "";

            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();

                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && line.Contains('='))
                    _values[section + "." + line.Split('=')[0].Trim()] =
                        line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            T value = defaultValue;

            try
            {
                if (_values.TryGetValue(section + "." + key, out string text))
                    value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }

            return new ConfigEntry<T> { Value = value };
        }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    using BepInEx.Configuration;
    using BepInEx.Logging;

    public abstract class BasePlugin
    {
        protected BasePlugin()
        {
            string guid = GetType().GetCustomAttribute<BepInPluginAttribute>().GUID;

            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, guid + ".cfg"));
        }

        public ManualLogSource Log { get; } = new();

        public ConfigFile Config { get; }

        public abstract void Load();
    }
}

namespace BepInEx.Unity.IL2CPP.Utils.Collections
{
    public static class CollectionExtensions
    {
        public static Il2CppSystem.Collections.IEnumerator WrapToIl2Cpp(
            this System.Collections.IEnumerator self)
        {
            return new Il2CppSystem.Collections.IEnumerator(self);
        }
    }
}
