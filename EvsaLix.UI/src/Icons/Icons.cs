namespace EvsaLix.UI.Icons
{
    // The shell's icons by name; each is drawn with the style its key names in the shell's theme (the art is not in
    // this commit: the styles are blank placeholders).

    public static class FileIcons
    {
        /// <summary>
        /// Each style key is the icon's name followed by "IconStyle". A new icon needs a style of
        /// exactly that key in the theme.
        /// </summary>
        public static readonly IconDescriptor File = new IconDescriptor("File", "FileIconStyle");
        public static readonly IconDescriptor FolderOpen = new IconDescriptor("FolderOpen", "FolderOpenIconStyle");
    }

    public static class ContentIcons
    {
        public static readonly IconDescriptor Save = new IconDescriptor("Save", "SaveIconStyle");
    }

    public static class ActionIcons
    {
        public static readonly IconDescriptor Elevate = new IconDescriptor("Elevate", "ElevateIconStyle");
    }

    /// <summary>
    /// These names stand unchanged inside their style keys, so renaming an icon means renaming its
    /// style too.
    /// </summary>
    public static class DataSourceIcons
    {
        public static readonly IconDescriptor Camera = new IconDescriptor("Camera", "CameraIconStyle");
        public static readonly IconDescriptor Sp300 = new IconDescriptor("Sp300", "Sp300IconStyle");
        public static readonly IconDescriptor PyrocamIiihr = new IconDescriptor("PyrocamIiihr", "PyrocamIiihrIconStyle");
        public static readonly IconDescriptor PyrocamIv = new IconDescriptor("PyrocamIv", "PyrocamIvIconStyle");
        public static readonly IconDescriptor BeamMaker = new IconDescriptor("BeamMaker", "BeamMakerIconStyle");
    }

    public static class DataIcons
    {
        public static readonly IconDescriptor BeamDisplay = new IconDescriptor("BeamDisplay", "BeamDisplayIconStyle");
        public static readonly IconDescriptor Polar = new IconDescriptor("Polar", "PolarIconStyle");
        public static readonly IconDescriptor Results = new IconDescriptor("Results", "ResultsIconStyle");
    }
}
