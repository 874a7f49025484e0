/*
 * Persistent on/off switches for the file console's capture settings, file preview, playback file
 * and playback rate.
 */
using EvsaLix.Configuration;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.FileConsole
{
    public interface IFileConsoleAccess : IPersistent, ISupportServerChange
    {
        bool CaptureSettingsOn { get; set; }
        bool FilePreviewOn { get; set; }
        bool PlaybackFileOn { get; set; }
        bool PlaybackRateOn { get; set; }
    }
}
