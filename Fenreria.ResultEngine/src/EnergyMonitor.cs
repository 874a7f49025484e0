namespace Fenreria.ResultEngine
{
    using System;
    using System.Collections.Generic;

    using Interfaces;
    using Interfaces.DataSource;
    using Interfaces.Frame;
    using Interfaces.ResultEngine;

    using EvsaLix.Configuration;
    using EvsaLix.Results;
    using EvsaLix.Results.Translation;

    using Shared;

    using TreePattern.Interfaces;

    /// <summary>
    /// This calss monitors for energy/power in a frame.
    /// </summary>
    public class EnergyMonitor : IEnergyMonitor, IPersistent
    {
        /// <summary>
        /// The callbacks.
        /// </summary>
        protected ServerChangeCollection<IEnergyMonitorChange> _callbacks =
            new ServerChangeCollection<IEnergyMonitorChange>("C:\\agent-2\\_work\\426\\s\\Common\\Source\\Fenreria.ResultsEngine\\EnergyMonitor.cs");

        /// <summary>
        /// source.  Indicates if a user has set it or if it came from a frame.
        /// </summary>
        private EnergySource _source;

        /// <summary>
        /// Was the value told to the minotor, but it needs the total report for that frame to make a multiplier.
        /// </summary>
        private bool _needTotal;

        /// <summary>
        /// The user entered value.  This is type-converted to avoid any confusion.
        /// </summary>
        private double _userEnteredVal;

        /// <summary>
        /// The type of frame coming in.
        /// </summary>
        private EnergyMonitorType _type = EnergyMonitorType.Beam;

        /// <summary>
        /// THe result engine.
        /// </summary>
        private readonly ISupportGetInterfaceX _resultEngine;

        /// <summary>
        /// The last received frame.
        /// </summary>
        private IFrame _lastFrame;

        /// <summary>
        /// the multiplier value that is multiplied by the measured frame total to make the reading.
        /// </summary>
        private double _multiplier = 1.0;

        /// <summary>
        /// the base the setting was provided in.
        /// </summary>
        private EnergyUnitBase _setBase;

        /// <summary>
        /// Conversion factor to real world numbers.
        /// </summary>
        private readonly Dictionary<EnergyUnitQuantifier, double> _converters = new Dictionary<EnergyUnitQuantifier, double>();

        /// <summary>
        /// the multiplier value before any interpolation took place.
        /// </summary>
        private double _interpolatedMultiplier = 1.0;

        /// <summary>
        /// tells if the frame was interpolated.
        /// </summary>
        private bool _wasInterpolated;

        /// <summary>
        /// after states are set, these values help understand some status information.
        /// </summary>
        private EnergyMonitorType _interpolatedType = EnergyMonitorType.Beam;

        /// <summary>
        /// Typically, the setting is taken literally.  When it is set by the configuration state function,
        /// it should interpret it through the multiplier because different configurations are allowed.
        /// </summary>
        private bool _settingState;

        /// <summary>
        /// tells if we can ignore frames reporting.
        /// </summary>
        private bool _ignoreFrames;

        /// <summary>
        /// Commonly accessed value of the setting for this monitor.
        /// </summary>
        public double Setting { get; private set; }

        /// <summary>
        /// Gets or sets a value that indicates if the monitor is from the user or the measurements.
        /// </summary>
        public EnergySource Source
        {
            get
            {
                return _source;
            }

            set
            {
                // Only a user-set source can be cleared here; Frame and None are left alone
                // because the incoming frames decide them.
                if (value == EnergySource.NONE && _source != EnergySource.NONE && _source != EnergySource.POWER_METER)
                {
                    Type = EnergyMonitorType.Beam;
                    SetSource(EnergySource.NONE);
                    _wasInterpolated = false;
                }
            }
        }
        /// <summary>
        /// sets the source.
        /// </summary>
        /// <param name="value">
        /// The value to set it to.
        /// </param>
        private void SetSource(EnergySource value)
        {
            if (value != _source)
            {
                _source = value;
                _callbacks.CallAll(cbl => cbl.SourceChanged(this));
            }
        }
        /// <summary>
        /// Holds the type of energy monitor.
        /// </summary>
        private EnergyMonitorType Type
        {
            set
            {
                if (_type != value)
                {
                    _type = value;
                    _callbacks.CallAll(cbl => cbl.PowerEnergyChanged(this));
                }
            }
        }

        /// <summary>
        /// Gets or sets the multiplier.
        /// </summary>
        public double Multiplier
        {
            get
            {
                return _multiplier;
            }

            set
            {
                // The multiplier is also written into the last frame so its energy readout follows
                // straight away.
                _multiplier = value;

                if (_lastFrame != null)
                {
                    _lastFrame.Energy.PowerCalibrationMultiplier = _multiplier;
                }

                _callbacks.CallAll(cbl => cbl.StateChanged(this));

            }
        }

        /// <summary>
        /// Represents the type of energy measurement that a frame represents.
        /// </summary>
        public EnergyMonitorType EMType { get { return _type; } }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EnergyMonitor"/> class.
        /// </summary>
        /// <param name="resultEngine">
        /// the result engine for measured energy results.
        /// </param>
        public EnergyMonitor(ISupportGetInterfaceX resultEngine)
        {
            // The unit table below maps each quantifier to its SI factor; a quantifier not listed
            // makes the indexer throw a KeyNotFoundException.
            _resultEngine = resultEngine ?? throw new ArgumentNullException("ResultEngine");

            _converters[EnergyUnitQuantifier.Mega] = 1.0e6;
            _converters[EnergyUnitQuantifier.Kilo] = 1.0e3;
            _converters[EnergyUnitQuantifier.None] = 1.0e0;
            _converters[EnergyUnitQuantifier.Milli] = 1.0e-3;
            _converters[EnergyUnitQuantifier.Micro] = 1.0e-6;
            _converters[EnergyUnitQuantifier.Nano] = 1.0e-9;
            _converters[EnergyUnitQuantifier.Pico] = 1.0e-12;
        }
        #endregion Constructors

        #region ISupportServerChange

        /// <summary>
        /// Adds server change callbacks.
        /// </summary>
        /// <param name="callback">
        /// The callback to add.
        /// </param>
        /// <returns>
        /// true if the callback was added.
        /// </returns>
        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IEnergyMonitorChange);
        }

        /// <summary>
        /// Removes server change callbacks.
        /// </summary>
        /// <param name="callback">
        /// The callback to remove.
        /// </param>
        /// <returns>
        /// True if the callback was removed.
        /// </returns>
        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IEnergyMonitorChange);
        }

        /// <summary>
        /// Refreshes the callback.
        /// </summary>
        /// <param name="callback">
        /// The callback that needs events raised to it.
        /// </param>
        public void EventRefresh(IServerChange callback)
        {
            var cbc = callback as IEnergyMonitorChange;
            if (cbc == null)
            {
                return;
            }

            cbc.SourceChanged(this);
            cbc.PowerEnergyChanged(this);
            cbc.StateChanged(this);
        }

        #endregion ISupportServerChange

        #region IReceiveFrames

        /// <summary>
        /// Handles new frames.
        /// </summary>
        /// <param name="frame">
        /// The new frame.
        /// </param>
        public void ReceiveFrame(IFrame frame)
        {
            // The frame is kept even without energy data so later multiplier changes and
            // SetUserSettings apply to it.
            _lastFrame = frame;
            var e = frame.Energy;

            if (e == null)
            {
                return;
            }

            switch (e.Status)
            {
                case EnergySource.NONE:
                    // A user value entered while the total was zero is retried now; it was already
                    // scaled, so Unity stops it being scaled twice.
                    if (_needTotal)
                    {
                        SetUserSettings(_userEnteredVal, _setBase, EnergyUnitQuantifier.None);
                    }
                    switch (_source)
                    {
                        case EnergySource.POWER_METER:
                            // A source that turned to Frame only because of an earlier user
                            // calibration reverts to that user calibration when frames stop
                            // carrying a reading.
                            if (_wasInterpolated)
                            {
                                SetSource(EnergySource.INTERPOLATED);
                                Type = _interpolatedType;
                                Multiplier = _interpolatedMultiplier;
                                return;
                            }
                            break;
                        case EnergySource.INTERPOLATED:
                            // With a user source each reading-less frame is stamped with the user
                            // multiplier and status.
                            _lastFrame.Energy.PowerCalibrationMultiplier = _multiplier;
                            _lastFrame.Energy.Status = EnergySource.INTERPOLATED;
                            return;
                    }

                    // _ignoreFrames is true only briefly inside SetUserSettings, which protects
                    // the source and type while a user calibration is being applied.
                    if (!_ignoreFrames)
                    {
                        SetSource(EnergySource.NONE);
                        Type = EnergyMonitorType.Beam;
                    }
                    break;
                case EnergySource.POWER_METER:
                    SetSource(EnergySource.POWER_METER);
                    Reading = _lastFrame.Energy.Beam * _converters[e.UnitQuantifier];

                    var total = FrameTotal;
                    // The multiplier maps the measured total onto the monitor reading; for example
                    // a reading of 2e-3 over a total of 4000 gives 5e-7. A zero total or no data
                    // falls back to 1 instead of dividing by zero.
                    Multiplier = total == 0 || !_lastFrame.HasData ? 1.0 : Reading / FrameTotal;
                    switch (e.UnitBase)
                    {
                        case EnergyUnitBase.Power:
                            Type = EnergyMonitorType.Power;
                            break;
                        case EnergyUnitBase.Energy:
                            Type = EnergyMonitorType.Energy;
                            break;
                    }
                    break;
            }
        }

        #endregion IReceiveFrames

        #region Methods

        /// <summary>
        /// Sets the user values.
        /// </summary>
        /// <param name="setting">
        /// The setting.
        /// </param>
        /// <param name="b">
        /// The base of the setting.  Power, or Energy.
        /// </param>
        /// <param name="q">
        /// the quantifier for the setting.
        /// </param>
        public void SetUserSettings(double setting, EnergyUnitBase b, EnergyUnitQuantifier q)
        {
            // User input is ignored while frames supply the reading, so the measured value wins.
            if (_source == EnergySource.POWER_METER)
            {
                return;
            }

            _setBase = b;
            Setting = setting;
            _userEnteredVal = setting * _converters[q];
            var total = FrameTotal;
            // With no total yet the value is held and _needTotal makes the next reading-less frame
            // re-apply it.
            if (total.Equals(0.0))
            {
                _needTotal = true;
                Multiplier = 1.0;
            }
            else
            {
                _needTotal = false;
                // During SetState the restored multiplier is kept instead of recomputing from a
                // total that may belong to a different setup.
                Multiplier = _settingState ? _multiplier : _userEnteredVal / total;
                // Saved as the value to return to if the source later falls back from Frame.
                _interpolatedMultiplier = _multiplier;
                _ignoreFrames = true;
                Type = b == EnergyUnitBase.Power ? EnergyMonitorType.Power : EnergyMonitorType.Energy;

                if (_source != EnergySource.INTERPOLATED)
                {
                    SetSource(EnergySource.INTERPOLATED);
                    _ignoreFrames = false;
                    _wasInterpolated = true;
                    _interpolatedType = _type;
                }
                else
                {
                    _ignoreFrames = false;
                }
            }
        }

        #endregion Methods

        #region IPersistent

        /// <summary>
        /// Sets the persistant state for the monitor.
        /// </summary>
        /// <param name="nodes">
        /// The persistant state values.
        /// </param>
        public void SetState(IPersistentStateDictionary nodes)
        {
            // Makes any SetUserSettings call during restore keep the loaded multiplier.
            _settingState = true;

            if (nodes.ContainsKey("CALIBRATION"))
            {
                try
                {
                    _userEnteredVal = (double)nodes["CALIBRATION"];
                    Setting = _userEnteredVal;
                }
                catch { }
            }
            if (nodes.ContainsKey("MULTIPLIER"))
            {
                try
                {
                    // Written to the field directly so that restoring neither touches the current
                    // frame nor raises StateChanged per key; one StateChanged goes out at the end.
                    _multiplier = (double)nodes["MULTIPLIER"];
                }
                catch
                {
                }
            }
            if (nodes.ContainsKey("STATUS"))
            {
                try
                {
                    SetSource((EnergySource)nodes["STATUS"]);
                }
                catch { }
            }
            if (nodes.ContainsKey("TYPE"))
            {
                try
                {
                    Type = (EnergyMonitorType)nodes["TYPE"];
                    _interpolatedType = _type;
                }
                catch { }
            }
            if (nodes.ContainsKey("WAS_INTERPOLATED"))
            {
                try
                {
                    _wasInterpolated = (bool)nodes["WAS_INTERPOLATED"];
                }
                catch { }
            }

            _callbacks.CallAll(cb => cb.StateChanged(this));
            _settingState = false;
        }

        /// <summary>
        /// Gets the persistant state for this object.
        /// </summary>
        /// <returns>
        /// A dictionary of all persistant values.
        /// </returns>
        public IPersistentStateDictionary GetState()
        {
            var nodes = new PersistentStateDictionary
                {
                    { "CALIBRATION", Setting},
                    { "MULTIPLIER", 
                        _source == EnergySource.POWER_METER ? 1.0 : _multiplier},
                    { "STATUS", _source},
                    { "TYPE", _type},
                    { "WAS_INTERPOLATED", _wasInterpolated}
                };

            return nodes;
        }

        #endregion IPersistent

        #region Properties

        /// <summary>
        /// Gets the reading which can be the frame total times some multiplier or a setting directive.
        /// </summary>
        public double Reading { get; private set; }

        /// <summary>
        /// Gets a value that represents the power or energy of the beam in the frame.
        /// </summary>
        private double FrameTotal
        {
            get
            {
                var totalResult = _resultEngine.GetInterfaceX(string.Format("{0}.{1}", ResultEngineInterfaces.RESULT, "powerEnergyTotal")) as IResult;
                // A missing or null total counts as 0, which callers treat as no total yet.
                return totalResult?.Value ?? 0.0;
            }
        }

        #endregion Properties
    }
}
