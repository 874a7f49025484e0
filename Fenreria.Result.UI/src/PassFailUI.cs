using System.ComponentModel;
using System.Runtime.CompilerServices;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Result.UI
{
    /// <summary>
    /// The pass/fail limits that the user sets on a result or a statistic (the results window's
    /// pass/fail menu binds to them): a limit that is enabled is handed to the translated result
    /// while it is online, one that is not clears the result's limit. The limits are kept while
    /// the result is offline and handed on again when it comes back.
    /// </summary>
    public class PassFailUI : INotifyPropertyChanged
    {
        private ITranslatedResult _translatedResult;
        private double _min;
        private double _max;
        private bool _minEnabled;
        private bool _maxEnabled;

        public double Min
        {
            get => _min;
            set => Set(ref _min, value);
        }

        public double Max
        {
            get => _max;
            set => Set(ref _max, value);
        }

        public bool MinEnabled
        {
            get => _minEnabled;
            set => Set(ref _minEnabled, value);
        }

        public bool MaxEnabled
        {
            get => _maxEnabled;
            set => Set(ref _maxEnabled, value);
        }

        /// <summary>
        /// The translated result that the limits apply to; null while offline.
        /// </summary>
        public void SetTranslatedResult(ITranslatedResult translatedResult)
        {
            _translatedResult = translatedResult;
            Apply();
        }

        private void Apply()
        {
            if (_translatedResult == null)
            {
                return;
            }

            _translatedResult.PassFailMin = _minEnabled ? _min : null;
            _translatedResult.PassFailMax = _maxEnabled ? _max : null;
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            Apply();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
