using System.Collections.Generic;

namespace Fenreria.Interfaces.Setup
{
    /// <summary>
    /// Reads and writes named application settings; writes may not be stored until Persist is
    /// called.
    /// </summary>
    public interface ISettingsHelper
    {
        /// <summary>
        /// The window (WPF's Window) is passed as an object, so that the contract and its
        /// implementers load where WPF is not there (the data server's file source under Mono).
        /// </summary>
        void WriteWindowSettings(object window);

        void WriteInteger(string section, int value);

        void WriteString(string section, string value);

        void WriteBoolean(string section, bool value);

        /// <summary>
        /// Stores a list under section names that begin with sectionStart; ReadStringList reads it
        /// back from the same prefix.
        /// </summary>
        void WriteStringList(string sectionStart, IList<string> list);

        void ReadWindowSettings(object window);

        /// <summary>
        /// The overload without a default applies one of its own when the section is missing.
        /// </summary>
        int ReadInteger(string section, int defaultValue);

        int ReadInteger(string section);

        string ReadString(string section, string defaultValue);

        string ReadString(string section);

        bool ReadBoolean(string section);

        bool ReadBoolean(string section, bool defaultValue);

        void ReadStringList(string sectionStart, IList<string> list);

        void Persist();
	}
}
