// Stand-in for the BepInEx plug-in loader (BepInEx, BepInEx.Configuration, BepInEx.Logging): the
// plug-in attribute and base class, the config file under BepInEx/config/ of the current folder,
// and a log source that prints to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    public sealed class PluginInfo
    {
        internal PluginInfo(BepInPlugin metadata) => Metadata = metadata;

        public BepInPlugin Metadata { get; }
    }

    /// <summary>Reads its own BepInPlugin attribute and opens BepInEx/config/GUID.cfg.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>()!;
            Info = new PluginInfo(metadata);
            Logger = new ManualLogSource(metadata.Name);
            // The path follows the working directory here, while BepInEx puts config files under
            // its own config folder beside the game.
            Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", metadata.GUID + ".cfg"), metadata);
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        /// <summary>
        /// Only Info and Warning exist here, and they print straight to the console. BepInEx's log
        /// source also has Error, Debug and other levels and passes messages to its log listeners.
        /// </summary>
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{SourceName}] {data}");
        public void LogWarning(object data) => Console.WriteLine($"[Warning:{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// "[Section]" headers, "Key = Value" lines and "#" comments. Values are read when an entry
    /// is bound and the whole file is written again after every bind and every change.
    /// </summary>
    public sealed class ConfigFile
    {
        private readonly string _path;
        private readonly BepInPlugin _owner;
        private readonly Dictionary<(string, string), string> _fileValues = new Dictionary<(string, string), string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public ConfigFile(string path, BepInPlugin owner)
        {
            _path = path;
            _owner = owner;
            if (!File.Exists(path))
                return;

            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith('[') && line.EndsWith(']'))
                    section = line[1..^1].Trim();
                else if (!line.StartsWith('#') && line.Contains('='))
                    _fileValues[(section, line[..line.IndexOf('=')].Trim())] = line[(line.IndexOf('=') + 1)..].Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>
        /// Binding the same section and key again adds a second entry here, which Save then writes
        /// twice. BepInEx instead returns the entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription? configDescription = null)
        {
            ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription ?? new ConfigDescription(""));
            if (_fileValues.TryGetValue((section, key), out string? text))
            {
                try
                {
                    entry.SetFromFile(ConfigEntryBase.Parse<T>(text));
                }
                catch (FormatException)
                {
                    // A value that can't be read keeps the default.
                }
            }

            _entries.Add(entry);
            Save();
            return entry;
        }

        public void Save()
        {
            List<string> lines = new List<string>
            {
                $"## Settings file was created by plugin {_owner.Name} v{_owner.Version}",
                $"## Plugin GUID: {_owner.GUID}"
            };

            foreach (IGrouping<string, ConfigEntryBase> group in _entries.GroupBy(e => e.Section))
            {
                lines.Add("");
                lines.Add($"[{group.Key}]");
                foreach (ConfigEntryBase entry in group)
                {
                    lines.Add("");
                    lines.Add($"## {entry.Description.Description}");
                    lines.Add($"# Setting type: {entry.SettingType.Name}");
                    lines.Add($"# Default value: {ConfigEntryBase.Format(entry.DefaultValue)}");
                    if (entry.Description.AcceptableValues != null)
                        lines.Add($"# {entry.Description.AcceptableValues}");
                    lines.Add($"{entry.Key} = {ConfigEntryBase.Format(entry.BoxedValue)}");
                }
            }

            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            File.WriteAllLines(_path, lines);
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, string section, string key, ConfigDescription description)
        {
            ConfigFile = file;
            Section = section;
            Key = key;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public ConfigDescription Description { get; }
        public abstract Type SettingType { get; }
        public abstract object DefaultValue { get; }
        public abstract object BoxedValue { get; }

        internal static string Format(object value) => value switch
        {
            bool b => b ? "true" : "false",
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString() ?? ""
        };

        internal static T Parse<T>(string text)
        {
            if (typeof(T).IsEnum)
                return Enum.TryParse(typeof(T), text, true, out object? value) ? (T)value! : throw new FormatException(text);

            return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly T _defaultValue;
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
            : base(file, section, key, description)
        {
            _defaultValue = defaultValue;
            _value = Clamp(defaultValue);
        }

        public override Type SettingType => typeof(T);
        public override object DefaultValue => _defaultValue!;
        public override object BoxedValue => _value!;

        /// <summary>Kept within the acceptable values; a change saves the file.</summary>
        public T Value
        {
            get => _value;
            // A change saves the file but raises no SettingChanged event, unlike BepInEx.
            set
            {
                T clamped = Clamp(value);
                if (EqualityComparer<T>.Default.Equals(clamped, _value))
                    return;

                _value = clamped;
                ConfigFile.Save();
            }
        }

        internal void SetFromFile(T value) => _value = Clamp(value);

        private T Clamp(T value) =>
            Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value!) : value;
    }

    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase? acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase? AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0)
                return MinValue;

            return MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        }

        public override string ToString() =>
            $"Acceptable value range: From {ConfigEntryBase.Format(MinValue)} to {ConfigEntryBase.Format(MaxValue)}";
    }
}
