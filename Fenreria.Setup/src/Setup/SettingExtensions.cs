/*
 * Checks a persisted state dictionary against the running application. It tries an application
 * name stored as text or as the enum, then falls back to a version entry, and accepts state that
 * has neither key. The second method accepts a stored state version only if it is no newer than
 * the file version.
 */
using EvsaLix.Application;
using EvsaLix.Configuration;
using System;

namespace Fenreria.Setup
{
    public static class SettingExtensions
    {
        public static bool IsSetupForThisApplication(this IPersistentStateDictionary state, IApplicationInfo applicationInfo)
        {

            if (state.TryGetValue<string>("ApplicationName", out var name))
            {
                if (Enum.TryParse<ApplicationTypes>(name, out var type))
                {
                    return type == applicationInfo.ApplicationType;
                }

                return name == applicationInfo.DisplayName;
            }

         
            // Reached when no text name was found, so an enum-typed value under the same key is
            // tried next.
            if (state.TryGetValue<ApplicationTypes>("ApplicationName", out var type2))
            {
                return type2 == applicationInfo.ApplicationType;
            }


      
            if (state.TryGetValue<string>("ApplicationVersion", out var version))
            {
                if (Version.TryParse(version, out _))
                {
                    return true;
                }

                if (Enum.TryParse<ApplicationTypes>(version, out var type))
                {
                    return type == applicationInfo.ApplicationType;
                }

                if (version == applicationInfo.DisplayName)
                {
                    return true;
                }

                // Also matches a display name that is the stored text followed by the registered
                // mark, e.g. "X" against "X®".
                return version + "®" == applicationInfo.DisplayName;
            }

            return true;


        }

        public static bool IsSetupVersionSafeForThisApplication(this IPersistentStateDictionary state, IApplicationInfo applicationInfo)
        {
            // Fails when the entry is missing; e.g. a stored 2.1 against file version 2.3 passes,
            // while 2.4 fails.
            return state.TryGetValue<Version>("StateVersion", out var version) && version <= applicationInfo.VersionInfo.FileVersion;
        }

    }


}
