/*
 * Reports exposure values in milliseconds with three decimals and leaves the conversion to
 * BaseTranslator. Callback registration is refused and refresh does nothing, because the unit
 * never changes.
 */
namespace Fenreria.Result.Translator.Translators
{
    using Fenreria.TreePattern.Interfaces;

    public class ExposureTranslator : BaseTranslator
    {
        public override string DefaultFormat => "0.000";

        public override string Units => "ms";

        public override bool AddCallback(IServerChange callback)
        {
            return false;
        }

        public override bool RemoveCallback(IServerChange callback)
        {
            return false;
        }

        public override void EventRefresh(IServerChange callback)
        {

        }
    }
}
