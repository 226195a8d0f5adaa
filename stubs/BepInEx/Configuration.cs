// Stand-in for BepInEx: the plain-text .cfg settings file and its bound entries.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            // A null description becomes an empty string in this stub, while BepInEx's
            // ConfigDescription throws ArgumentNullException on null.
            Description = description ?? "";
            AcceptableValues = acceptableValues;
        }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }
        public AcceptableValueRange(T minValue, T maxValue)
        {
            // Equal bounds pass in this stub. BepInEx's AcceptableValueRange throws
            // ArgumentException unless minValue is strictly below maxValue.
            if (maxValue.CompareTo(minValue) < 0) throw new ArgumentException("maxValue is below minValue");
            MinValue = minValue;
            MaxValue = maxValue;
        }
        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        public override string ToDescriptionString() =>
            $"# Acceptable value range: From {ConfigFile.Write(MinValue)} to {ConfigFile.Write(MaxValue)}";
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigFile File;
        internal string Section, Key;
        internal ConfigDescription Description;
        internal object DefaultBoxed;
        internal abstract Type SettingType { get; }
        internal abstract object BoxedValue { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;
        public event EventHandler SettingChanged;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
        {
            (File, Section, Key, Description, DefaultBoxed) = (file, section, key, description, defaultValue);
            // This stub never checks that the acceptable values suit T. BepInEx's entry
            // constructor throws ArgumentException when they are for another type.
            _value = Clamp(defaultValue);
        }

        internal override Type SettingType => typeof(T);
        internal override object BoxedValue { get => _value; set => Value = (T)value; }
        internal void Load(T saved) => _value = Clamp(saved);
        private T Clamp(T value) => Description?.AcceptableValues is { } range ? (T)range.Clamp(value) : value;

        public T Value
        {
            get => _value;
            set
            {
                value = Clamp(value);
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                File.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    // Format: "[Section]" headers, "## description" lines, "# ..." notes, "Key = Value"; values in invariant culture.
    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<(string, string), ConfigEntryBase> _entries = new();
        private readonly Dictionary<(string, string), string> _unbound = new(); // read from the file, not bound yet

        public ConfigFile(string configPath)
        {
            _path = configPath;
            if (!System.IO.File.Exists(_path)) return;
            var section = "";
            foreach (var raw in System.IO.File.ReadAllLines(_path))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
                var eq = line.IndexOf('=');
                if (eq > 0) _unbound[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            if (_entries.TryGetValue((section, key), out var bound)) return (ConfigEntry<T>)bound;
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            if (_unbound.TryGetValue((section, key), out var text))
            {
                _unbound.Remove((section, key));
                if (TryRead(text, typeof(T), out var saved)) entry.Load((T)saved);
            }
            _entries[(section, key)] = entry;
            Save();
            return entry;
        }

        /// <summary>What a settings manager does: sets the bound entry with this key from its text (the file is saved and
        /// SettingChanged runs). An unknown key or a text that doesn't parse throws and changes nothing.</summary>
        public void SetFromText(string key, string text)
        {
            var entry = _entries.Values.FirstOrDefault(e => e.Key == key) ?? throw new ArgumentException($"no setting {key}");
            if (!TryRead(text, entry.SettingType, out var value)) throw new ArgumentException($"{key} doesn't take {text}");
            entry.BoxedValue = value;
        }

        internal void Save()
        {
            var rows = _entries.Select(e => (e.Key, e.Value, Text: Write(e.Value.BoxedValue)))
                .Concat(_unbound.Select(u => (u.Key, Value: (ConfigEntryBase)null, Text: u.Value)));
            var sb = new StringBuilder();
            foreach (var section in rows.GroupBy(r => r.Key.Item1).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.Append('[').Append(section.Key).Append("]\n");
                foreach (var (key, entry, text) in section.OrderBy(r => r.Key.Item2, StringComparer.Ordinal))
                {
                    sb.Append('\n');
                    if (entry != null)
                    {
                        if (entry.Description is { Description.Length: > 0 } d)
                            foreach (var l in d.Description.Split('\n')) sb.Append("## ").Append(l.TrimEnd('\r')).Append('\n');
                        sb.Append("# Setting type: ").Append(entry.SettingType.Name).Append('\n');
                        sb.Append("# Default value: ").Append(Write(entry.DefaultBoxed)).Append('\n');
                        // A flags enum gets no note here that several values can be combined with
                        // commas. BepInEx writes that line after the acceptable values.
                        if (entry.SettingType.IsEnum)
                            sb.Append("# Acceptable values: ").Append(string.Join(", ", Enum.GetNames(entry.SettingType))).Append('\n');
                        if (entry.Description?.AcceptableValues is { } range) sb.Append(range.ToDescriptionString()).Append('\n');
                    }
                    sb.Append(key.Item2).Append(" = ").Append(text).Append('\n');
                }
                sb.Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            System.IO.File.WriteAllText(_path, sb.ToString());
        }

        internal static string Write(object value) => value switch
        {
            bool b => b ? "true" : "false",
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value?.ToString() ?? "",
        };

        private static bool TryRead(string text, Type type, out object value)
        {
            try
            {
                value = type.IsEnum ? Enum.Parse(type, text, true) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is InvalidCastException)
            {
                value = null;
                return false;
            }
        }
    }
}
