/*
 * Reports temperature values in degrees Celsius with two decimals and leaves the conversion to
 * BaseTranslator. Callbacks are refused and refresh does nothing, because the unit is fixed.
 */
namespace Fenreria.Result.Translator.Translators
{
    using Fenreria.TreePattern.Interfaces;

    public class TemperatureTranslator : BaseTranslator
    {
        public override string DefaultFormat => "0.00";

        public override string Units => "°C";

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
