/*
 * Result translator that differs from its base only by creating RingCoreEnumerator, so result
 * names and descriptions use the ring-core labels.
 */
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Result.Translator;
using Fenreria.TreePattern.Interfaces;

namespace RingCoreProfiler.ResultEngine
{
    public class RingCoreResultTranslatorCLT : ResultTranslatorCLT
    {
        public RingCoreResultTranslatorCLT(ISupportInterfaceX resultEngine) 
            : base(resultEngine)
        {
        }

        protected override IEnumerateResultNames CreateEnumerator(ISupportGetInterfaceX resultEngine)
        {
            return new RingCoreEnumerator(resultEngine);
        }
    }
}
