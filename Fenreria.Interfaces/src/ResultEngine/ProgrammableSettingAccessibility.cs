namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// The stored value is the ordinal position, so reordering changes the meaning of any stored
    /// value.
    /// </summary>
    public enum ProgrammableSettingAccessibility
    {
        Normal,
        NormalNotSaved,
        Advanced,

        // The result engine's name for a setting read and written as usual.
        ReadWrite = Normal,
    }
}
