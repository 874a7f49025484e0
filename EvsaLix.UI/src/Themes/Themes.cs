namespace EvsaLix.UI.Themes
{
    public enum PaperStyle
    {
        Light,
        Dark
    }

    public enum PrimaryHue
    {
        White,
        Grey,
        Blue
    }

    public enum AccentHue
    {
        Red,
        Blue,
        Green,
        Orange
    }

    /// <summary>
    /// A theme of the shell: the paper, the primary hue and the accent.
    /// </summary>
    public sealed class ThemeIdentifier
    {
        public ThemeIdentifier(PaperStyle paperStyle, PrimaryHue primaryHue, AccentHue accentHue)
        {
            PaperStyle = paperStyle;
            PrimaryHue = primaryHue;
            AccentHue = accentHue;
        }

        public PaperStyle PaperStyle { get; }

        public PrimaryHue PrimaryHue { get; }

        public AccentHue AccentHue { get; }
    }

    /// <summary>
    /// A theme that the shell shows.
    /// </summary>
    public sealed class Theme
    {
        public Theme(ThemeIdentifier identifier)
        {
            Identifier = identifier;
        }

        public ThemeIdentifier Identifier { get; }
    }

    /// <summary>
    /// The theme that the shell shows now (none before the shell has loaded one).
    /// </summary>
    public static class ThemeLoader
    {
        public static Theme ActiveTheme { get; private set; }

        public static void Load(ThemeIdentifier identifier) => ActiveTheme = new Theme(identifier);
    }

    public static class ThemeColors
    {
        /// <summary>
        /// The text colour on dark or strong backgrounds.
        /// </summary>
        public const string LightForegroundColor = "#FFFFFFFF";
    }
}
