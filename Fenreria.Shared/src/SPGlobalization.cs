/*
 * Supplies one shared CultureInfo, read from the current thread's culture when the shared instance
 * is first built, with en-US as the fallback and any culture name containing "zh" mapped to zh-CN.
 */
using System;
using System.Threading;
using System.Globalization;
using Fenreria.Interfaces.Globalization;

namespace Fenreria.Shared
{
    public class SPGlobalization : ISPGlobalization
    {
        private CultureInfo _culture;
        private static SPGlobalization _singleton;

        public static SPGlobalization GetGlobalization()
        {
            if (_singleton == null)
            {
                _singleton = new SPGlobalization();
            }
            return _singleton;
        }

        private SPGlobalization()
        {
            _culture = Thread.CurrentThread.CurrentCulture;
            if (_culture == null)
            {
                _culture = new CultureInfo("en-US");
            }
            /// Adjust Chinese culture synonym
            if (_culture.Name.Contains("zh"))
            {
                _culture = new CultureInfo("zh-CN");
            }
            _singleton = this;
        }

        public CultureInfo GetCulture => _culture;

        public void SetEnglishOnlyMode()
        {
            _culture = new CultureInfo("en-US");
        }

        /// <summary>
        /// Clears the shared instance so the next GetGlobalization re-reads the thread culture; a
        /// reference still held to this instance then returns a null culture.
        /// </summary>
        public void Reset()
        {
            _singleton = null;
            _culture = null;
        }
    }
}
