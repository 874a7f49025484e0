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
        CURSOR,

        // The names that the result engine's formats use: the whole partition, an aperture, the
        // line through a centre; and the regions sized by a beam width.
        ShowAll = PARTITION,
        Inclusive = APERTURE,
        Center = CURSOR,
        Width,
        OneOverE2Width,
    }
}
