/*
 * Exposes the culture in use, with calls to switch to English-only mode and to reset.
 */
using System.Globalization;

namespace Fenreria.Interfaces.Globalization
{
    public interface ISPGlobalization
    {
        CultureInfo GetCulture { get; }

        void SetEnglishOnlyMode();

        void Reset();

    }
}
