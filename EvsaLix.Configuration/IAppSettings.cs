using System;

namespace EvsaLix.Configuration
{
    /// <summary>
    /// The settings of a program (its own, or those kept for the current data source), addressed by a path and a key,
    /// as the second program's screens keep their choices.
    /// </summary>
    public interface IAppSettings
    {
        bool TryGetValue<T>(SettingPath path, string key, out T value);

        void SetValue<T>(SettingPath path, string key, T value);

        /// <summary>
        /// Keeps a value in the settings: the getter's value is written whenever the settings are stored, and the
        /// setter is handed the stored value when they are read (at once when restoreNow is set and one is stored).
        /// Disposing the result ends it.
        /// </summary>
        IDisposable Subscribe<T>(SettingPath path, string key, Func<T> getValue, Action<T> setValue, bool restoreNow);

        /// <summary>
        /// The values under the path are kept with these settings while the subscription lasts (a screen's settings
        /// kept in the setup while the screen is there).
        /// </summary>
        IDisposable Subscribe(SettingPath path);
    }
}
