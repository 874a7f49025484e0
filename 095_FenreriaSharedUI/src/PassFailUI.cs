using System.ComponentModel;
using System.Runtime.CompilerServices;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Shared.UI
{
    /// <summary>
    /// The pass/fail limits of one shown result, as the limit editors bind to them: an upper and a
    /// lower limit, each on or off. Tied to a translated result, the limits are the result's
    /// (PassFailMax, PassFailMin; an unset limit is off); untied, they are kept here.
    /// </summary>
    public class PassFailUI : INotifyPropertyChanged
    {
        private ITranslatedResult _translatedResult;
        private decimal _max;
        private decimal _min;
        private bool _maxEnabled;
        private bool _minEnabled;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool MaxEnabled
        {
            get => _maxEnabled;
            set { _maxEnabled = value; Apply(); }
        }

        public decimal Max
        {
            get => _max;
            set { _max = value; Apply(); }
        }

        public bool MinEnabled
        {
            get => _minEnabled;
            set { _minEnabled = value; Apply(); }
        }

        public decimal Min
        {
            get => _min;
            set { _min = value; Apply(); }
        }

        /// <summary>
        /// Ties the limits to the result (null unties them): the result's limits are read into the
        /// editors, and what the editors set from then on goes to the result.
        /// </summary>
        public void SetTranslatedResult(ITranslatedResult translatedResult)
        {
            _translatedResult = translatedResult;
            if (translatedResult == null)
                return;
            _maxEnabled = translatedResult.PassFailMax.HasValue;
            _minEnabled = translatedResult.PassFailMin.HasValue;
            _max = (decimal)(translatedResult.PassFailMax ?? (double)_max);
            _min = (decimal)(translatedResult.PassFailMin ?? (double)_min);
            Changed(null);
        }

        private void Apply([CallerMemberName] string property = null)
        {
            if (_translatedResult != null)
            {
                _translatedResult.PassFailMax = _maxEnabled ? (double)_max : (double?)null;
                _translatedResult.PassFailMin = _minEnabled ? (double)_min : (double?)null;
            }
            Changed(property);
        }

        private void Changed(string property) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
    }
}
