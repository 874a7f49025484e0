/*
 * Holds two configuration key strings as const fields, which the compiler copies into each
 * assembly that uses them, so a changed value reaches those assemblies only once they are rebuilt.
 */
namespace Fenreria.Interfaces.Setup
{
    public static class CommonConfigurationKeys
    {
        public const string APPLICATION_NAME = "ApplicationName";

        public const string APPLICATION_VERSION = "ApplicationVersion";
    }
}
