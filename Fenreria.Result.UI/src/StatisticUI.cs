using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Result.UI.Annotations;
using Fenreria.Result.UI.Properties;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Results;

namespace Fenreria.Result.UI
{
    /// <summary>
    /// One statistic of one result in one partition. While online it follows the translated result
    /// through the router and exposes the formatted Value and the Passed state.
    /// </summary>
    public class StatisticUI : INotifyPropertyChanged
    {
        /// <summary>
        /// The number of statistic names
        /// </summary>
        public const int STATISTIC_COUNT = 5;

        /// <summary>
        /// Delegates for raising events on property change
        /// </summary>
        public delegate void ValueChangedDelegate(string value);
        public delegate void PassFailChangedDelegate(PassFail value);
        public event ValueChangedDelegate ValueChanged;
        public event PassFailChangedDelegate PassFailChanged;

        /// <summary>
        /// The id of the partition this statistic UI corresponds to
        /// </summary>
        public string PartitionID { get; set; }

        //display value as a string
        private string _value = String.Empty;
        //format for value
        private String _format = "n3";
        //statistic name. e.g.  Beam Width
        private string _statisticName;
        //what it is a statistic of. e.g. XAndYWidthDiameters
        private string _resultName;
        //id
        private string _id = Guid.NewGuid().ToString();
        //translator this statistic corresponds to
        private IResultTranslator _translator;

        //router for value change
        private TranslatedResultChangeRouter _translatedResultRouter = new TranslatedResultChangeRouter();
        //the interface the Value is updated from        
        private ITranslatedResult _translatedResult;
        //the last value we got
        private double? _lastValue;
        //online flag
        private bool _online = false;

        //semaphore to lock the go on and offline functions
        readonly System.Threading.SemaphoreSlim _onlineSemaphore = new System.Threading.SemaphoreSlim(1, 1);

        //the pass fail settings
        readonly PassFailUI _passFailSetup;
        //if we have passed or failed
        PassFail _passed;

        /// <summary>
        /// Leaves the translator and pass/fail setup null, so only an instance from the
        /// four-argument constructor can go online.
        /// </summary>
        public StatisticUI()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StatisticUI"/> class.
        /// </summary>
        /// <param name="translator">The translator.</param>
        /// <param name="resultName">Name of the result.</param>
        /// <param name="statisticName">Name of the statistic.</param>
        public StatisticUI(IResultTranslator translator, string resultName, string statisticName, string partitionID)
        {
            _translator = translator;
            _resultName = resultName;
            _statisticName = statisticName;
            _passFailSetup = new PassFailUI();

            PartitionID = partitionID;

            // Handlers are wired once here. Callbacks only arrive while the router is registered,
            // between GoOnline and GoOffline.
            _translatedResultRouter.ResultChange += translatedResultRouter_ResultChange;
            _translatedResultRouter.FormatChange += _translatedResultRouter_FormatChange;
            _translatedResultRouter.PassedChange += _translatedResultRouter_PassedChange;
        }

        /// <summary>
        /// The name we will use to make Interface decls
        /// </summary>
        protected String getInterfaceName()
        {
            // For result XAndYWidthDiameters, statistic Mean and partition P1 this gives
            // "STATISTIC.XAndYWidthDiameters.Mean.P1". GoOnline appends ".Displayed".
            return ResultTranslatorInterfaces.STATISTIC.ToString()
                   + "." + _resultName
                   + "." + _statisticName
                   + "." + this.PartitionID;
        }

        /// <summary>
        /// Gets the name of the statistic.
        /// </summary>
        public string StatisticName
        {
            get { return _statisticName; }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public string DisplayName
        {
            // Null when the resources hold no entry named after the statistic.
            get { return Resources.ResourceManager.GetString(_statisticName); }
        }

        /// <summary>
        /// Gets the result value.
        /// </summary>
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                // An unchanged value raises no event. Passed follows the same rule.
                if (_value == value)
                    return;

                _value = value;
                if (ValueChanged != null)
                    ValueChanged(value);
            }
        }

