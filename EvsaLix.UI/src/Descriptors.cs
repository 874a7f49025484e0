using System;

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
    public class OptionDescriptor<T>
    {
        public OptionDescriptor(T option, string displayName, string description = null)
        {
            Option = option;
            DisplayName = displayName;
            Description = description;
        }

        public T Option { get; }

        public string DisplayName { get; }

        public string Description { get; }

        public override string ToString() => DisplayName;
    }
}
