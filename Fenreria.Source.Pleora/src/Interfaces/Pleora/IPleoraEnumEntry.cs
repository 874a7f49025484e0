namespace Fenreria.Interfaces.Pleora
{
    /// <summary>
    /// Pleora portion of an enumeration entry - an object when bound to and selected
    /// becomes the internally consistent holder of the enumeration's value.
    ///</summary>
    ///
    /// <methodology>
    ///   Hide all GenICam guts.
    ///</methodology>
    public interface IPleoraEnumEntry
    {
        /// <summary>
        /// Supply the literal value of the entry
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Supply the int value of the entry
        /// </summary>
        int ValueInt { get; }

        /// <summary>
        /// Supply the string value of the entry
        /// </summary>
        string ValueString { get; }
    }
}
