namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// LimitingShape and LimitingType both have a CURSOR member with the same name; they are
    /// separate values of separate enums.
    /// </summary>
    public enum LimitingShape
    {
        RECTANGLE,
        ELLIPSE,
        CURSOR
    }

    public enum LimitingType
    {
        PARTITION,
        APERTURE,
        CURSOR
    }
}
