using System.Collections.Generic;
using EvsaLix.Configuration;
using EvsaLix.UI.Themes;

namespace EvsaLix.UI.ViewModels
{
    /// <summary>
    /// The Options tab's choice of colour theme, kept in the program's settings; the shell's theme follows
    /// SelectedTheme.
    /// </summary>
    public class ThemeOptionsGroupViewModel : ViewModelBase
    {
        public static readonly SettingPath ThemePath = SettingPath.Create("Theme");

        private readonly IAppSettings _appSettings;
        private OptionDescriptor<PaperStyle> _selectedTheme;

        public ThemeOptionsGroupViewModel(IAppSettings appSettings)
        {
            _appSettings = appSettings;
            Themes = new List<OptionDescriptor<PaperStyle>>
            {
                new OptionDescriptor<PaperStyle>(PaperStyle.Light, "Light"),
                new OptionDescriptor<PaperStyle>(PaperStyle.Dark, "Dark")
            };
            var paper = PaperStyle.Light;
            _appSettings?.TryGetValue(ThemePath, nameof(PaperStyle), out paper);
            _selectedTheme = Themes[(int)paper];
        }

        public IReadOnlyList<OptionDescriptor<PaperStyle>> Themes { get; }

        public OptionDescriptor<PaperStyle> SelectedTheme
        {
            get => _selectedTheme;
            set
            {
                if (UpdateProperty(ref _selectedTheme, value) && value != null)
                {
                    _appSettings?.SetValue(ThemePath, nameof(PaperStyle), value.Option);
                }
            }
        }
    }

    /// <summary>
    /// The Options tab's window layout choices: asks the shell to go back to the program's default layout.
    /// </summary>
    public class DockLayoutOptionsViewModel : ViewModelBase
    {
        private bool _resetRequested;

        /// <summary>
        /// Set when the user asks for the default layout; the shell restores it on its next start.
        /// </summary>
        public bool ResetRequested
        {
            get => _resetRequested;
            set => UpdateProperty(ref _resetRequested, value);
        }
    }
}
