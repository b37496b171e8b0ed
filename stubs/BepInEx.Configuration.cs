// Stand-in for BepInEx 5's configuration types (BepInEx.Configuration): a config file that reads
// and writes its .cfg, its entries, their descriptions and acceptable values, the keyboard
// shortcut type and the converter between values and their text in the file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration
{
    /// <summary>A setting's section and key; the two together name it within its file.</summary>
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }

        public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => HashCode.Combine(Section, Key);
        public override string ToString() => Section + "." + Key;
    }

    /// <summary>What a setting is for: its text, the values it accepts and free-form tags.</summary>
    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
    }

    /// <summary>The values a setting accepts.</summary>
    public abstract class AcceptableValueBase { }

    /// <summary>A setting that takes one of a fixed list of values.</summary>
    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public AcceptableValueList(params T[] acceptableValues) => AcceptableValues = acceptableValues;

        public T[] AcceptableValues { get; }
    }

    /// <summary>A setting that takes a value between two bounds.</summary>
    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }
    }

    /// <summary>One setting of a file, its value boxed.</summary>
    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public ConfigDescription Description { get; }

        /// <summary>The value; setting one of another type throws.</summary>
        public abstract object BoxedValue { get; set; }

        /// <summary>The value as the .cfg holds it.</summary>
        public string GetSerializedValue() => TomlTypeConverter.ConvertToString(BoxedValue, SettingType);
    }

    /// <summary>A setting of type T; each set saves its file while SaveOnConfigSet is on.</summary>
    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T value, T defaultValue, ConfigDescription description)
            : base(configFile, definition, typeof(T), defaultValue, description)
            => _value = value;

        public T Value
        {
            get => _value;
            set
            {
                _value = value;
                if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }

    /// <summary>
    /// A .cfg file and the entries bound to it, by definition, in the order they were bound.
    /// </summary>
    public class ConfigFile : Dictionary<ConfigDefinition, ConfigEntryBase>
    {
        /// <summary>Values read from the file, taken by the entries bound to them.</summary>
        private readonly Dictionary<ConfigDefinition, string> _saved = new Dictionary<ConfigDefinition, string>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath)) Read();
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }

        /// <summary>When on, every set of a value writes the file at once.</summary>
        public bool SaveOnConfigSet { get; set; } = true;

        /// <summary>
        /// Lists a setting, with the value saved in the file or else its default, and saves the
        /// file while SaveOnConfigSet is on. Binding the same definition again returns the same entry.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var definition = new ConfigDefinition(section, key);
            if (TryGetValue(definition, out ConfigEntryBase bound)) return (ConfigEntry<T>)bound;
            T value = _saved.TryGetValue(definition, out string text) ? (T)TomlTypeConverter.ConvertToValue(text, typeof(T)) : defaultValue;
            var entry = new ConfigEntry<T>(this, definition, value, defaultValue, configDescription);
            Add(definition, entry);
            if (SaveOnConfigSet) Save();
            return entry;
        }

        /// <summary>Writes every entry under its section's header.</summary>
        public void Save()
        {
            var lines = new List<string>();
            foreach (IGrouping<string, ConfigEntryBase> section in Values.GroupBy(e => e.Definition.Section))
            {
                lines.Add("[" + section.Key + "]");
                lines.AddRange(section.Select(e => e.Definition.Key + " = " + e.GetSerializedValue()));
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllLines(ConfigFilePath, lines);
        }

        private void Read()
        {
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.IndexOf('=') is int at && at > 0)
                    _saved[new ConfigDefinition(section, line.Substring(0, at).Trim())] = line.Substring(at + 1).Trim();
            }
        }
    }

    /// <summary>A main key and the modifier keys held with it; the empty one is unbound.</summary>
    public struct KeyboardShortcut
    {
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut(KeyCode.None);

        private readonly KeyCode[] _modifiers;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            _modifiers = modifiers;
        }

        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers => _modifiers ?? Array.Empty<KeyCode>();

        /// <summary>"LeftControl + F8": the modifiers, then the main key.</summary>
        public override string ToString() => string.Join(" + ", Modifiers.Append(MainKey));

        internal static KeyboardShortcut Parse(string text)
        {
            KeyCode[] keys = text.Split('+').Select(k => Enum.Parse<KeyCode>(k.Trim(), true)).ToArray();
            return new KeyboardShortcut(keys[keys.Length - 1], keys.Take(keys.Length - 1).ToArray());
        }
    }

    /// <summary>
    /// Converts values to and from their text in a .cfg: strings, bools, the numeric types in the
    /// invariant culture, enums (flags as "A, B") and keyboard shortcuts.
    /// </summary>
    public static class TomlTypeConverter
    {
        private static readonly Type[] Numbers =
        {
            typeof(int), typeof(long), typeof(short), typeof(byte), typeof(sbyte), typeof(uint),
            typeof(ushort), typeof(ulong), typeof(float), typeof(double), typeof(decimal),
        };

        public static string ConvertToString(object value, Type valueType)
        {
            if (valueType == typeof(string)) return (string)value;
            if (valueType == typeof(bool)) return (bool)value ? "true" : "false";
            if (valueType.IsEnum || valueType == typeof(KeyboardShortcut)) return value.ToString();
            if (Array.IndexOf(Numbers, valueType) >= 0) return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            throw new InvalidOperationException("No conversion to text for " + valueType);
        }

        public static object ConvertToValue(string value, Type valueType)
        {
            if (valueType == typeof(string)) return value;
            if (valueType == typeof(bool)) return bool.Parse(value);
            if (valueType.IsEnum) return Enum.Parse(valueType, value, true);
            if (valueType == typeof(KeyboardShortcut)) return KeyboardShortcut.Parse(value);
            if (Array.IndexOf(Numbers, valueType) >= 0) return Convert.ChangeType(value, valueType, CultureInfo.InvariantCulture);
            throw new InvalidOperationException("No conversion from text for " + valueType);
        }
    }
}
