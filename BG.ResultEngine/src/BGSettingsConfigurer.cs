/*
 * Registers three blooming-correction settings into the given container: a read-only availability
 * flag, a read-write enabled flag, both false by default, and a read-write source wavelength of
 * type double.
 */
using EvsaLix.Configuration;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;

namespace BG.ResultEngine
{
    internal class BGSettingsConfigurer
    {
        public void ConfigureSettings(IProgrammableSettingsContainer container)
        {
            // As a read-only setting, availability stays false unless it is set outside this
            // container's write access.
            container.RegisterSetting(new CalculationSetting<bool>(ReservedProgrammableSettings.BloomingCorrectionAvailableKey, new BooleanSettingValueDefinition(false), SettingAccessibility.readonlySetting));
            container.RegisterSetting(new CalculationSetting<bool>(ReservedProgrammableSettings.BloomingCorrectionEnabledKey, new BooleanSettingValueDefinition(false), SettingAccessibility.readWriteSetting));
            container.RegisterSetting(new CalculationSetting<double>(ReservedProgrammableSettings.BloomingCorrectionSourceWavelengthKey, new DoubleSettingValueDefinition(1030, 1030, 1080), SettingAccessibility.readWriteSetting));
        }
    }
}
