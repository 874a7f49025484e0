/*
 * Holds registered calculation settings and their current values, raises events when values
 * change, and persists exportable values. Values live in a persistent dictionary keyed by the
 * setting key's string, kept apart from the registrations. Values imported by SetState before a
 * setting is registered are therefore kept, and they are coerced when RegisterSetting later adds
 * that setting. Typed reads and writes go through FindSetting, which requires a registered setting
 * with a matching value type. Writes to registered settings pass through the setting's value
 * definition to coerce the value and compare it with the stored one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvsaLix.Configuration;
using EvsaLix.Diagnostics;

namespace EvsaLix.Results
{
    public class CalculationSettingsContainer : ICalculationSettingsContainer, IReadOnlyCalculationSettings, IPersistent
    {
        private readonly IAppLogger _logger;
        private readonly Dictionary<CalculationSettingKey, CalculationSetting> _settings = new Dictionary<CalculationSettingKey, CalculationSetting>();
        private readonly IPersistentStateDictionary _settingValues = new PersistentStateDictionary();

        public CalculationSettingsContainer(IAppLogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException("logger");
        }

        /// <summary>
        /// Exports only settings that are registered as exportable and also have a stored value; a
        /// setting still at its unstored default is left out.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            var settings = new PersistentStateDictionary();
            var filteredSettings = _settings.Where(s => s.Value.Accessibility == SettingAccessibility.Exportable);
            foreach (var setting in filteredSettings)
            {
                if (_settingValues.TryGetValue(setting.Key.Value, out var value))
                {
                    settings.Add(setting.Key.Value, value);
                }
            }

            return settings;
        }

        public void SetState(IPersistentStateDictionary nodes)
        {
            var keysFoundInNodes = new List<string>();
            // Keys are matched case-insensitively. A value for an unregistered key is stored as it
            // is, without coercion, and a value for a registered setting that is not exportable is
            // ignored. Every key seen is recorded, so the later pass can tell which stored values
            // were absent from the state.
            void ImportSettingValue(string key, object value)
            {
                var newSettingKey = _settings.Keys.FirstOrDefault(k => string.Equals(key, k.Value, StringComparison.OrdinalIgnoreCase));
                if (newSettingKey == null || !_settings.ContainsKey(newSettingKey))
                {
                    _settingValues[key] = value;
                }
                else
                {
                    var setting = _settings[newSettingKey];
                    if (setting.Accessibility == SettingAccessibility.Exportable)
                    {
                        SetValue(_settingValues, _settings[newSettingKey], value);
                    }
                }

                keysFoundInNodes.Add(key);
            }

            // Nested dictionaries are flattened: their leaves are imported under their own keys,
            // and the nesting key itself is never recorded.
            void ImportSettings(IPersistentStateDictionary settings)
            {
                foreach (var settingKey in settings.Keys)
                {
                    var value = settings[settingKey];
                    if (value is IPersistentStateDictionary v)
                    {
                        ImportSettings(v);
                    }
                    else
                    {
                        ImportSettingValue(settingKey, value);
                    }
                }
            }

            ImportSettings(nodes);
            // Stored values whose keys were absent from the imported state are reset to their
            // defaults, but only for registered exportable settings; unregistered values stay as
            // they are. For example, a state holding only A sets a previously stored, registered,
            // exportable B back to B's default.
            var settingsNotFound = _settingValues.Keys.Except(keysFoundInNodes, StringComparer.OrdinalIgnoreCase).ToList();
            foreach (var missingSetting in settingsNotFound)
            {
                var newSettingKey = _settings.Keys.FirstOrDefault(k => string.Equals(missingSetting, k.Value, StringComparison.OrdinalIgnoreCase));
                if (newSettingKey != null && _settings.ContainsKey(newSettingKey))
                {
                    var setting = _settings[newSettingKey];
                    if (setting.Accessibility == SettingAccessibility.Exportable)
                    {
                        SetValue(_settingValues, setting, setting.ValueDefinition.DefaultValue);
                    }
                }
            }
        }

        public T ChangeSettingValue<T>(CalculationSettingKey<T> key, T value, bool suppressEvent = false)
        {
            var setting = FindSetting(key);
            return SetValue(_settingValues, setting, value, suppressEvent);
        }

        /// <summary>
        /// Coerces without storing anything. Unlike FindSetting, which throws ArgumentException,
        /// this throws InvalidOperationException for an unknown key or a mismatched type.
        /// </summary>
        public T CoerceValue<T>(CalculationSettingKey<T> key, T value)
        {
            if (!_settings.ContainsKey(key))
            {
                throw new InvalidOperationException(string.Format("A setting with the name {0} has not been registered.", key));
            }

            CalculationSetting setting = _settings[key];
            if (!(setting is CalculationSetting<T> typedSetting))
            {
                throw new InvalidOperationException("The setting with the specified key (" + key.Value + ") does not match the specified type (" + typeof(T).FullName + ")");
            }

            return typedSetting.ValueDefinition.CoerceValue(value);
        }

        /// <summary>
        /// Falls back to the default when nothing is stored or the stored object is not a T, for
        /// example an imported value of another type.
        /// </summary>
        public T GetSettingValue<T>(CalculationSettingKey<T> key)
        {
            var setting = FindSetting(key);
            if (!_settingValues.ContainsKey(key.Value))
            {
                return setting.ValueDefinition.DefaultValue;
            }

            var storedValue = _settingValues[key.Value];
            return storedValue is T variable
                ? variable
                : setting.ValueDefinition.DefaultValue;
        }

        /// <summary>
        /// Registering a key a second time does nothing and raises no events. A value already
        /// stored, such as an imported one, is set again through the setting with events
        /// suppressed, so it is coerced, or replaced by the default if its type is wrong.
        /// SettingAdded and then SettingChanged both fire with the effective value.
        /// </summary>
        public void RegisterSetting<T>(CalculationSetting<T> setting)
        {
            if (_settings.ContainsKey(setting.Key))
            {
                return;
            }

            _settings.Add(setting.Key, setting);
            if (_settingValues.ContainsKey(setting.Key.Value))
            {
                var valueObject = _settingValues[setting.Key.Value];
                var value = valueObject is T result ? result : setting.ValueDefinition.DefaultValue;
                SetValue(_settingValues, setting, value, true);
            }

            var newValue = GetSettingValue(setting.Key);
            OnSettingAdded(new CalculationSettingChangeEventArgs(setting.Key, newValue));
            OnSettingChanged(new CalculationSettingChangeEventArgs(setting.Key, newValue));
        }

        public IReadOnlyList<CalculationSetting> Settings => _settings.Values.ToList();

        public event EventHandler<CalculationSettingChangeEventArgs> SettingChanged;

        /// <summary>
        /// Returns false only for an unregistered key; a registered key with a mismatched type
        /// still throws from FindSetting.
        /// </summary>
        public bool TryGetSettingValue<T>(CalculationSettingKey<T> key, out T value)
        {
            if (!_settings.ContainsKey(key))
            {
                value = default;
                return false;
            }

            value = GetSettingValue(key);
            return true;
        }

        public event EventHandler<CalculationSettingChangeEventArgs> SettingAdded;

        private CalculationSetting<T> FindSetting<T>(CalculationSettingKey<T> key)
        {
            if (!_settings.TryGetValue(key, out var result))
            {
                throw new ArgumentException("The key does not match any registered setting", "key");
            }

            if (!(result is CalculationSetting<T> calculationSetting))
            {
                throw new ArgumentException("The key type does not match the setting type.", "key");
            }

            return calculationSetting;
        }

        /// <summary>
        /// Stores the coerced value and returns it. A missing key is added and counts as a change.
        /// An existing value is replaced when it is not a T or when the definition says it differs.
        /// In that replacement case a null coerced value removes the entry, so later reads return
        /// the default.
        /// </summary>
        private T SetValue<T>(IPersistentStateDictionary settingContainer, CalculationSetting<T> setting, T value, bool suppressEvent = false)
        {
            var val = setting.ValueDefinition.CoerceValue(value);
            var objValue = (object)val;
            bool changed = false;
            if (!settingContainer.ContainsKey(setting.Key.Value))
            {
                settingContainer.Add(setting.Key.Value, objValue);
                changed = true;
            }
            else if (!(settingContainer[setting.Key.Value] is T existingValue) || !setting.ValueDefinition.AreEqual(existingValue, val))
            {
                if (objValue == null)
                {
                    settingContainer.Remove(setting.Key.Value);
                }
                else
                {
                    settingContainer[setting.Key.Value] = objValue;
                }

                changed = true;
            }

            if (changed && !suppressEvent)
            {
                OnSettingChanged(new CalculationSettingChangeEventArgs(setting.Key, objValue));
            }

            return val;
        }

        /// <summary>
        /// Untyped variant for SetState, which only has an object value. Unlike the typed one, it
        /// cannot suppress the change event.
        /// </summary>
        private void SetValue(IPersistentStateDictionary settingContainer, CalculationSetting setting, object value)
        {
            var val = setting.ValueDefinition.CoerceValue(value);
            bool changed = false;
            if (!settingContainer.ContainsKey(setting.Key.Value))
            {
                settingContainer.Add(setting.Key.Value, val);
                changed = true;
            }
            else if (!setting.ValueDefinition.AreEqual(settingContainer[setting.Key.Value], val))
            {
                if (val == null)
                {
                    settingContainer.Remove(setting.Key.Value);
                }
                else
                {
                    settingContainer[setting.Key.Value] = val;
                }

                changed = true;
            }

            if (changed)
            {
                OnSettingChanged(new CalculationSettingChangeEventArgs(setting.Key, val));
            }
        }

        /// <summary>
        /// Exceptions from SettingChanged handlers are logged at debug level and swallowed, so a
        /// failing subscriber does not abort the write that raised the event. Subscribers after the
        /// failing one are not invoked.
        /// </summary>
        protected virtual void OnSettingChanged(CalculationSettingChangeEventArgs args)
        {
            try
            {
                SettingChanged?.Invoke(this, args);
            }
            catch (Exception e)
            {
                _logger.Debug(e, "Setting the value for the key '" + args.Key.Value + "' excepted, possibly the result of an exception thrown in a callback");
            }
        }

        /// <summary>
        /// Unlike SettingChanged, an exception from a SettingAdded handler reaches the caller of
        /// RegisterSetting, after the setting has already been added.
        /// </summary>
        protected virtual void OnSettingAdded(CalculationSettingChangeEventArgs args)
        {
            SettingAdded?.Invoke(this, args);
        }
    }
}
