/*
 * Builds a ribbon group of toggles that track whether their displays are visible. Each toggle
 * reads and writes its display's IsVisible, and raises an IsChecked change whenever the display
 * reports a visibility change. The group owns its toggles, so disposing the group disposes them.
 */
using System;
using System.Collections.ObjectModel;
using EvsaLix.UI.Docking;
using ReactiveUI;

namespace EvsaLix.UI.ViewModels
{
    /// <summary>
    /// A ribbon group of toggles, each showing or hiding a display.
    /// </summary>
    public class DisplayToggleViewModel : ViewModelBase
    {
        public ObservableCollection<DisplayToggle> Toggles { get; } = new ObservableCollection<DisplayToggle>();

        public void AddToggle(string name, string caption, IVisibleAware display, IconDescriptor icon, string keyTip)
        {
            var toggle = new DisplayToggle(name, caption, display, icon, keyTip);
            AddDisposable(toggle);
            Toggles.Add(toggle);
        }
    }

    /// <summary>
    /// A toggle that is checked while its display is shown; checking it shows the display.
    /// </summary>
    public class DisplayToggle : ViewModelBase
    {
        private readonly IVisibleAware _display;

        public DisplayToggle(string name, string caption, IVisibleAware display, IconDescriptor icon, string keyTip)
        {
            Name = name;
            Caption = caption;
            _display = display ?? throw new ArgumentNullException(nameof(display));
            Icon = icon;
            KeyTip = keyTip;
            // The subscription is tied to the toggle, so disposing the toggle ends it. The value
            // it receives is ignored, because IsChecked reads the display again.
            display.VisibleChange.Subscribe(_ => NotifyOfPropertyChange(nameof(IsChecked))).DisposeWith(this);
        }

        public string Name { get; }

        public string Caption { get; }

        public IconDescriptor Icon { get; }

        public string KeyTip { get; }

        public bool IsChecked
        {
            get => _display.IsVisible;
            // This setter raises no notice itself; the IsChecked notice comes only from the
            // VisibleChange subscription.
            set => _display.IsVisible = value;
        }
    }
}
