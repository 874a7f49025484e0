namespace Fenreria.Result.Translator
{
    /// <summary>
    /// Basic translator that is designed for when units and Format are simple, unchanging strings
    /// </summary>
    internal class FixedTranslator : BaseTranslator
    {
        private string _fixedUnits;
        private string _defaultFormat;

        /// <summary>
        /// Units and format never change, so no listener is ever registered.
        /// </summary>
        public FixedTranslator(string units = "", string defaultFormat = "")
        {
            _fixedUnits = units;
            _defaultFormat = defaultFormat;
        }

        public override string DefaultFormat
        {
            get { return _defaultFormat; }
        }
        public override string Units
        {
            get { return _fixedUnits; }
        }

        /// <summary>
        /// Returns false so callers know the callback was not kept.
        /// </summary>
        public override bool AddCallback(TreePattern.Interfaces.IServerChange callback)
        {
            // Will never have anything to notify listeners of
            return false;
        }

        public override bool RemoveCallback(TreePattern.Interfaces.IServerChange callback)
        {
            // Will never have anything to notify listeners of
            return false;
        }

        public override void EventRefresh(TreePattern.Interfaces.IServerChange callback)
        {
            // Will never have anything to notify listeners of
        }
    }
}
