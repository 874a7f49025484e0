/*
 * Keeps application settings in an appsettings.json file under a given user folder and answers
 * typed reads with a caller default when a key is absent. Scalar values go through one "settings"
 * path, while string lists sit at the root. Window placement is saved per window name as three
 * entries: the state as an integer, a comma-separated Top,Left,Width,Height string, and a
 * Maximized flag. ReadWindowSettings parses exactly that form back. Persist is the explicit save
 * step on the JSON store, and construction also deletes two legacy config files from isolated
 * storage.
 */
using EvsaLix.Configuration;
using Fenreria.Interfaces.Setup;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;                                                               // We need this ONLY for Rectangle
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading;
using System.Windows;
using System.Windows.Forms;


namespace Fenreria.Setup
{
    public sealed class SettingsHelper : ISettingsHelper
    {
        public const string SECTION_ENGLISHONLY = "EnglishOnly";
        
        #region Construction

        /// <summary>
        /// userSettings is the folder that receives appsettings.json; the legacy cleanup runs on
        /// every construction.
        /// </summary>
        public SettingsHelper(string userSettings)
        {
            _jsonSettings = new JsonSettings(FileSystem.Default, Path.Combine(userSettings, "appsettings.json"));
            ClearLegacyUserSettings();
        }

        #endregion




        #region Legacy Exclude


        /// <summary>
        /// Uses the per-user, per-domain isolated store; each file is deleted only if present, so a
        /// missing file raises nothing.
        /// </summary>
        public void ClearLegacyUserSettings()
        {
            const string beamGageSettings = "BeamGageSettings.config";
            const string beamgageSettings = "BeamMicSettings.config";

            IsolatedStorageFile fileIso = IsolatedStorageFile.GetUserStoreForDomain();
 
            if (fileIso.FileExists(beamGageSettings))
            {
                fileIso.DeleteFile(beamGageSettings);
            }

            if (fileIso.FileExists(beamgageSettings))
            {
                fileIso.DeleteFile(beamgageSettings);
            }

        }

        #endregion



        #region ISettingsHelper Implementation

        public string ReadString(string section)
        {
             // A missing key yields an empty string, which ReadWindowSettings relies on to detect
             // absent entries.
             return ReadString(section, string.Empty);
        }

        public string ReadString(string section, string defaultValue)
        {
            
            return GetFromJson(_settingPath, section, defaultValue);
        }

        public void WriteString(string section, string value)
        {
            WriteToJson(_settingPath, section, value);
        }

        public int ReadInteger(string section)
        {
           return ReadInteger(section, 0);
        }

        public int ReadInteger(string section, int defaultValue)
        {

            return  GetFromJson(_settingPath, section, defaultValue);
        }

        private T GetFromJson<T>(SettingPath settingPath, string section,T defaultValue)
        {
            // The TryGet result decides, e.g. ReadInteger("x", 5) returns 5 when TryGet reports no
            // value for x.
            return _jsonSettings.TryGet(settingPath, section, out T value) ? value : defaultValue;
        }

        private  void WriteToJson<T>(SettingPath settingPath, string section, T value)
        {
           _jsonSettings.Set(settingPath, section, value);
        }

        public void WriteInteger(string section, int value)
        {
            WriteToJson(_settingPath, section, value);
        }

        public bool ReadBoolean(string section)
        {
           return ReadBoolean(section, false);
        }

        public bool ReadBoolean(string section, bool defaultValue)
        {
            return GetFromJson(_settingPath, section, defaultValue);
        }

        public void WriteBoolean(string section, bool value)
        {
            WriteToJson(_settingPath, section, value);
        }

        public void ReadStringList(string sectionStart, IList<String> list)
        {
            // The caller's list is cleared first, so it ends up empty when the key is absent;
            // lists use the root path, not the settings path.
            list.Clear();
           var root = SettingPath.Root;
            if (_jsonSettings.HasSetting(root, sectionStart))
            {
           foreach (var text in _jsonSettings.Get<IList<String>>(root, sectionStart))
           {
               list.Add(text);
           }
            }
        }

        public void WriteStringList(string sectionStart, IList<String> list)
        {
            var root = SettingPath.Root;
            // Stores at the root to match ReadStringList, handing the caller's list to the JSON
            // store.
            _jsonSettings.Set(root, sectionStart, list);
        }

