using System;
using ReactiveUI;

namespace EvsaLix.UI
{
    /// <summary>
    /// An icon by name, drawn with the style that its key names in the shell's resources.
    /// </summary>
    public sealed class IconDescriptor
    {
        public IconDescriptor(string name, string styleKey)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            StyleKey = styleKey;
        }

        public string Name { get; }

        public string StyleKey { get; }

        public override string ToString() => Name;
    }

    /// <summary>
    /// One choice of a list that a screen offers: the value, the text shown for it and an optional description.
    /// </summary>
    public class OptionDescriptor<T> : ReactiveObject
    {
        private bool _isSelected;

        public OptionDescriptor(T option, string displayName, string description = null)
        {
            Option = option;
            DisplayName = displayName;
            Description = description;
        }

        public T Option { get; }

        public string DisplayName { get; }

        public string Description { get; }

        /// <summary>
        /// Whether the screen shows this choice as the one chosen.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set => this.RaiseAndSetIfChanged(ref _isSelected, value);
        }

        public override string ToString() => DisplayName;
    }
}
