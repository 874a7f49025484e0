/*
 * Per-steradian variant of PETranslator: the conversion is unchanged, and "/sr" is appended to the
 * base unit, for example "mW/sr" or "cnts/sr".
 */
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Result.Translator
{
    public class SteradianTranslator : PETranslator
    {
        public SteradianTranslator(ISupportInterfaceX resultEngine, ISupportInterfaceX translatorTrunk)
            : base(resultEngine, translatorTrunk)
        {
        }

        public override string Units
        {
            get { return base.Units + "/sr"; }
        }
    }
}
