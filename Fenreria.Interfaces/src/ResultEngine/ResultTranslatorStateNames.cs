/*
 * Names five result translator states, valued 0 to 4 in declaration order.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public enum ResultTranslatorStateNames
    {
        ORIGIN,
        RESULT_TRANSLATOR_STATE,
        OPTICAL_SCALE,
        TRANSLATED_RESULTS,
        DEFAULT_FORMAT
    }
}
