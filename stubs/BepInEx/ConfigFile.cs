// Stand-in for BepInEx 5's config file: settings bound to a real file, with [section] headings, each
// description as a comment and 'Key = value' lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        // The values the file held when last read, by section and key.
        private Dictionary<(string, string), string> _read = new Dictionary<(string, string), string>();

        public string ConfigFilePath { get; }

        public event EventHandler SettingChanged;

        public ConfigFile(string path)
        {
            ConfigFilePath = Path.GetFullPath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            if (File.Exists(ConfigFilePath)) Read();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            var entry = new ConfigEntry<T>(section, key, defaultValue, description);
            if (_read.TryGetValue((section, key), out var text)) entry.SetText(text);
            // Binding the same section and key again adds a second entry here, while BepInEx
            // returns the entry already bound to them.
            _entries.Add(entry);
            Save();
            return entry;
        }

        // Reads the file again; every setting whose value changed raises SettingChanged.
        public void Reload()
        {
            Read();
            foreach (var entry in _entries)
            {
                if (_read.TryGetValue((entry.Section, entry.Key), out var text) && entry.SetText(text))
                    SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void Read()
        {
            var read = new Dictionary<(string, string), string>();
            var section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && line.IndexOf('=') > 0)
                {
                    var at = line.IndexOf('=');
                    read[(section, line.Substring(0, at).Trim())] = line.Substring(at + 1).Trim();
                }
            }
            _read = read;
        }

        private void Save()
        {
            var text = new StringBuilder();
            // Only bound entries are written, so values read for keys that nothing has bound are
            // dropped from the file, whereas BepInEx keeps such orphaned values; BepInEx also
            // writes a setting-type line for each entry, which this stub leaves out.
            foreach (var section in _entries.GroupBy(entry => entry.Section))
            {
                text.Append('[').Append(section.Key).AppendLine("]").AppendLine();
                foreach (var entry in section)
                {
                    text.Append("## ").AppendLine(entry.Description.Description);
                    text.Append("# Default value: ").AppendLine(entry.DefaultText);
                    if (entry.Description.AcceptableValues != null)
                        text.Append("# Acceptable values: ").AppendLine(entry.Description.AcceptableValues.ToString());
                    text.Append(entry.Key).Append(" = ").AppendLine(entry.Text).AppendLine();
                }
            }
            File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; protected set; }
        public string Key { get; protected set; }
        public ConfigDescription Description { get; protected set; }
        internal abstract string Text { get; }
        internal abstract string DefaultText { get; }

        // Sets the value from its text in the file; true when the value changed.
        internal abstract bool SetText(string text);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly T _default;

        /// <summary>
        /// The setter is private, so a value changes only through the file; in BepInEx, callers can
        /// set Value, which saves the file and raises SettingChanged.
        /// </summary>
        public T Value { get; private set; }

        internal ConfigEntry(string section, string key, T defaultValue, ConfigDescription description)
        {
            Section = section;
            Key = key;
            Description = description;
            _default = defaultValue;
            Value = defaultValue;
        }

        internal override string Text => Format(Value);
        internal override string DefaultText => Format(_default);

        internal override bool SetText(string text)
        {
            T value;
            // Text goes through Convert.ChangeType, which does not produce enums, whereas BepInEx
            // reads enum settings by name.
            try { value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
            catch (FormatException) { return false; }
            if (Description.AcceptableValues != null) value = (T)Description.AcceptableValues.Clamp(value);
            if (EqualityComparer<T>.Default.Equals(value, Value)) return false;
            Value = value;
            return true;
        }

        private static string Format(T value) => Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public sealed class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }

        public AcceptableValueRange(T minValue, T maxValue)
        {
            // Nothing checks that the minimum is at most the maximum, while BepInEx throws an
            // ArgumentException when it is greater.
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            return MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        }

        public override string ToString() => $"From {MinValue} to {MaxValue}";
    }

    public sealed class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public T[] AcceptableValues { get; }

        public AcceptableValueList(params T[] acceptableValues)
        {
            // BepInEx throws for a null or empty list; this stub accepts both.
            AcceptableValues = acceptableValues;
        }

        // A value that is not in the list becomes the first one.
        public override object Clamp(object value)
        {
            return AcceptableValues.Contains((T)value) ? value : AcceptableValues[0];
        }

        public override string ToString() => string.Join(", ", AcceptableValues);
    }
}
