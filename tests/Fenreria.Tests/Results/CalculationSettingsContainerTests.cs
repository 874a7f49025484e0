using System.Collections.Generic;
using EvsaLix.Configuration;
using EvsaLix.Diagnostics;
using EvsaLix.Results;
using Xunit;

namespace Fenreria.Tests.Results
{
    /// <summary>
    /// The settings that result calculations register (the result engine's programmable settings
    /// stand on this container), saved and restored with the setup.
    /// </summary>
    public class CalculationSettingsContainerTests
    {
        /// <summary>
        /// The saved state holds the key's name, "polarSpeed", not the field's name.
        /// </summary>
        private static readonly CalculationSettingKey<double> TravelSpeed = new CalculationSettingKey<double>("polarSpeed");
        private static readonly CalculationSettingKey<bool> Enabled = new CalculationSettingKey<bool>("enabled");

        [Fact]
        public void A_value_is_kept_in_range_saved_and_restored_and_a_missing_one_falls_back_to_its_default()
        {
            var container = new CalculationSettingsContainer(EmptyAppLogger.Default);
            var changes = new List<object>();
            container.SettingChanged += (sender, e) => changes.Add(e.Value);
            // Range 0.1 to 1000, default 25.
            container.RegisterSetting(CalculationSetting.Create(TravelSpeed, new DoubleSettingValueDefinition(25.0, 0.1, 1000.0)));
            container.RegisterSetting(new CalculationSetting<bool>(Enabled, new BooleanSettingValueDefinition(false), SettingAccessibility.readWriteSetting));

            // 2000 is held at the maximum, and the held value is what comes back.
            Assert.Equal(1000.0, container.ChangeSettingValue(TravelSpeed, 2000.0));
            container.ChangeSettingValue(Enabled, true);
            // Registering raises SettingChanged with the default, so the list opens with 25 and
            // false before the two changes.
            Assert.Equal(new object[] { 25.0, false, 1000.0, true }, changes);

            // Only exportable settings are saved.
            var state = container.GetState();
            Assert.Equal(new[] { "polarSpeed" }, state.Keys);

            var restored = new CalculationSettingsContainer(EmptyAppLogger.Default);
            // A state set before registration is applied when the setting registers.
            restored.SetState(state);
            restored.RegisterSetting(CalculationSetting.Create(TravelSpeed, new DoubleSettingValueDefinition(25.0, 0.1, 1000.0)));
            Assert.Equal(1000.0, restored.GetSettingValue(TravelSpeed));

            // A saved key that differs only in letter case restores the setting too.
            restored.SetState(new PersistentStateDictionary { ["POLARSPEED"] = 500.0 });
            Assert.Equal(500.0, restored.GetSettingValue(TravelSpeed));

            restored.SetState(new PersistentStateDictionary());
            // An empty state puts the setting back to its default.
            Assert.Equal(25.0, restored.GetSettingValue(TravelSpeed));
        }
    }
}
