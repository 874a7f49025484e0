/*
 * Checks whether an app domain has loaded an assembly. Each loaded assembly's name is compared
 * either with a simple name or with a full display name.
 */
using System.Linq;
using System.Reflection;

namespace System.Reflection
{
    public static class AppDomainExtensions
    {
        public static bool HasLoadedAssembly(this AppDomain appDomain, string assemblySimpleName)
        {
            if (appDomain == null)
            {
                throw new ArgumentNullException(nameof(appDomain));
            }

            // The == comparison is ordinal and case-sensitive, so "MyLib" does not match "mylib".
            return appDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblySimpleName) != null;
        }

        public static bool HasLoadedAssembly(this AppDomain appDomain, AssemblyName assemblyName)
        {
            if (appDomain == null)
            {
                throw new ArgumentNullException(nameof(appDomain));
            }

            // A null assemblyName returns false instead of throwing. Full names include version,
            // culture and public key token, so all of them must agree.
            return assemblyName != null && appDomain.GetAssemblies().FirstOrDefault(a => a.GetName().FullName == assemblyName.FullName) != null;
        }
    }
}
