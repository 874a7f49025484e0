using System;
using System.Collections.Generic;

namespace EvsaLix.Results
{
    /// <summary>
    /// Names a calculation setting; keys with the same value are the same setting.
    /// </summary>
    public class CalculationSettingKey : IEquatable<CalculationSettingKey>
    {
        public CalculationSettingKey(string value)
        {
            Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        public string Value { get; }

        public bool Equals(CalculationSettingKey other) => !ReferenceEquals(other, null) && string.Equals(Value, other.Value, StringComparison.Ordinal);

        public override bool Equals(object obj) => Equals(obj as CalculationSettingKey);

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(Value);

        public static bool operator ==(CalculationSettingKey left, CalculationSettingKey right) =>
            ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);

        public static bool operator !=(CalculationSettingKey left, CalculationSettingKey right) => !(left == right);

        public override string ToString() => Value;
    }

    /// <summary>
    /// The key of a setting whose values are T.
    /// </summary>
    public sealed class CalculationSettingKey<T> : CalculationSettingKey
    {
        public CalculationSettingKey(string value) : base(value)
        {
        }
    }

    /// <summary>
    /// Who may see and change a setting. Only exportable settings are saved with the setup.
    /// </summary>
    public enum SettingAccessibility
    {
        Exportable,
        readWriteSetting,
        readonlySetting,
    }

    /// <summary>
    /// Default, coercion and equality of the values of a setting.
    /// </summary>
    public interface ISettingValueDefinition
    {
        object DefaultValue { get; }

        bool AreEqual(object value1, object value2);

        object CoerceValue(object value);
    }

    public interface ISettingValueDefinition<T> : ISettingValueDefinition
    {
        new T DefaultValue { get; }

        bool AreEqual(T value1, T value2);

        T CoerceValue(T value);
    }

    /// <summary>
    /// A setting that calculations read: its key, its value definition and who may change it.
    /// </summary>
    public abstract class CalculationSetting
    {
        protected CalculationSetting(CalculationSettingKey key, ISettingValueDefinition valueDefinition, SettingAccessibility accessibility)
        {
            Key = key ?? throw new ArgumentNullException(nameof(key));
            ValueDefinition = valueDefinition ?? throw new ArgumentNullException(nameof(valueDefinition));
            Accessibility = accessibility;
        }

        public CalculationSettingKey Key { get; }

        public ISettingValueDefinition ValueDefinition { get; }

        public SettingAccessibility Accessibility { get; }

        public static CalculationSetting<T> Create<T>(CalculationSettingKey<T> key, ISettingValueDefinition<T> valueDefinition,
            SettingAccessibility accessibility = SettingAccessibility.Exportable) =>
            new CalculationSetting<T>(key, valueDefinition, accessibility);
    }

    public sealed class CalculationSetting<T> : CalculationSetting
    {
        public CalculationSetting(CalculationSettingKey<T> key, ISettingValueDefinition<T> valueDefinition,
            SettingAccessibility accessibility = SettingAccessibility.Exportable)
            : base(key, valueDefinition, accessibility)
        {
        }

        public new CalculationSettingKey<T> Key => (CalculationSettingKey<T>)base.Key;

        public new ISettingValueDefinition<T> ValueDefinition => (ISettingValueDefinition<T>)base.ValueDefinition;
    }

    public class CalculationSettingChangeEventArgs : EventArgs
    {
        public CalculationSettingChangeEventArgs(CalculationSettingKey key, object value)
        {
            Key = key;
            Value = value;
        }

        public CalculationSettingKey Key { get; }

        /// <summary>
        /// The value in force after the change.
        /// </summary>
        public object Value { get; }
    }

    /// <summary>
    /// The settings as calculations see them.
    /// </summary>
    public interface IReadOnlyCalculationSettings
    {
        IReadOnlyList<CalculationSetting> Settings { get; }

        T GetSettingValue<T>(CalculationSettingKey<T> key);

        bool TryGetSettingValue<T>(CalculationSettingKey<T> key, out T value);

        event EventHandler<CalculationSettingChangeEventArgs> SettingChanged;
    }

    /// <summary>
    /// Where calculations register their settings and the user changes them.
    /// </summary>
    public interface ICalculationSettingsContainer : IReadOnlyCalculationSettings
    {
        void RegisterSetting<T>(CalculationSetting<T> setting);

        T ChangeSettingValue<T>(CalculationSettingKey<T> key, T value, bool suppressEvent = false);

        T CoerceValue<T>(CalculationSettingKey<T> key, T value);

        event EventHandler<CalculationSettingChangeEventArgs> SettingAdded;
    }
}
