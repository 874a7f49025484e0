using System;
using System.IO;

namespace Fenreria.Shared
{
    /// <summary>
    /// Reads values from a file of "[Section]" lines and "Key=Value" lines under them, as the
    /// header of the older products' data files holds its version. Section and key names are
    /// matched without regard to case; text after the file's first NUL character is not read.
    /// </summary>
    public class IniReader
    {
        private readonly string _fileName;

        public IniReader(string fileName)
        {
            _fileName = fileName;
        }

        /// <summary>
        /// The value of the key in the section, or defaultValue when either is missing.
        /// </summary>
        public string ReadString(string section, string key, string defaultValue)
        {
            var text = File.ReadAllText(_fileName);
            var end = text.IndexOf('\0');
            string current = null;
            foreach (var rawLine in (end < 0 ? text : text.Substring(0, end)).Split('\n'))
            {
                var line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                var equals = line.IndexOf('=');
                if (equals > 0 && string.Equals(current, section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(equals + 1).Trim();
                }
            }
            return defaultValue;
        }
    }
}
