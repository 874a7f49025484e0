/*
 * Edits four programmable result calculations in a WPF dialog: the power/energy threshold clip,
 * the efficiency expected output, the pulse rate and the pulse width. Attach first looks up the
 * translator, the settings manager and the energy monitor on a background task. It then loads each
 * calculation's settings into the controls while _initializing keeps the change handlers quiet.
 * Later edits record a calculation's name once in _changedResults, and OnOK writes a fresh
 * settings dictionary for each recorded name through the manager before closing. Energy values
 * move between display and stored units through _converter and, for power or energy bases, through
 * the translator and a bit shift.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using BG.ResultEngine;
using Fenreria.Result.UI.Properties;
using BG.Interfaces;
using Fenreria.Controls;


using EvsaLix.Configuration;
using EvsaLix.Results;
using EvsaLix.Results.Translation;

namespace Fenreria.Result.UI
{
	/// <summary>
	/// Interaction logic for PowerEnergyDialog.xaml
	/// </summary>
	public partial class PowerEnergyDialog : Window
	{
        #region Fields
        /// <summary>
        /// Names of the calculations OnOK rewrites; AddChangeSetting keeps each name in the list at
        /// most once.
        /// </summary>
        readonly List<String> _changedResults = new List<String>();
        EnergyMonitorType _energyMonitorType;
        /// <summary>
        /// True while Attach fills the controls, so the value-changed handlers ignore those
        /// programmatic changes instead of recording them as edits.
        /// </summary>
        bool _initializing;
        /// <summary>
        /// True when the energy base is anything but None; only then is _shift read and the
        /// threshold passed through the translator.
        /// </summary>
        Boolean _isPowerEnergy;
        private LengthUnits _lengthUnits;
        IManageProgrammableSettings _manager;
        IPETranslator _peTranslator;
        /// <summary>
        /// Shift read from the engine's Shift result. The threshold is stored shifted right by it
        /// and is shifted left before translation for display; e.g. stored 5 with shift 3 is
        /// translated as 40.
        /// </summary>
        Int32 _shift = 0;
        IEnergyMonitor _energyMonitor;

        /// <summary>
        /// Quantifier multipliers that turn a displayed expected output into the stored base-unit
        /// value.
        /// </summary>
        readonly Dictionary<EnergyUnitQuantifier, Double> _converters = new Dictionary<EnergyUnitQuantifier, Double>();

        /// <summary>
        /// Multiplier for the quantifier given to Attach; InitializeExpected sets it and OnOK
        /// reuses it, so saving efficiency depends on Attach having run.
        /// </summary>
        Double _converter = 1;
        #endregion
      
        #region Constructor

        public PowerEnergyDialog()
		{
            _converters[EnergyUnitQuantifier.Mega] = 1e6;
            _converters[EnergyUnitQuantifier.Kilo] = 1e3;
            _converters[EnergyUnitQuantifier.None] = 1.0;
            _converters[EnergyUnitQuantifier.Milli] = 1e-3;
            _converters[EnergyUnitQuantifier.Micro] = 1e-6;
            _converters[EnergyUnitQuantifier.Nano] = 1e-9;
            _converters[EnergyUnitQuantifier.Pico] = 1e-12;

			this.InitializeComponent();

            _inputEnergy.Maximum = Int64.MaxValue;
            _inputEnergy.Minimum = 0;
            _inputEnergy.Precision = 4;

            _pulseRate.Maximum = 9999;
            _pulseRate.Minimum = 0;
            _pulseRate.Precision = 4;

            _pulseWidth.Maximum = 9999;
            _pulseWidth.Minimum = 0;
            _pulseWidth.Precision = 4;

            _clipPercent.Precision = 2;
            _clipPercent.Maximum = 100;
            _clipPercent.Minimum = 0;
        }
        #endregion

        #region Properties
        public StackPanel StackPanel
        {
            get { return _esubStackPanel; }
        }
        #endregion

        /// <summary>
        /// Lookups run on the thread pool, and a missing interface throws there, which faults the
        /// awaited task before any control is touched. The code after the await sets WPF controls,
        /// so Attach has to be awaited from the UI thread.
        /// </summary>
        public async Task Attach(ISupportGetInterfaceX resultEngine, ISupportGetInterfaceX resultTranslator, EnergyUnitBase b, EnergyUnitQuantifier q, LengthUnits lengthUnits)
        {
            await Task.Run(() =>
            {
                _peTranslator = (resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.PE_TRANSLATOR.ToString())) as IPETranslator;
                if (_peTranslator == null)
                {
                    throw new InvalidOperationException("PowerEnergyDialog is unable to find the power energy translator");
                }
                _peTranslator.ApplyEnergyMultiplier = true;


                _isPowerEnergy = (b != EnergyUnitBase.None);
                if (_isPowerEnergy)
                {
                    // Read only when an energy base is set; the result's value is truncated to
                    // Int32 for use as a shift count.
                    _shift = (Int32)(resultEngine.GetInterfaceX(ResultEngineInterfaces.RESULT + ".Shift") as IResult).Value.Value;
                }
                _manager = resultEngine.GetInterfaceX(ResultEngineInterfaces.RESULT_SETTINGS.ToString()) as IManageProgrammableSettings;
                if (_manager == null)
                {
                    throw new InvalidOperationException("PowerEnergyDialog is unable to get the result settings manager from the result engine");
                }

                _energyMonitor = resultEngine.GetInterfaceX(ResultEngineInterfaces.ENERGY_MONITOR.ToString()) as IEnergyMonitor;
                if (_energyMonitor == null)
                {
                    throw new InvalidOperationException("PowerEnergyDialog was unable to find the energy monitor");
                }

                _lengthUnits = lengthUnits;
            });
            // Set after the lookups so that the control assignments below are not recorded as user
            // edits.
            _initializing = true;

            var settings = _manager.GetSettings(BGProgrammableCalculationNames.THRESHOLDPERCENTENERGY.ToString());
            _usePercent.IsChecked = (Boolean)settings[ThresholdPowerEnergySettings.USE_PERCENT.ToString()];
            _useEnergy.IsChecked = !_usePercent.IsChecked;
            // The stored percent is a fraction, so 0.25 shows as 25; OnOK divides by 100 again.
            _clipPercent.Value = (Decimal)((Double)settings[ThresholdPowerEnergySettings.PERCENT_CLIP.ToString()] * 100.0);
            var thresholdValue = (Double)settings[ThresholdPowerEnergySettings.ENERGY_CLIP.ToString()];
            // In power/energy mode the stored threshold is shifted left and then translated to
            // display units; otherwise it is shown as stored. OnOK reverses this with
            // TranslateToBase followed by a right shift.
            _clipEnergy.Value = (decimal)(_isPowerEnergy ? 
                _peTranslator.Translate((Int32)thresholdValue << _shift) : 
                thresholdValue); 

            // InitializeExpected loads the expected output and returns the stored meter type.
            // CheckSettings compares that type with the monitor's current type to choose the
            // efficiency error icon and its tooltip.
            _calibrationErrorImage.Visibility = CheckSettings(_energyMonitor.EMType,InitializeExpected(b,q));
            SetBorder(_calibrationErrorImage.Visibility, this._efficiencyBorder);

            // Records the meter type written with the efficiency settings on OK; an energy base maps to
            // EnergyMeter and every other base to PowerMeter.
            this._energyMonitorType = b == EnergyUnitBase.Energy ? EnergyMonitorType.Joules : EnergyMonitorType.Watts;
            settings = this._manager.GetSettings(ProgrammableCalculationNames.PulseRate.ToString());
            this._pulseRate.Value = (Decimal)(Double)settings[PulseSettings.RATE.ToString()];
            // The pulse error icon shows unless the monitor reports Watts; pulse width reuses the
            // same visibility.
            this._pulseRateErrorImage.Visibility = this._energyMonitor.EMType == EnergyMonitorType.Watts ? Visibility.Collapsed : Visibility.Visible;
            SetBorder(this._pulseRateErrorImage.Visibility, this._avgPulsePwrBorder);

            settings = this._manager.GetSettings(ProgrammableCalculationNames.PulseWidth.ToString());
            this._pulseWidth.Value = (Decimal)(Double)settings[PulseSettings.WIDTH.ToString()];
            this._pulseWidthErrorImage.Visibility = this._pulseRateErrorImage.Visibility;
            SetBorder(this._pulseWidthErrorImage.Visibility, this._pulsePowerBorder);

            _initializing = false;
        }

        /// <summary>
        /// Red border when the matching error icon is visible; Hidden and Collapsed both get the
        /// neutral light brush.
        /// </summary>
        void SetBorder(Visibility v , GroupBox box)
        {
            if (v == Visibility.Visible)
            {
                box.BorderBrush = Brushes.Red;
            }
            else
            {
                SolidColorBrush p = new SolidColorBrush();
                p.Color = Color.FromArgb(255, 0xd5, 0xdf, 0xe5);
                box.BorderBrush = p;
             }
        }


        /// <summary>
        /// Reads the stored expected output in base units and shows it divided by the quantifier
        /// multiplier, so 2500 with Kilo shows as 2.5. It also sets the unit labels; with a
        /// non-None base the top-hat label is per area, e.g. "mJ/" plus the length unit and "²".
        /// </summary>
        private EnergyMonitorType InitializeExpected(EnergyUnitBase b, EnergyUnitQuantifier q)
        {
            var settings = this._manager.GetSettings(ProgrammableCalculationNames.EFFICIENCY.ToString());
            Double inputEnergy = (Double)settings[EfficiencySettings.EXPECTED_OUTPUT.ToString()];

            // The dictionary indexer throws KeyNotFoundException for any quantifier outside the
            // seven keys filled in the constructor.
            _converter = _converters[q];

            _inputEnergy.Value = (Decimal)(inputEnergy / _converter);
            _inputEnergyUnits.Text = Units(b, q);
            if (b == EnergyUnitBase.None)
            {
                this._topHatEnergyUnitType.Text = Units(b, q);
            }
            else
            {
                this._topHatEnergyUnitType.Text = Units(b, q) + "/" + _lengthUnits.ToString() + "²";
            }

            return (EnergyMonitorType)settings[EfficiencySettings.POWER_ENERGY.ToString()];
        }

        /// <summary>
        /// EorM is the monitor's type and current is the stored type. A None monitor shows the
        /// not-calibrated tooltip, returns Visible and records no change. Watts or Joules sets the
        /// tooltip and records efficiency as changed, so OnOK rewrites it even without an edit. The
        /// icon shows only when the stored type is not None and differs, e.g. monitor Watts with
        /// stored Joules gives Visible, while stored None gives Hidden.
        /// </summary>
        private Visibility CheckSettings(EnergyMonitorType EorM, EnergyMonitorType current)
        {
            Boolean b = false;
            switch (EorM)
            {
                case EnergyMonitorType.None:
                    this._effErrToolTip.Header = Fenreria.Result.UI.Properties.Resources.EffErrorNotCalibratedHeader;
                    this._effErrToolTip.Content = Fenreria.Result.UI.Properties.Resources.EffErrNotCalibrated;
                    return Visibility.Visible;
                case EnergyMonitorType.Watts:
                    this._effErrToolTip.Content = Fenreria.Result.UI.Properties.Resources.EffErrUnitsEgrPwr;
                    this.AddChangeSetting(ProgrammableCalculationNames.EFFICIENCY.ToString());
                    break;
                case EnergyMonitorType.Joules:
                    this._effErrToolTip.Content = Fenreria.Result.UI.Properties.Resources.EffErrUnitsPwrEgr;
                    this.AddChangeSetting(ProgrammableCalculationNames.EFFICIENCY.ToString());
                    break;
            }
            if (current != EnergyMonitorType.None)
            {
                b = !(current == EorM);
            }

            this._effErrToolTip.Header = Fenreria.Result.UI.Properties.Resources.EffErrorUnitsHeader;

            // Only show error if outputs mismatch
            if (b)
            {
                return Visibility.Visible;
            }
            return Visibility.Hidden;
        }

        /// <summary>
        /// Builds the prefix and then the base symbol: Kilo with Power gives "kW", and a None
        /// quantifier adds no prefix. A None base returns "cnts" and drops the prefix; any base
        /// other than None or Power gets "J".
        /// </summary>
        private String Units(EnergyUnitBase b, EnergyUnitQuantifier q)
        {
            String s = String.Empty;

            switch (q)
            {
                case EnergyUnitQuantifier.Mega:
                    s += "M";
                    break;
                case EnergyUnitQuantifier.Kilo:
                    s += "k";
                    break;
                case EnergyUnitQuantifier.Micro:
                    s += "u";
                    break;
                case EnergyUnitQuantifier.Milli:
                    s += "m";
                    break;
                case EnergyUnitQuantifier.Nano:
                    s += "n";
                    break;
                case EnergyUnitQuantifier.Pico:
                    s += "p";
                    break;
            }

            switch (b)
            {
                case EnergyUnitBase.None:
                    return "cnts";
                case EnergyUnitBase.Power:
                    s += "W";
                    break;
                default:
                    s += "J";
                    break;
            }

            return s;
        }

        #region Non-Public Methods

        /// <summary>
        /// For each recorded name, builds a new dictionary that holds only that calculation's keys
        /// and passes it to AddSettings on its own thread. The dialog closes without waiting for
        /// those threads.
        /// </summary>
        private void OnOK(object sender, EventArgs e)
        {
            foreach (var calc in this._changedResults)
            {
                IPersistentStateDictionary settings = new PersistentStateDictionary();
                if (calc == BGProgrammableCalculationNames.THRESHOLDPERCENTENERGY.ToString())
                {
                    settings[ThresholdPowerEnergySettings.USE_PERCENT.ToString()] = this._usePercent.IsChecked.Value;
                    settings[ThresholdPowerEnergySettings.PERCENT_CLIP.ToString()] = (Double)this._clipPercent.Value / 100.0;
                    // Computed on every save, but used only in power/energy mode; otherwise the
                    // displayed value is stored directly.
                    var energy = (Int32)_peTranslator.TranslateToBase((Double)this._clipEnergy.Value);
                    settings[ThresholdPowerEnergySettings.ENERGY_CLIP.ToString()] = (Double)(this._isPowerEnergy ? 
                        energy >> this._shift : 
                        this._clipEnergy.Value);
                }
                else if (calc == ProgrammableCalculationNames.EFFICIENCY.ToString())
                {
                    // Multiplying by _converter undoes the division in InitializeExpected: 2.5
                    // with Kilo is stored as 2500.
                    settings[EfficiencySettings.EXPECTED_OUTPUT.ToString()] = (Double)this._inputEnergy.Value * _converter;
                    // The meter type comes from the energy base given to Attach, not from anything
                    // edited in the dialog.
                    settings[EfficiencySettings.POWER_ENERGY.ToString()] = this._energyMonitorType;
                }
                else if (calc == ProgrammableCalculationNames.PulseRate.ToString())
                {
                    settings[PulseSettings.RATE.ToString()] = (Double)this._pulseRate.Value;
                }
                else if (calc == ProgrammableCalculationNames.PulseWidth.ToString())
                {
                    settings[PulseSettings.WIDTH.ToString()] = (Double)this._pulseWidth.Value;
                }

                // calc and settings are both scoped to a single iteration, so each thread writes
                // its own pair.
                var ts = new ThreadStart(() => { this._manager.AddSettings(calc, settings); });
                var t = new Thread(ts);
                t.Start();
            }

            this.Close();
        }

        private void OnCancel(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Editing the percent clip selects percent mode, so the saved USE_PERCENT flag follows the
        /// last edited clip field.
        /// </summary>
        private void ClipPercentValueChanged(object sender, RoutedEventArgs e)
        {
            if (this._initializing)
            {
                return;
            }

            this._usePercent.IsChecked = true;
            this.AddChangeSetting(BGProgrammableCalculationNames.THRESHOLDPERCENTENERGY.ToString());
        }

        /// <summary>
        /// Editing the energy clip selects energy mode, the opposite of ClipPercentValueChanged.
        /// </summary>
        private void ClipEnergyValueChanged(object sender, RoutedEventArgs e)
        {
            if (this._initializing)
            {
                return;
            }

            this._useEnergy.IsChecked = true;
            this.AddChangeSetting(BGProgrammableCalculationNames.THRESHOLDPERCENTENERGY.ToString());
        }

        private void ExpectedOutputValueChange(object sender, RoutedPropertyChangedEventArgs<Decimal> e)
        {
            if (this._initializing)
            {
                return;
            }

            this.AddChangeSetting(ProgrammableCalculationNames.EFFICIENCY.ToString());
        }

        private void PulseRateChanged(object sender, RoutedPropertyChangedEventArgs<Decimal> e)
        {
            if (this._initializing)
            {
                return;
            }

            this.AddChangeSetting(ProgrammableCalculationNames.PulseRate.ToString());
        }

        private void PulseWidthChanged(object sender, RoutedPropertyChangedEventArgs<Decimal> e)
        {
            if (this._initializing)
            {
                return;
            }

            this.AddChangeSetting(ProgrammableCalculationNames.PulseWidth.ToString());
        }

        /// <summary>
        /// The Contains check keeps the list free of duplicates, so OnOK writes each calculation
        /// only once.
        /// </summary>
        private void AddChangeSetting(String calculationName)
        {
            if (this._changedResults.Contains(calculationName))
            {
                return;
            }

            this._changedResults.Add(calculationName);
        }

        #endregion
    }
}
