using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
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
                    _appSettings?.SetPaperStyle(value.Option);
                }
            }
        }
    }

    public static class ThemeSettingsExtensions
    {
        private static readonly Subject<IAppSettings> ThemeChanges = new Subject<IAppSettings>();

        /// <summary>
        /// The theme that the settings hold: the paper chosen on the Options tab with the hues of the theme given (by
        /// default the shell's).
        /// </summary>
        public static ThemeIdentifier GetThemeIdentifier(this IAppSettings settings, ThemeIdentifier defaultIdentifier = null)
        {
            var theme = defaultIdentifier ?? ThemeLoader.ActiveTheme?.Identifier ?? new ThemeIdentifier(PaperStyle.Light, PrimaryHue.White, AccentHue.Red);
            return settings.TryGetValue(ThemeOptionsGroupViewModel.ThemePath, nameof(PaperStyle), out PaperStyle paper)
                ? new ThemeIdentifier(paper, theme.PrimaryHue, theme.AccentHue)
                : theme;
        }

        /// <summary>
        /// The settings' theme each time the user chooses another paper.
        /// </summary>
        public static IObservable<ThemeIdentifier> ObserveThemeIdentifier(this IAppSettings settings, ThemeIdentifier defaultIdentifier) =>
            ThemeChanges.Where(s => s == settings).Select(s => s.GetThemeIdentifier(defaultIdentifier));

        /// <summary>
        /// Keeps the paper chosen in the settings and makes it the shell's.
        /// </summary>
        public static void SetPaperStyle(this IAppSettings settings, PaperStyle paperStyle)
        {
            settings.SetValue(ThemeOptionsGroupViewModel.ThemePath, nameof(PaperStyle), paperStyle);
            ThemeLoader.Load(settings.GetThemeIdentifier());
            ThemeChanges.OnNext(settings);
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