        /// <summary>
        /// Restores a WPF window from the entries WriteWindowSettings produces; a saved Minimized
        /// state returns early as Normal and skips position and size.
        /// </summary>
        public void ReadWindowSettings(object windowObject)
        {
            var window = (Window)windowObject;
            string windowState = ReadString(window.Name + "WindowState");
            WindowState FinalState = WindowState.Normal;

            // The state is stored as the enum's integer, e.g. "2" becomes Maximized; an empty
            // entry keeps Normal.
            if (windowState.Length > 0)
                FinalState = (WindowState)Convert.ToInt32(windowState);

            if (FinalState == WindowState.Minimized)        // Don't ever want to start up minimized
            {
                window.WindowState = WindowState.Normal;
                return;
            }

            // Read the Rendered state of the window
            string windowLocation = ReadString(window.Name);

            if (windowLocation.Length > 0)
            {
                // Fields are Top,Left,Width,Height in invariant culture, each parsed separately so
                // a bad or missing field leaves only that property unchanged; e.g. "10,20" sets
                // Top and Left, and the index errors for Width and Height are swallowed.
                string[] array = windowLocation.Split(Convert.ToChar(","));

                try
                {
                    window.Top = Convert.ToDouble(array[0], CultureInfo.InvariantCulture);
                }
                catch (Exception)  // It doesn't matter
                {
                }

                try
                {
                    window.Left = Convert.ToDouble(array[1], CultureInfo.InvariantCulture);
                }
                catch (Exception)  // It doesn't matter
                {
                }

                try
                {
                    double Width = Convert.ToDouble(array[2], CultureInfo.InvariantCulture);
                    // Zero or negative sizes are ignored, so the window keeps its existing
                    // dimension.
                    if (Width > 0)
                        window.Width = Width;
                }
                catch (Exception)  // It doesn't matter
                {
                }

                try
                {
                    double Height = Convert.ToDouble(array[3], CultureInfo.InvariantCulture);
                    if (Height > 0)
                        window.Height = Height;
                }
                catch (Exception)  // It doesn't matter
                {
                }
            }

            string windowMaximized = ReadString(window.Name + "Maximized");
            // A missing flag counts as maximized, so a window with no stored settings opens
            // maximized; "False" keeps the state read above.
            if (windowMaximized == "True" || string.IsNullOrEmpty(windowMaximized))
            {
                FinalState = WindowState.Maximized;
            }

            // The above can result in a window being placed outside the bounds of the desktop.  This fixes that issue.

            Rectangle windowRect = new Rectangle((int)window.Left, (int)window.Top, (int)window.Width, (int)window.Height);

            // Set when any monitor's working area overlaps the restored rectangle, whose
            // coordinates are truncated to int; if none do, the window is centered instead.
            bool active = false;

            foreach (Screen scr in Screen.AllScreens)
            {
                if (scr.WorkingArea.IntersectsWith(windowRect))
                    active = true;
            }

            if (!active)
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // window.Renders the state of the screen AFTER the window renders

            if (System.Windows.Application.Current is null)
            {
                // Outside a WPF application the state is set at once; otherwise it is queued on
                // the current dispatcher at Render priority.
                window.WindowState = FinalState;
            }
            else
            {
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
                new ThreadStart(() => window.WindowState = FinalState),
                System.Windows.Threading.DispatcherPriority.Render, null);
            }
        }

        /// <summary>
        /// Writes the entries ReadWindowSettings reads back; an unnamed window throws because every
        /// key is built from the name.
        /// </summary>
        public void WriteWindowSettings(object windowObject)
        {
            var window = (Window)windowObject;
            if (window.Name.Length < 1)
                throw new ArgumentException("Window must have a name");

            // The state is always written, even when Minimized, but bounds and the flag change
            // only for Normal or Maximized, so a minimized window keeps its last saved geometry.
            WriteString(window.Name + "WindowState",((int)window.WindowState).ToString());

            if (window.WindowState is WindowState.Normal or WindowState.Maximized)
            {
                string coord;
                // When RestoreBounds is set, a maximized window saves its restored size rather
                // than its maximized extent.
                if (window.RestoreBounds == Rect.Empty)     // not sure why this is relevant
                {
                    coord = window.Top.ToString(CultureInfo.InvariantCulture) + "," + window.Left.ToString(CultureInfo.InvariantCulture) + "," + window.Width.ToString(CultureInfo.InvariantCulture) + "," + window.Height.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    coord = window.RestoreBounds.Top.ToString(CultureInfo.InvariantCulture) + "," + window.RestoreBounds.Left.ToString(CultureInfo.InvariantCulture) + "," + window.RestoreBounds.Width.ToString(CultureInfo.InvariantCulture) + "," + window.RestoreBounds.Height.ToString(CultureInfo.InvariantCulture);
                }
                WriteString(window.Name, coord);

                if (window.WindowState == WindowState.Maximized)
                    WriteString(window.Name + "Maximized", "True");
                else
                    WriteString(window.Name + "Maximized", "False");
            }
        }

        public void Persist()
        {
            _jsonSettings.Persist();
        }

        public bool RemoveSetting(string section)
        {
            // Removes only from the settings path; root-level string lists are unaffected.
            return _jsonSettings.Remove(_settingPath, section);
        }

        /// <summary>
        /// Created in the constructor and used by every accessor.
        /// </summary>
        JsonSettings _jsonSettings;
        /// <summary>
        /// Shared path for scalar reads and writes; string lists bypass it.
        /// </summary>
        SettingPath _settingPath = SettingPath.Create("settings");

        #endregion

    }
}
