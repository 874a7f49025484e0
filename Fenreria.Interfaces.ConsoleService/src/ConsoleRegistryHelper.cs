using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// Utility methods for retrieving Console Service and product information from the registry
    /// </summary>
    public static class ConsoleRegistryHelper
    {
        /// <summary>
        /// The name which identifies the Console Service
        /// </summary>
        public const string CONSOLE_SERVICE_IDENTIFER = "Fenreria Console Service";

        /// <summary>
        /// The name of the Console Service process
        /// </summary>
        public const string CONSOLE_SERVICE_PROCESS_NAME = "Fenreria.ConsoleService";

        /// <summary>
        /// The node containing all Fenreria information
        /// </summary>
        public const string FENRERIA_REGISTRY_NODE = @"Software\Fenreria";

        /// <summary>
        /// The node for V5 information
        /// </summary>
        public const string VERSION5_REGISTRY_NODE = @"Software\Fenreria\Version5";

        /// <summary>
        /// The node for Console Service information
        /// </summary>
        public const string CONSOLE_REGISTRY_NODE = @"Software\Fenreria\ConsoleService";

        /// <summary>
        /// The node (relative to <see cref="FENRERIA_REGISTRY_NODE"/>) for Console Service information
        /// </summary>
        public const string CONSOLE_SERVICE_RELATIVE_REGISTRY_NODE = "ConsoleService";

        /// <summary>
        /// The node (relative to <see cref="FENRERIA_REGISTRY_NODE"/>) for Debug information
        /// </summary>
        public const string DEBUG_RELATIVE_REGISTRY_NODE = "Debug";

        /// <summary>
        /// The value name containing the root path
        /// </summary>
        public const string ROOT_REGISTRY_VALUE_NAME = "Root";

        /// <summary>
        /// The value name containing the application name
        /// </summary>
        public const string APP_NAME_REGISTRY_VALUE_NAME = "Name";

        /// <summary>
        /// The value name containing the application version
        /// </summary>
        public const string APP_VERSION_REGISTRY_VALUE_NAME = "Version";

        private const string PORTFINDER_CONFIG_XML_FILE_NAME = "PortFinder.config.xml";

        /// <summary>
        /// Finds the installation directory of the Console Service, or null if not found
        /// </summary>
        public static string FindConsoleServicePath()
        {
            // Always reads the 64-bit registry view, so a 32-bit caller still sees the keys the
            // service wrote, not the WOW6432Node copies.
            using (var registryBaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var hostKey = registryBaseKey.OpenSubKey(CONSOLE_REGISTRY_NODE))
            {
                if (hostKey != null)
                {
                    // A missing Root value, or one stored as a non-string type, yields null just
                    // like a missing key.
                    return hostKey.GetValue(ROOT_REGISTRY_VALUE_NAME, null) as string;
                }
            }

            return null;
        }

        /// <summary>
        /// The path of the PortFinder configuration file
        /// </summary>
        public static string GetPortFinderConfigPath()
        {
            var consoleServicePath = FindConsoleServicePath();
            if (consoleServicePath == null)
            {
                // With no registry entry, the config file is looked for beside this assembly.
                // CodeBase is a file URI, so LocalPath turns it back into a disk path.
                var fallbackCodeBase = new Uri(Assembly.GetExecutingAssembly().CodeBase);
                var fallbackDirectory = Path.GetDirectoryName(fallbackCodeBase.LocalPath);
                if (string.IsNullOrWhiteSpace(fallbackDirectory))
                {
                    return null;
                }

                // The directory is wrapped in a Uri again and read back through LocalPath, so the
                // returned path is in the same local form as the registry case.
                fallbackCodeBase = new Uri(fallbackDirectory);
                consoleServicePath = fallbackCodeBase.LocalPath;
            }

            // Example: a Root of C:\Svc gives C:\Svc\PortFinder.config.xml.
            return Path.Combine(consoleServicePath, PORTFINDER_CONFIG_XML_FILE_NAME);
        }

        /// <summary>
        /// Tries to find the product name associated with the given application prefix
        /// </summary>
        /// <param name="applicationPrefix">The application prefix</param>
        /// <returns>The product name, or the application prefix if not found</returns>
        public static string TryFindProductName(string applicationPrefix)
        {
            // The prefix is passed as given here, while TryFindProductRoot trims underscores
            // first, so a prefix like "BGP_" can resolve in one method and not the other.
            var keyName = TryFindProductRootKeyName(applicationPrefix);
            if (keyName != null)
            {
                using (var registryBaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var hostKey = registryBaseKey.OpenSubKey(FENRERIA_REGISTRY_NODE))
                {
                    if (hostKey != null)
                    {
                        using (var hostinfoKey = hostKey.OpenSubKey(keyName))
                        {
                            if (hostinfoKey != null)
                            {
                                // Once the product key is found, a missing Name value returns null
                                // rather than falling back to the prefix.
                                return hostinfoKey.GetValue(APP_NAME_REGISTRY_VALUE_NAME, null) as string;
                            }
                        }
                    }
                }
            }

            return applicationPrefix;
        }

        /// <summary>
        /// Tries to find the product path associated with the given application prefix
        /// </summary>
        /// <param name="applicationPrefix">The application prefix</param>
        /// <param name="applicationVersion">The specific version of the application, if required. Null for any version.</param>
        /// <returns>The product path, or null if not found</returns>
        public static string TryFindProductRoot(string applicationPrefix, Version applicationVersion = null)
        {
            // Leading and trailing underscores are trimmed only for the key lookup; the V5 scan
            // below still matches on the untrimmed prefix.
            var keyName = TryFindProductRootKeyName(applicationPrefix.Trim('_'));
            using (var registryBaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                if (keyName != null)
                {
                    using (var hostKey = registryBaseKey.OpenSubKey(FENRERIA_REGISTRY_NODE))
                    {
                        if (hostKey != null)
                        {
                            using (var hostinfoKey = hostKey.OpenSubKey(keyName))
                            {
                                if (hostinfoKey != null)
                                {
                                    var productPath = hostinfoKey.GetValue(ROOT_REGISTRY_VALUE_NAME, null) as string;
                                    if (applicationVersion == null)
                                    {
                                        return productPath;
                                    }

                                    // A missing version reads as empty, which fails TryParse, so a
                                    // version-specific request then falls through to the V5 scan.
                                    var productVersionString = (hostinfoKey.GetValue(APP_VERSION_REGISTRY_VALUE_NAME, null) as string) ?? string.Empty;
                                    if (Version.TryParse(productVersionString, out var productVersion)
                                        && productVersion == applicationVersion)
                                    {
                                        return productPath;
                                    }
                                }
                            }
                        }
                    }
                }

                // Now try to find V5
                using (var hostKey = registryBaseKey.OpenSubKey(VERSION5_REGISTRY_NODE))
                {
                    if (hostKey != null)
                    {
                        var valueNames = hostKey.GetValueNames();
                        foreach (var valueName in valueNames)
                        {
                            // Value names are matched by case-insensitive prefix, and the first
                            // match in registry enumeration order wins.
                            if (valueName.StartsWith(applicationPrefix, StringComparison.OrdinalIgnoreCase))
                            {
                                var adobeDataServerName = hostKey.GetValue(valueName, null) as string;
                                if (!string.IsNullOrEmpty(adobeDataServerName))
                                {
                                    if (applicationVersion == null)
                                    {
                                        return adobeDataServerName;
                                    }

                                    // The version is read only from names with exactly one
                                    // underscore. Example: "BGP_5.0" splits into "BGP" and "5.0",
                                    // which matches a requested version 5.0. A name with more
                                    // underscores never matches a specific version.
                                    var valueParts = valueName.Split('_');
                                    if (valueParts.Length == 2
                                        && Version.TryParse(valueParts[1], out var productVersion)
                                        && productVersion == applicationVersion)
                                    {
                                        return adobeDataServerName;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        private static string TryFindProductRootKeyName(string applicationPrefix)
        {
            using (var registryBaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var hostKey = registryBaseKey.OpenSubKey(FENRERIA_REGISTRY_NODE))
            {
                if (hostKey == null)
                {
                    return null;
                }

                // A value under Debug takes priority over the ConsoleService mapping for the same
                // prefix.
                string keyName = null;
                using (var debugDataServerPath = hostKey.OpenSubKey(DEBUG_RELATIVE_REGISTRY_NODE))
                {
                    if (debugDataServerPath != null)
                    {
                        keyName = debugDataServerPath.GetValue(applicationPrefix, null) as string;
                    }
                }

                if (keyName != null)
                {
                    return keyName;
                }

                using (var prodDataServerpath = hostKey.OpenSubKey(CONSOLE_SERVICE_RELATIVE_REGISTRY_NODE))
                {
                    if (prodDataServerpath != null)
                    {
                        keyName = prodDataServerpath.GetValue(applicationPrefix, null) as string;
                    }
                }

                return keyName;
            }
        }
    }
}
