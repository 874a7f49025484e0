/*
 * Finds the application description at startup. It looks for one fixed library in the running
 * directory, loads it, picks an exported type implementing IApplicationInfo (the configured one if
 * a name is set) and creates it through its parameterless constructor. Load and creation failures
 * are wrapped in InvalidOperationException with the cause as the inner exception.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;

namespace EvsaLix.Application
{
    public static class EvsaLixApplication
    {
        private const string FENRERIA_APPLICATION_DLL_NAME = "Fenreria.Application.dll";
        private const string APPLICATION_INFO_SETTING = "ApplicationInfo";

        /// <summary>
        /// The description that the program's configuration file names (appSettings "ApplicationInfo", a type's
        /// full name), else the first exported one.
        /// </summary>
        public static IApplicationInfo FindApplicationInfo()
        {
            // The pattern has no wildcards, so only a file with exactly this name matches;
            // otherwise GetFiles returns an empty array.
            var file = Directory.GetFiles(Assembly.GetExecutingAssembly().GetRunningDirectory(), FENRERIA_APPLICATION_DLL_NAME).FirstOrDefault();
            if (file == null)
            {
                throw new InvalidOperationException("The application info definition assembly was not found.");
            }

            try
            {
                var assembly = Assembly.LoadFrom(file);
                // Without a name, the first exported type implementing the interface wins; with
                // several, order decides.
                var named = ConfigurationManager.AppSettings[APPLICATION_INFO_SETTING];
                // When the setting is present, it must equal the type's full name exactly, case
                // included. A setting that names no exported implementing type leaves type null.
                var type = assembly.ExportedTypes.FirstOrDefault(t => t.ImplementsInterface<IApplicationInfo>() && (named == null || t.FullName == named))?.FullName;
                if (type == null)
                {
                    // Because this is inside the try, the general handler below catches this
                    // exception. It reaches the caller wrapped, with this message in the inner
                    // exception.
                    throw new InvalidOperationException("A valid application info implementation was not found. " +
                                                        "Ensure a public type that implements IApplicationInfo is in the assembly.");
                }

                // CreateInstance calls the public parameterless constructor; if there is none,
                // MissingMethodException is raised and handled next.
                return assembly.CreateInstance(type) as IApplicationInfo;
            }
            catch (MissingMethodException exception)
            {
                throw new InvalidOperationException("The application info definition implementation must have a parameterless constructor.", exception);
            }
            catch (FileLoadException exception)
            {
                throw new InvalidOperationException("The application info definition assembly failed to load.", exception);
            }
            catch (Exception exception)
            {
                throw new InvalidOperationException("The application info definition failed to load.", exception);
            }
        }
    }
}
