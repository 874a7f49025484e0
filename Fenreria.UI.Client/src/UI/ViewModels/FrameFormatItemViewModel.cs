namespace Fenreria.UI.Client.UI.ViewModels
{
    /// <summary>
    /// A frame format as the source names it ("width,height,offsetX,offsetY,binningX,binningY,binningType") and as
    /// the user reads it.
    /// </summary>
    public class FrameFormatItemViewModel
    {
        public FrameFormatItemViewModel(string formatName, string displayName)
        {
            FormatName = formatName;
            DisplayName = displayName;
        }

        public string FormatName { get; }

        public string DisplayName { get; }
    }
}
