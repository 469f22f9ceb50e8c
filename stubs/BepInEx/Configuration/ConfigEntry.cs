// Stand-in for BepInEx.Configuration's ConfigEntryBase, ConfigEntry<T>, SettingChangedEventArgs and
// the text conversion of setting values (bool, int, float, double, string, enums; invariant culture).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx.Logging;

namespace BepInEx.Configuration
{
    public sealed class SettingChangedEventArgs : EventArgs
    {
        public SettingChangedEventArgs(ConfigEntryBase changedSetting) => ChangedSetting = changedSetting;

        public ConfigEntryBase ChangedSetting { get; }
    }

    public abstract class ConfigEntryBase
    {
        private static readonly ManualLogSource Log = new ManualLogSource("BepInEx");

        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            if (!IsSupported(settingType)) throw new ArgumentException("Settings of type " + settingType.Name + " are not supported.");
            if (description?.AcceptableValues != null && description.AcceptableValues.ValueType != settingType)
                throw new ArgumentException("The acceptable values of " + definition + " are not of type " + settingType.Name + ".");
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description ?? new ConfigDescription(string.Empty);
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => Serialize(BoxedValue, SettingType);

        // Invalid text leaves the value as it is and logs a warning.
        public void SetSerializedValue(string value)
        {
            // Only format, overflow and argument errors are caught here, so any other exception
            // from parsing escapes, while BepInEx catches every exception at this point and logs
            // the same warning.
            try
            {
                BoxedValue = Deserialize(value, SettingType);
            }
            catch (Exception ex) when (ex is FormatException or OverflowException or ArgumentException)
            {
                Log.LogWarning($"Config value of setting \"{Definition}\" could not be parsed and will be ignored. Reason: {ex.Message}; Value: {value}");
            }
        }

        protected object ClampValue(object value) => Description.AcceptableValues?.Clamp(value) ?? value;

        internal void WriteTo(TextWriter writer)
        {
            if (Description.Description.Length > 0)
                foreach (string line in Description.Description.Split('\n')) writer.WriteLine("## " + line.TrimEnd('\r'));
            writer.WriteLine("# Setting type: " + SettingType.Name);
            writer.WriteLine("# Default value: " + Serialize(DefaultValue, SettingType));
            // An enum setting without acceptable values gets no line listing its names here, while
            // BepInEx writes an "Acceptable values" line with the enum's names, plus a hint for
            // flag enums.
            if (Description.AcceptableValues != null) writer.WriteLine(Description.AcceptableValues.ToDescriptionString());
            writer.WriteLine(Definition.Key + " = " + GetSerializedValue());
        }

        public override string ToString() => Definition + " = " + GetSerializedValue();

        private static bool IsSupported(Type type) => type.IsEnum || type == typeof(string) || type == typeof(bool)
            || type == typeof(int) || type == typeof(float) || type == typeof(double);

        internal static string Serialize(object value, Type type) => value switch
        {
            null => string.Empty,
            bool b => b ? "true" : "false",
            IFormattable f when !type.IsEnum => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString(),
        };

        internal static object Deserialize(string text, Type type)
        {
            text = (text ?? string.Empty).Trim();
            if (type == typeof(string)) return text;
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(bool)) return bool.Parse(text);
            if (type == typeof(int)) return int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
            if (type == typeof(float)) return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, typeof(T), defaultValue, description)
        {
            _value = (T)ClampValue(defaultValue);
        }

        // Clamped to the acceptable values; a real change is announced and, if the file wants it, saved.
        public T Value
        {
            get => _value;
            set
            {
                value = (T)ClampValue(value);
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                if (ConfigFile.Quiet) return;
                // Only the file's SettingChanged event is raised here, while BepInEx's
                // ConfigEntry<T> also raises its own SettingChanged event, which this stub does
                // not have.
                ConfigFile.OnSettingChanged(this);
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }
}
