/*
 * Inherits all behavior from IntegerTranslator unchanged, adding only a parameterless constructor.
 */
namespace Fenreria.Result.Translator.Translators
{
    public class BlacklevelTranslator : IntegerTranslator
    {
        public BlacklevelTranslator()
        {
        }
    }
}
