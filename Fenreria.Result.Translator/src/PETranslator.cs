/*
 * Converts result values between raw base values and display values for power and energy results.
 * The constructor wires three routers: the energy monitor's router sets _peType and _multiplier,
 * the shift result's router reports shift changes, and the translator state's router sets
 * Quantifier. Each handler then calls StateChanged on every registered listener. Translate picks
 * one of two paths. When a monitor type is set it divides by the SI prefix factor; otherwise it
 * divides by two raised to the shift. TranslateToBase reverses whichever path applies.
 */
using System;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.ResultEngine;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using Fenreria.TreePattern;

namespace Fenreria.Result.Translator
{
    public class PETranslator : IPETranslator, ITranslateResults
    {
        /// <summary>
        /// Each router turns a source's change notifications into the events attached in the
        /// constructor; the source fields are kept so the routers stay registered.
        /// </summary>
        private readonly ISupportServerChange _peMonitor;
        private readonly EnergyMonitorChangeRouter _eRouter = new EnergyMonitorChangeRouter();
        private readonly IResult _shift;
        private readonly ResultChangeRouter _router = new ResultChangeRouter();
        private readonly ISupportServerChange _translatorState;
        private readonly TranslatorStateRouter _tStateRouter = new TranslatorStateRouter();
        /// <summary>
        /// When true, Translate multiplies by _multiplier and TranslateToBase divides by it;
        /// listeners are told when the flag flips.
        /// </summary>
        private bool _applyEnergyMultiplier = false;

        /// <summary>
        /// Listeners notified with StateChanged(this) after any change to shift, monitor type,
        /// multiplier, quantifier or the multiplier flag.
        /// </summary>
        protected ServerChangeCollection<IResultTranslatorStateChange> _callbacks =
            new ServerChangeCollection<IResultTranslatorStateChange>();

        /// <summary>
        /// Stays 1 while _peType is NONE; otherwise it is copied from the monitor's Multiplier.
        /// </summary>
        protected double _multiplier = 1;
        /// <summary>
        /// NONE selects the counts path, which uses the shift instead of the SI prefix divisor.
        /// </summary>
        protected EnergyMonitorType _peType = EnergyMonitorType.NONE;

        public PETranslator(ISupportInterfaceX resultEngine, ISupportInterfaceX translatorTrunk)
        {
            if (resultEngine == null)
                throw new InvalidOperationException("PETranslator needs a valid ResultEngine Trunk");

            _peMonitor = resultEngine.GetInterfaceX(ResultEngineInterfaces.ENERGY_MONITOR.ToString())
                as ISupportServerChange;
            if (_peMonitor == null)
                throw new InvalidOperationException("PETranslator is unable to register for Power Energy changes");

            // Shift is fetched without a null check. Translate and TranslateToBase read
            // _shift.Value on the counts path, and the AddCallback just below needs it non-null.
            _shift =
                resultEngine.GetInterfaceX(
                    ResultEngineInterfaces.RESULT + "." + ResultNames.SHIFT) as IResult;

            _router.ResultChange += _shiftChangeRouter_ResultChange;
            _shift.AddCallback(_router);


            // Handlers are attached before EventRefresh, which pushes the monitor's current state
            // through the router and so sets _peType and _multiplier before the constructor
            // returns.
            if (!_peMonitor.AddCallback(_eRouter))
                throw new InvalidOperationException("PETranslator is unable to register for Power Energy changes");
            _eRouter.PowerEnergyChange += PowerEnergyChange;
            _eRouter.StateChange += EnergyMonitorStateChange;
            _peMonitor.EventRefresh(_eRouter);

            if (translatorTrunk == null)
                throw new InvalidOperationException("PETranslator needs a valid ResultTranslator Trunk");

            // The translator state is looked up by the plain name "STATE" rather than an enum
            // value.
            _translatorState = translatorTrunk.GetInterfaceX("STATE") as ISupportServerChange;

            if (_translatorState == null)
                throw new InvalidOperationException("PETranslator is unable to register for state changes");

            if (!_translatorState.AddCallback(_tStateRouter))
                throw new InvalidOperationException("PETranslator is unable to register for state changes");
            _tStateRouter.PowerEnergyQuantifierChange += TSPowerEnergyQuantifierChange;
            // Pushes the current state once, so Quantifier is set from the translator state at
            // construction.
            _translatorState.EventRefresh(_tStateRouter);
        }

        /// <summary>
        /// Example: with the flag on, multiplier 2, POWER and Milli, 5 becomes 10 and then 10 /
        /// 0.001 = 10000. On the counts path with shift 3, 80 / (1 &lt;&lt; 3) = 10. C# masks int
        /// shift counts to five bits, so only shifts 0 to 30 give a positive power of two.
        /// </summary>
        public virtual double Translate(double value)
        {
            if (ApplyEnergyMultiplier)
                value *= _multiplier;

            if (_peType != EnergyMonitorType.NONE)
                return value/GetEUDivisor(Quantifier);

            return
                _shift.Value.HasValue
                    ? value/(1 << (int) _shift.Value.Value)
                    : value;
        }

        /// <summary>
        /// Uses the current Quantifier; the overload below takes any prefix.
        /// </summary>
        public virtual double TranslateToBase(double value)
        {
            return TranslateToBase(value, Quantifier);
        }

        /// <summary>
        /// Scientific notation when a monitor type is set, and two-decimal number formatting on the
        /// counts path.
        /// </summary>
        public virtual string DefaultFormat
        {
            get { return _peType != EnergyMonitorType.NONE ? "0.000e+00" : "n2"; }
        }

        public virtual string Units
        {
            get { return GetUnitString(_peType, Quantifier); }
        }

