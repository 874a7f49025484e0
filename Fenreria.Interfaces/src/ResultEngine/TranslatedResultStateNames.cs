/*
 * Names five states of a translated result, valued 0 to 4 in declaration order.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public enum TranslatedResultStateNames
    {
        Format,
        FormatManuallyChanged,
        Translator,
        LengthUnit,
        AngleUnit
    }
}
