/*
 * Drives the power and energy calibration panel. It builds the selectable unit list from the
 * energy unit strings and keeps the selected unit's quantifier in step with the translator state
 * in both directions. It also reshapes that list and the calibration flags whenever the energy
 * monitor reports changes. Monitor and translator callbacks arrive through router objects, are
 * wrapped as observables and are marshalled to the UI scheduler before they touch properties. The
 * two commands then push a calibration or a source change to the monitor on a thread-pool task.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using EvsaLix.UI;
using EvsaLix.UI.ViewModels;
using ReactiveUI;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Frame;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Unit = System.Reactive.Unit;

namespace RingCoreProfiler.Computation.UI.ViewModels
{
    public class PowerEnergyViewModel : ViewModelBase
    {
        private readonly IEnergyMonitor _monitor;
        private readonly ITranslatorState _translatorState;

        private double _powerEnergyCalibration;
        private OptionDescriptor<IEnergy> _selectedUnit;
        private ObservableCollection<OptionDescriptor<IEnergy>> _unitTypes;
        private bool _calibrationApplied;
        private string _appliedCalibration = string.Empty;
        private bool _calibrationEnabled = true;

        public PowerEnergyViewModel(IEnergyMonitor monitor, ITranslatorState translatorState)
        {
            _monitor = monitor ?? throw new ArgumentNullException(nameof(monitor));
            _translatorState = translatorState ?? throw new ArgumentNullException(nameof(translatorState));

            // UnitTypes must be set before SelectedUnit and before the hooks, because the initial
            // selection and every handler search this collection.
            UnitTypes = GetFullUnitsList();
            // The initial pick is the watt entry whose quantifier matches the translator state; if
            // none matches, SelectedUnit stays null and the apply command does nothing.
            SelectedUnit = UnitTypes.FirstOrDefault(u =>
                u.Option.UnitBase == EnergyUnitBase.Power &&
                u.Option.UnitQuantifier == translatorState.PowerEnergyQuantifier);

            HookTranslatorState(translatorState);
            HookEnergyMonitor(monitor);

            ApplyCalibrationCommand = ReactiveCommand.CreateFromTask(() =>
            {
                // Read the selection before the task starts so the unit sent is the one chosen
                // when the command ran; with no selection the command completes without touching
                // the monitor.
                var unit = SelectedUnit;
                // The calibration value is read when the pool task runs and is sent with the
                // unit's base and quantifier, e.g. 2.5 with Power and Milli for milliwatts.
                return unit == null ? Task.CompletedTask : Task.Run(() =>
                    _monitor.SetUserSettings(PowerEnergyCalibration, unit.Option.UnitBase, unit.Option.UnitQuantifier));
            }).DisposeWith(this);

            // Clearing a calibration switches the monitor back to its sensor source (NONE: the frames
            // decide it again) rather than resetting the stored value.
            ClearCalibrationCommand = ReactiveCommand.CreateFromTask(() => Task.Run(() => { _monitor.Source = EnergySource.NONE; })).DisposeWith(this);
        }

        private void HookEnergyMonitor(IEnergyMonitor monitor)
        {
            // The router receives the monitor's callbacks and raises a separate event for each
            // kind of change; all three subscriptions attach their handlers before the router is
            // registered with AddCallback at the end.
            var router = new EnergyMonitorChangeRouter();

            ObserveMonitorPowerEnergyChanging(router)
                .ObserveOnUIScheduler()
                .Subscribe(m => UpdatePowerEnergyUnits(m as IEnergyMonitor))
                .DisposeWith(this);

            ObserveMonitorSourceChanging(router)
                .ObserveOnUIScheduler()
                .Subscribe(m =>
                {
                    var em = m as IEnergyMonitor;
                    UpdatePowerEnergyUnits(em);
                    // Calibration stays editable unless the data comes from a file, and it counts
                    // as applied only while the source is INTERPOLATED.
                    CalibrationEnabled = em.Source != EnergySource.FromFile;
                    CalibrationApplied = em.Source == EnergySource.INTERPOLATED;
                    // The label is the calibration with two decimals plus a unit built from the
                    // monitor type and the translator quantifier, e.g. 12.5 with Watts and Milli
                    // gives "12.50 mW"; when nothing is applied it is empty.
                    AppliedCalibration = CalibrationApplied ? PowerEnergyCalibration.ToString("F2") + @" " + GetUnitString(em.EMType) : string.Empty;
                })
                .DisposeWith(this);


            ObserveMonitorStateChanging(router)
                .ObserveOnUIScheduler()
                .Subscribe(m =>
                {
                    var em = m as IEnergyMonitor;
                    // State changes load the monitor's stored Setting back into the editable value
                    // before the label is rebuilt, so the label shows the monitor's value.
                    PowerEnergyCalibration = em.Setting;
                    CalibrationApplied = em.Source == EnergySource.INTERPOLATED;
                    AppliedCalibration = CalibrationApplied ? PowerEnergyCalibration.ToString("F2") + @" " + GetUnitString(em.EMType) : string.Empty;
                })
                .DisposeWith(this);

            monitor.AddCallback(router);
        }

        private void UpdatePowerEnergyUnits(IEnergyMonitor monitor)
        {
            // With no source or a pyroelectric source, every unit is offered and the previous
            // selection is kept where possible.
            if (monitor.Source == EnergySource.NONE || monitor.Source == EnergySource.PYROELECTRIC)
            {
                var currentSelection = SelectedUnit?.Option;
                // The rebuild creates fresh descriptor instances, so the old selection is matched
                // by quantifier and base rather than by reference, falling back to the first
                // entry.
                UpdateUnitsList(GetFullUnitsList().ToList());

                SelectedUnit = UnitTypes.FirstOrDefault(x =>
                    currentSelection != null &&
                    x.Option.UnitQuantifier == currentSelection.UnitQuantifier &&
                    x.Option.UnitBase == currentSelection.UnitBase) ??
                    UnitTypes[0];
                return;
            }
            else if (monitor.EMType == EnergyMonitorType.Joules)
            {
                // Otherwise the list is restricted to the monitor type's base: joule units for
                // Joules and watt units for Watts; a None type leaves the list as it is.
                UpdateUnitsList(GetFullUnitsList().Where(x => x.Option.UnitBase == EnergyUnitBase.Energy).ToList());
            }
            else if (monitor.EMType == EnergyMonitorType.Watts)
            {
                UpdateUnitsList(GetFullUnitsList().Where(x => x.Option.UnitBase == EnergyUnitBase.Power).ToList());
            }

            // The selection then follows the translator quantifier within that base, e.g. Kilo
            // with a Watts monitor selects the kilowatt entry, otherwise the first remaining
            // entry.
            SelectedUnit = UnitTypes.FirstOrDefault(x =>
                   x.Option.UnitQuantifier == _translatorState.PowerEnergyQuantifier && 
                   x.Option.UnitBase == EMTypeToBaseUnit(monitor.EMType)) ?? 
                UnitTypes[0];
        }

        private EnergyUnitBase EMTypeToBaseUnit(EnergyMonitorType eMType)
        {
            switch (eMType)
            {
                case EnergyMonitorType.None:
                    return EnergyUnitBase.None;
                case EnergyMonitorType.Joules:
                    return EnergyUnitBase.Energy;
                case EnergyMonitorType.Watts:
                    return EnergyUnitBase.Power;
            }

            // Any value outside the three cases also maps to None.
            return EnergyUnitBase.None;
        }

        private void UpdateUnitsList(List<OptionDescriptor<IEnergy>> newList)
        {
            // Refills the existing collection in place, so bindings keep the same instance and
            // receive Clear and Add notifications.
            UnitTypes.Clear();

            foreach (var item in  newList)
            {
                UnitTypes.Add(item);
            }
        }

        private void HookTranslatorState(ITranslatorState translatorState)
        {
            var router = new TranslatorStateRouter();

            ObservePowerEnergyQuantifierChanging(router)
                .ObserveOnUIScheduler()
                .Subscribe(ts =>
                {
                    // A quantifier change made elsewhere keeps the current base and picks the
                    // entry with the new quantifier; if no entry matches, the selection becomes
                    // null.
                    SelectedUnit = UnitTypes.FirstOrDefault(x => x != null && x.Option.UnitBase == SelectedUnit?.Option.UnitBase && x.Option.UnitQuantifier == ((ts as ITranslatorState).PowerEnergyQuantifier));
                }).DisposeWith(this);

            translatorState.AddCallback(router);

            // This is the reverse direction: a user selection whose quantifier differs is written
            // back to the translator state off the UI thread. The Where filter stops the echo from
            // the handler above from writing the same value again.
            this.WhenAnyValue(x => x.SelectedUnit)
                .Where(x => x != null && x.Option.UnitQuantifier != translatorState.PowerEnergyQuantifier)
                .ObserveOnTaskScheduler()
                .Subscribe(x =>
                {
                    translatorState.PowerEnergyQuantifier = x.Option.UnitQuantifier;
                });
        }

        /// <summary>
        /// The value in the selected unit that the apply command sends; monitor state changes also
        /// overwrite it from the stored setting.
        /// </summary>
        public double PowerEnergyCalibration
        {
            get => _powerEnergyCalibration;
            set => UpdateProperty(ref _powerEnergyCalibration, value, "PowerEnergyCalibration");
        }

        public OptionDescriptor<IEnergy> SelectedUnit
        {
            get => _selectedUnit;
            set => UpdateProperty(ref _selectedUnit, value, "SelectedUnit");
        }

        /// <summary>
        /// Assigned only in the constructor; later changes mutate this same collection through
        /// UpdateUnitsList.
        /// </summary>
        public ObservableCollection<OptionDescriptor<IEnergy>> UnitTypes
        {
            get => _unitTypes;
            private set => UpdateProperty(ref _unitTypes, value, "UnitTypes");
        }

        public bool CalibrationApplied
        {
            get => _calibrationApplied;
            set => UpdateProperty(ref _calibrationApplied, value, "CalibrationApplied");
        }

        public bool CalibrationEnabled
        {
            get => _calibrationEnabled;
            set => UpdateProperty(ref _calibrationEnabled, value, "CalibrationEnabled");
        }

        public string AppliedCalibration
        {
            get => _appliedCalibration;
            private set => UpdateProperty(ref _appliedCalibration, value, "AppliedCalibration");
        }

        public ReactiveCommand<Unit, Unit> ApplyCalibrationCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> ClearCalibrationCommand { get; private set; }

        /// <summary>
        /// Builds one descriptor per unit string. A two-character string is a prefix letter plus a
        /// base letter, and a one-character string is a bare base, e.g. "kJ" gives Kilo with Energy
        /// and "W" sets only the Power base.
        /// </summary>
        private ObservableCollection<OptionDescriptor<IEnergy>> GetFullUnitsList()
        {
            var list = new ObservableCollection<OptionDescriptor<IEnergy>>();
            IList<String> newList = new Energy().EnergyUnitStrings;
            foreach (string eStr in newList)
            {
                string str = eStr;
                Energy energy = new Energy();
                // Strings of any other length get neither a quantifier nor a base set here.
                if (str.Length == 2)
                {
                    switch (str[0])
                    {
                        case 'M':
                            energy.UnitQuantifier = EnergyUnitQuantifier.Mega;
                            SetBase(str[1], energy);
                            break;
                        case 'k':
                            energy.UnitQuantifier = EnergyUnitQuantifier.Kilo;
                            SetBase(str[1], energy);
                            break;
                        case 'm':
                            energy.UnitQuantifier = EnergyUnitQuantifier.Milli;
                            SetBase(str[1], energy);
                            break;
                        case 'u':
                            // 'u' is displayed as the micro sign, so "uW" is listed as "µW";
                            // str[1] still reads the base letter after the rewrite.
                            str = string.Format("µ{0}", str[1]);
                            energy.UnitQuantifier = EnergyUnitQuantifier.Micro;
                            SetBase(str[1], energy);
                            break;
                        case 'n':
                            energy.UnitQuantifier = EnergyUnitQuantifier.Nano;
                            SetBase(str[1], energy);
                            break;
                        case 'p':
                            energy.UnitQuantifier = EnergyUnitQuantifier.Pico;
                            SetBase(str[1], energy);
                            break;
                        default:
                            // An unrecognised prefix throws, as does an unknown base letter in
                            // SetBase, so the unit strings may use only these letters.
                            throw new InvalidOperationException($"Unknown handled case for energy quantifier string: {str}");
                    }
                }
                if (str.Length == 1)
                {
                    SetBase(str[0], energy);
                }
                // The display text is the possibly rewritten string, which is why the list shows µ
                // rather than u.
                list.Add(new OptionDescriptor<IEnergy>(energy, str));
            }

            return list;
        }

        private void SetBase(char unitBase, Energy energy)
        {
            // 'J' maps to the energy base and 'W' to the power base.
            switch (unitBase)
            {
                case 'J':
                    energy.UnitBase = EnergyUnitBase.Energy;
                    break;
                case 'W':
                    energy.UnitBase = EnergyUnitBase.Power;
                    break;
                default:
                    throw new InvalidOperationException($"Unknown base quantifier: {unitBase}");
            }
        }

        /// <summary>
        /// Reverses the letters used in GetFullUnitsList: the prefix comes from the translator
        /// quantifier and the base from the monitor type, e.g. Kilo with Joules gives "kJ". A
        /// quantifier outside the listed cases adds no prefix.
        /// </summary>
        private string GetUnitString(EnergyMonitorType type)
        {
            if (type == EnergyMonitorType.None)
                return string.Empty;

            var quantifier = string.Empty;
            switch (_translatorState.PowerEnergyQuantifier)
            {
                case EnergyUnitQuantifier.Mega:
                    quantifier = "M";
                    break;
                case EnergyUnitQuantifier.Kilo:
                    quantifier = "k";
                    break;
                case EnergyUnitQuantifier.Milli:
                    quantifier = "m";
                    break;
                case EnergyUnitQuantifier.Micro:
                    quantifier = "µ";
                    break;
                case EnergyUnitQuantifier.Nano:
                    quantifier = "n";
                    break;
                case EnergyUnitQuantifier.Pico:
                    quantifier = "p";
                    break;
            }

            var unitBase = string.Empty;
            switch (type)
            {
                case EnergyMonitorType.Joules:
                    unitBase = "J";
                    break;
                case EnergyMonitorType.Watts:
                    unitBase = "W";
                    break;
            }

            return $"{quantifier}{unitBase}";
        }

        private static IObservable<object> ObservePowerEnergyQuantifierChanging(TranslatorStateRouter router)
        {
            // Wraps one router event as an observable: subscribing attaches obs.OnNext as the
            // handler and disposing detaches it, passing the event's object argument through
            // unchanged.
            return Observable.Create<object>(obs =>
            {
                Void_Object handler = obs.OnNext;
                router.PowerEnergyQuantifierChange += handler;
                return () => router.PowerEnergyQuantifierChange -= handler;
            });
        }

        private static IObservable<object> ObserveMonitorPowerEnergyChanging(EnergyMonitorChangeRouter router)
        {
            // The same pattern for the monitor's power/energy changes, which rebuild the unit
            // list.
            return Observable.Create<object>(obs =>
            {
                Void_Object handler = obs.OnNext;
                router.PowerEnergyChange += handler;
                return () => router.PowerEnergyChange -= handler;
            });
        }

        private static IObservable<object> ObserveMonitorSourceChanging(EnergyMonitorChangeRouter router)
        {
            // The same pattern for source changes, which also drive the calibration flags and the
            // label.
            return Observable.Create<object>(obs =>
            {
                Void_Object handler = obs.OnNext;
                router.SourceChange += handler;
                return () => router.SourceChange -= handler;
            });
        }

        private static IObservable<object> ObserveMonitorStateChanging(EnergyMonitorChangeRouter router)
        {
            // The same pattern for state changes, which reload the stored setting into the
            // editable value.
            return Observable.Create<object>(obs =>
            {

                Void_Object handler = obs.OnNext;
                router.StateChange += handler;
                return () => router.StateChange -= handler;
            });
        }
    }
}