        /// <summary>
        /// If the value was passed or failed
        /// </summary>
        public PassFail Passed
        {
            get
            {
                return _passed;
            }
            set
            {
                if (_passed == value)
                    return;

                _passed = value;
                if (PassFailChanged != null)
                    PassFailChanged(value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether statistic is online.
        /// </summary>
        public bool Online
        {
            get { return _online; }
            // Only GoOnline and GoOffline change this, and it is the only property that raises
            // PropertyChanged.
            private set
            {
                if (_online == value) 
                    return;

                _online = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Goes the offline.
        /// </summary>
        public async Task GoOffline()
        {
            // The semaphore serialises GoOnline and GoOffline across their awaits, and the Online
            // check inside it makes repeated calls no-ops. It is released in finally, including
            // when the awaited work throws.
            await _onlineSemaphore.WaitAsync();
            try
            {
                if (!Online) 
                    return;

                // Pass/fail is detached before the callback is removed and the result dropped.
                PassFailSetup.SetTranslatedResult(null);

                await Task.Run(() =>
                {
                    //remove it from the list
                    _translatedResult?.RemoveCallback(_translatedResultRouter);
                });
                
                _translatedResult = null;
                _lastValue = null;
                // Empty rather than "---", so an offline statistic shows nothing while an online
                // one without a value shows dashes.
                Value = string.Empty;
                Online = false;
            }
            finally
            {
                _onlineSemaphore.Release();
            }
        }

        /// <summary>
        /// Goes the online.
        /// </summary>
        public async Task GoOnline()
        {
            await _onlineSemaphore.WaitAsync();
            try
            {
                if (Online)
                    return;

                // If the lookup returns null, reading Format throws. The exception leaves through
                // the finally and Online stays false.
                await Task.Run(() =>
                {
                    // Show the "Displayed+" Interface to ensure that the Statistic gets updated, because if StatisticType.Displayed will not be materialized when no-one else uses it!
                    _translatedResult = (ITranslatedResult) _translator.GetInterfaceX(getInterfaceName() + ".Displayed");
                    //if it fails, it could be because the root extension isn't being used
                    Format = _translatedResult.Format;
                    _translatedResult.AddCallback(_translatedResultRouter);
                    _translatedResult.EventRefresh(_translatedResultRouter);
                    PassFailSetup.SetTranslatedResult(_translatedResult);
                });

                // Read after registration. Online is set last, so observers see it only once Value
                // is filled.
                _lastValue = _translatedResult.Value;

                UpdateValue();
                Online = true;
            }
            finally
            {
                _onlineSemaphore.Release();
            }
        }

        /// <summary>
        /// Gets the unique key.
        /// </summary>
        public string UniqueKey
        {
            get { return _id; }
        }

        /// <summary>
        /// Called when a new tranlated result comes in.
        /// </summary>
        /// <param name="dbl">The value.</param>
        void translatedResultRouter_ResultChange(double? dbl)
        {
            _lastValue = dbl;
            UpdateValue();
        }

        /// <summary>
        /// Updates the value.
        /// </summary>
        private void UpdateValue()
        {
            // Null shows "---". Formatting uses the current culture, e.g. 1234.5678 with "n3"
            // gives "1,234.568" in en-US.
            Value = _lastValue == null ? "---" : ((double)_lastValue.Value).ToString(_format);
        }

        /// <summary>
        /// Exact, case-sensitive match against the five statistic names counted by STATISTIC_COUNT.
        /// </summary>
        internal static Boolean IsStatisticName(String name)
        {
            return name.Equals("Min") || name.Equals("Max") || name.Equals("Mean") || name.Equals("StdDev") || name.Equals("SampleSize");
        }

        public PassFailUI PassFailSetup
        {
            get
            {
                return _passFailSetup;
            }
        }

        void _translatedResultRouter_PassedChange(PassFail passFail)
        {
            Passed = passFail;
        }

        void _translatedResultRouter_FormatChange(String str)
        {
            Format = str;
        }

        public String Format
        {
            get
            {
                return _format;
            }
            set
            {
                // SampleSize always shows as an integer whatever format the core sends, e.g. 250
                // shows as "250".
                if (this._statisticName == "SampleSize"){
                    value = "n0";
                }

                if (_format == value)
                    return;

                // Only stored here. The displayed Value picks up the new format on the next
                // UpdateValue.
                _format = value;
            }
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when a [property changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
