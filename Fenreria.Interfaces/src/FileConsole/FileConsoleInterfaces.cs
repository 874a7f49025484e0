/*
 * Keys for the file console's interfaces, and a separate visibility enum naming only playback file
 * and playback rate.
 */
namespace Fenreria.Interfaces.FileConsole
{
    public enum FileConsoleInterfaces
    {
        FILECONSOLE_ACCESS,
        CAPTURE_SETTINGS,
        FILE_PREVIEW,
        PLAYBACK_FILE,
        FRAME_RATE,
        PLAYBACK_RATE
    }
    public enum FileConsoleVisibility
    {
        PLAYBACK_FILE,
        PLAYBACK_RATE
    }
}
