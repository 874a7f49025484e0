/*
 * Declares a handler of result values and processed data that is persisted, sequenced, and hands
 * out one value translator per result type.
 */
using EvsaLix.Configuration;
using EvsaLix.Profiling;

namespace EvsaLix.Results.Translation
{
    public interface ITranslationProvider : IResultValuesHandler, IProcessedDataHandler, IPersistent, ISequenceable
    {
        TranslationSettings Settings { get; }

        IResultValueTranslator GetTranslator(ResultType resultType);
    }
}
