/*
 * Holds one constant key that names the default calculation in settings.
 */
namespace Fenreria.Shared
{
    public static class ProgrammableSettingsContainerKeys
    {
        public const string DEFAULT_CALCULATION_NAME = "_Core_";
    }
}
