using EvsaLix.UI.Templating;

namespace BeamWatch.Source.FileConsole.UI.Templates
{
    /// <summary>
    /// Define the templates used by the File Console
    /// </summary>
    public static class FileConsoleUITemplates
    {
        /// <summary>
        /// Template defnition for the FilePlayback UI
        /// </summary>
        /// <value>The file playback.</value>
        public static UITemplate FilePlayback { get; } = UITemplate.FromUri(new System.Uri("pack://application:,,,/Fenreria.Source.FileConsole.UI;component/Templates/FilePlayback.xaml"));
    }
}