        /// <summary>
        /// Written only by TSPowerEnergyQuantifierChange, from the translator state.
        /// </summary>
        public virtual EnergyUnitQuantifier Quantifier { get; private set; }

        public bool ApplyEnergyMultiplier
        {
            get { return _applyEnergyMultiplier; }
            set
            {
                // Setting the same value again does not notify listeners.
                if (_applyEnergyMultiplier == value) return;
                _applyEnergyMultiplier = value;
                _callbacks.CallAll(cb => { cb.StateChanged(this); });
            }
        }

        /// <summary>
        /// Any IServerChange is accepted, but it is stored through an as-cast to
        /// IResultTranslatorStateChange.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IResultTranslatorStateChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IResultTranslatorStateChange);
        }

        /// <summary>
        /// Only the given callback is notified, and only when it implements
        /// IResultTranslatorStateChange; other types are ignored.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            if (callback is IResultTranslatorStateChange)
                ((IResultTranslatorStateChange) callback).StateChanged(this);
        }

        /// <summary>
        /// This is the inverse of Translate, but it uses the supplied prefix instead of Quantifier.
        /// The multiplier flag, monitor type and shift still come from current state. Example:
        /// 10000 with Milli and multiplier 2 gives 10000 / 2 = 5000, then 5000 * 0.001 = 5.
        /// </summary>
        public virtual double TranslateToBase(double value, EnergyUnitQuantifier energyUnitQuantifier)
        {
            if (ApplyEnergyMultiplier)
                value /= _multiplier;

            return
                _peType != EnergyMonitorType.NONE
                    ? value * GetEUDivisor(energyUnitQuantifier)
                    : _shift.Value.HasValue
                        ? value*(1 << (int) _shift.Value.Value)
                        : value;
        }

        /// <summary>
        /// Any type other than ENERGY or POWER yields "cnts". ENERGY uses J and POWER uses W,
        /// prefixed by the quantifier symbol, so Kilo with POWER gives "kW". An unlisted quantifier
        /// yields an empty string.
        /// </summary>
        protected string GetUnitString(EnergyMonitorType monitorType, EnergyUnitQuantifier quantifier)
        {
            if (monitorType != EnergyMonitorType.ENERGY && monitorType != EnergyMonitorType.POWER)
                return "cnts";

            var basename = monitorType == EnergyMonitorType.ENERGY ? "J" : "W";
            switch (quantifier)
            {
                case EnergyUnitQuantifier.Mega:
                    return "M" + basename;
                case EnergyUnitQuantifier.Kilo:
                    return "k" + basename;
                case EnergyUnitQuantifier.Micro:
                    return "μ" + basename;
                case EnergyUnitQuantifier.Milli:
                    return "m" + basename;
                case EnergyUnitQuantifier.Nano:
                    return "n" + basename;
                case EnergyUnitQuantifier.Pico:
                    return "p" + basename;
                case EnergyUnitQuantifier.None:
                    return basename;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The new shift value is ignored here; listeners pick it up by calling Translate again.
        /// </summary>
        private void _shiftChangeRouter_ResultChange(double? dbl)
        {
            _callbacks.CallAll(cb => { cb.StateChanged(this); });
        }

        /// <summary>
        /// Refreshes only the multiplier, keeping 1 while the type is NONE, and notifies listeners
        /// even when nothing changed.
        /// </summary>
        private void EnergyMonitorStateChange(object sender)
        {
            var monitor = sender as IEnergyMonitor;
            if (monitor == null)
                throw new InvalidOperationException("Expecting an IEnergyMonitor here");
            _multiplier = _peType == EnergyMonitorType.NONE ? 1 : monitor.Multiplier;
            _callbacks.CallAll(cb => { cb.StateChanged(this); });
        }

        /// <summary>
        /// Returns the prefix factor that display values are divided by. None and unlisted
        /// quantifiers give 1, so the value is left unscaled.
        /// </summary>
        private static double GetEUDivisor(EnergyUnitQuantifier quantifier)
        {
            switch (quantifier)
            {
                case EnergyUnitQuantifier.Mega:
                    return 1000000.0;
                case EnergyUnitQuantifier.Kilo:
                    return 1000.0;
                case EnergyUnitQuantifier.Micro:
                    return 0.000001;
                case EnergyUnitQuantifier.Milli:
                    return 0.001;
                case EnergyUnitQuantifier.Nano:
                    return 0.000000001;
                case EnergyUnitQuantifier.Pico:
                    return 0.000000000001;
                default:
                    return 1;
            }
        }

        private void PowerEnergyChange(object sender)
        {
            var monitor = sender as IEnergyMonitor;
            if (monitor == null)
                throw new InvalidOperationException("Expecting an IEnergyMonitor here");
            // An unchanged type returns before the multiplier is read; in that case only
            // EnergyMonitorStateChange updates the multiplier.
            if (_peType == monitor.EMType)
            {
                return;
            }
            _peType = monitor.EMType;
            _multiplier = _peType == EnergyMonitorType.NONE ? 1 : monitor.Multiplier;
            _callbacks.CallAll(cb => cb.StateChanged(this));
        }

        private void TSPowerEnergyQuantifierChange(object sender)
        {
            var state = sender as ITranslatorState;
            if (state == null)
                throw new ArgumentException("Expecting an ITranslatorState here");
            // Listeners are notified only when the quantifier actually changes.
            if (Quantifier == state.PowerEnergyQuantifier)
                return;
            Quantifier = state.PowerEnergyQuantifier;
            _callbacks.CallAll(cb => { cb.StateChanged(this); });
        }
    }
}
