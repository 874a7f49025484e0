using System;
using System.Collections.Generic;
using System.IO;

namespace DriverManager
{
    /// <summary>
    /// Flags must match exactly and are case-sensitive; any other argument, "-U" included, is taken
    /// as a series name to install.
    /// </summary>
    public class ArgumentParser
    {
        private List<string> _seriesToInstall;
        /// <summary>
        /// Parse the command line arguments
        /// </summary>
        /// <param name="args">Arguments from the command line</param>
        public void Parse(string[] args)
        {
            // The list is rebuilt on each call, so SeriesToInstall is null until Parse has run at
            // least once.
            _seriesToInstall = new List<string>();
            foreach (string arg in args)
            {
                if ("-u".Equals(arg))
                    Upgrade = true;
                else if ("-s".Equals(arg))
                    Silent = true;
                else if ("-l".Equals(arg))
                    LaunchAfter = true;
                else if (arg.StartsWith("-log="))
                {
                    // Only the text between the first and second '=' is kept, so -log=a=b gives
                    // "a". Surrounding single or double quotes are then trimmed.
                    string[] tokens = arg.Split('=');
                    if(tokens.Length>1)
                        LogPath = tokens[1].Trim('"', '\'');
                }
                else if (arg.Equals("-h") || arg.Equals("-help"))
                {
                    Help = true;
                }
                else
                    _seriesToInstall.Add(arg);
            }
        }
        /// <summary>
        /// Path to be used for logging output. Currently unused.
        /// </summary>
        public string LogPath
        {
            get;
            private set;
        }
        /// <summary>
        /// Indicates whether a process should be launched at the termination of the installation. Currently unused.
        /// </summary>
        public bool LaunchAfter
        {
            get;
            private set;
        }
        /// <summary>
        /// The list of device series for which drivers should be installed.
        /// </summary>
        public IReadOnlyList<string> SeriesToInstall
        {
            get
            {
                return _seriesToInstall;
            }
        }
        /// <summary>
        /// Indicates whether Driver Manager should run without displaying a GUI
        /// </summary>
        public bool Silent
        {
            get;
            private set;
        }
        /// <summary>
        /// Indicates whether to upgrade any existing drivers
        /// </summary>
        public bool Upgrade
        {
            get;
            private set;
        }
        /// <summary>
        /// Indicates whether to display command line help
        /// </summary>
        public bool Help
        {
            get;
            private set;
        }
    }
}
