/*
 * Contract for reading and writing double-valued settings by name; SetValue writes zero when no
 * value is given.
 */
namespace Fenreria.Automation
{
    public interface IAProgrammableSettings
    {
        double GetValue(AProgrammableSettingsNames name);
        void SetValue(AProgrammableSettingsNames name, double value = 0);
    }
}
