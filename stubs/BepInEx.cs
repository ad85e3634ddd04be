// Stand-in for the BepInEx mod loader: the plug-in attributes and base class, and a small working
// config file that reads, binds, changes and saves settings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// Name and version are dropped in this stub, unlike BepInEx, whose attribute keeps them as
        /// Name and Version.
        /// </summary>
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
        }

        public string GUID { get; }
    }

    // The loader would load the named plug-in first; here it is only declared.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string dependencyGUID) { }
    }

    public static class Paths
    {
        // The folder of the plug-ins' .cfg files.
        public static string ConfigPath = ".";
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            string guid = GetType().GetCustomAttribute<BepInPlugin>().GUID;
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, guid + ".cfg"));
        }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public record ConfigDefinition(string Section, string Key);

    public class ConfigDescription(string description, AcceptableValueBase acceptableValues, params object[] tags)
    {
        public string Description { get; } = description;
        public AcceptableValueBase AcceptableValues { get; } = acceptableValues;
        public object[] Tags { get; } = tags;
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
    {
        public override object Clamp(object value) =>
            minValue.CompareTo(value) > 0 ? minValue : maxValue.CompareTo(value) < 0 ? maxValue : value;
    }

    /// <summary>
    /// These arguments carry nothing in this stub, unlike BepInEx, where they name the changed
    /// setting.
    /// </summary>
    public class SettingChangedEventArgs : EventArgs;

    public static class TomlTypeConverter
    {
        // Throws when the text can't be read as the type.
        public static object ConvertToValue(string value, Type valueType) =>
            Convert.ChangeType(value, valueType, CultureInfo.InvariantCulture);
    }

    public class ConfigEntry<T>
    {
        private readonly ConfigFile file;
        private T value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T value, ConfigDescription description)
        {
            this.file = file;
            Definition = definition;
            this.value = value;
            Description = description;
        }

        public ConfigDefinition Definition { get; }

        public ConfigDescription Description { get; }

        public T Value
        {
            get => value;
            set
            {
                if (Description?.AcceptableValues != null) value = (T)Description.AcceptableValues.Clamp(value);
                if (Equals(this.value, value)) return;
                this.value = value;
                file.OnSettingChanged();
            }
        }

        // The value as it is saved.
        public override string ToString() => Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<ConfigDefinition, object> entries = [];

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string line in File.ReadAllLines(path).Select(line => line.Trim()))
            {
                int split = line.IndexOf('=');
                if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
                else if (!line.StartsWith('#') && split > 0) OrphanedEntries[new(section, line[..split].Trim())] = line[(split + 1)..].Trim();
            }
        }

        // Text read from the file for settings that are not bound yet.
        private Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = [];

        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription)
        {
            if (entries.TryGetValue(configDefinition, out object bound)) return (ConfigEntry<T>)bound;
            ConfigEntry<T> entry = new(this, configDefinition, defaultValue, configDescription);
            entries[configDefinition] = entry;
            OrphanedEntries.Remove(configDefinition);
            Save();
            return entry;
        }

        internal void OnSettingChanged()
        {
            Save();
            SettingChanged?.Invoke(this, new SettingChangedEventArgs());
        }

        /// <summary>
        /// Only section headers and key = value lines are written here, while BepInEx also writes
        /// each setting's description and default value as comments.
        /// </summary>
        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, entries.Select(entry => (entry.Key, Text: entry.Value.ToString()))
                .Concat(OrphanedEntries.Select(entry => (entry.Key, Text: entry.Value)))
                .GroupBy(entry => entry.Key.Section)
                .SelectMany(section => section.Select(entry => $"{entry.Key.Key} = {entry.Text}").Prepend($"[{section.Key}]").Append("")));
        }
    }
}
