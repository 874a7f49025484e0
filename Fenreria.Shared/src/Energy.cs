/*
 * Holds a beam energy reading with its source status, unit base and quantifier, and saves and
 * restores them through a state dictionary. Status acts as a gate: setting it to NONE clears the
 * beam and frame values and both units, and while it is NONE the Beam setter discards writes.
 * SetState therefore restores Status first, then the units, then Beam and the calibration
 * multiplier. The units come either from the separate base and quantifier entries or from one
 * legacy unit string. Legacy status names and unit strings are mapped through ConvertOldStatus and
 * SetUnits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvsaLix.Configuration;
using EvsaLix.Results.Translation;
using Fenreria.Interfaces.Frame;
using Fenreria.TreePattern;

namespace Fenreria.Shared
{
    public class Energy : SingletonRefObject, IEnergy, IPersistent
    {
        #region Fields
        private double _beam;
        private double _frame;
        private EnergySource _status;
        private EnergyUnitBase _base;
        private EnergyUnitQuantifier _quantifier;
        #endregion

        #region Constructors

        public Energy()
        {
        }

        public Energy(EnergyUnitBase b, EnergyUnitQuantifier q)
        {
            UnitBase = b;
            UnitQuantifier = q;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Writes are ignored while Status is NONE, so set Status to a known source before
        /// assigning a value.
        /// </summary>
        public double Beam
        {
            get => _beam;
            set
            {
                if (Status == EnergySource.NONE )
                {
                    // if we don't know the meter, don't update value
                    return;
                }
                _beam = value;
            }
        }

        public EnergySource Status
        {
            get => _status;
            set
            {
                // The value is stored before the check, so assigning NONE always clears the
                // readings and units, even if Status was already NONE.
                _status = value;
                if (_status == EnergySource.NONE)
                {
                    _beam = _frame = 0;
                    _base = EnergyUnitBase.None;
                    _quantifier = EnergyUnitQuantifier.None;
                }
            }
        }

        public double PowerCalibrationMultiplier { get; set; }

        /// <summary>
        /// Builds a fresh list of 14 unit labels on every call: each quantifier prefix with W
        /// first, then with J, giving "MW", "kW", "W", "mW", and so on through "pJ". The empty
        /// quantifier yields the bare base letter.
        /// </summary>
        public IList<string> EnergyUnitStrings
        {
            get
            {
                var bases = new List<string> { "W", "J" };
                var quantifiers = new List<string> { "M", "k", "", "m", "u", "n", "p" };
                return bases.SelectMany(b => quantifiers.Select(q => q + b)).ToList();
            }
        }

        public EnergyUnitBase UnitBase
        {
            get { return _base; }
            set
            {

                _base = value;
            }
        }

        public EnergyUnitQuantifier UnitQuantifier
        {
            get { return _quantifier; }
            set
            {

                _quantifier = value;
            }
        }
        #endregion

        #region State
        
        /// <summary>
        /// Enums are stored as their names and the readings as doubles, which matches the
        /// Enum.Parse calls and casts in SetState.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            IPersistentStateDictionary nodes = new PersistentStateDictionary();
            nodes[EnergyState.ENERGYOFBEAM.ToString()] = _beam;
            nodes[EnergyState.ENERGY_BASE.ToString()] = _base.ToString();
            nodes[EnergyState.ENERGY_QUANTIFIER.ToString()] = _quantifier.ToString();
            nodes[EnergyState.ENERGYOFFRAME.ToString()] = _frame;
            nodes[EnergyState.ENERGYOFBEAMSTATUS.ToString()] = _status.ToString();
            nodes[EnergyState.POWER_CALIBRATION_MULTIPLIER.ToString()] = PowerCalibrationMultiplier;
            return nodes;
        }

        /// <summary>
        /// When a key is absent, the matching value is left as it was.
        /// </summary>
        public void SetState(IPersistentStateDictionary nodes)
        {
            try
            {
                // first, grab the state
                if (nodes.ContainsKey(EnergyState.ENERGYOFBEAMSTATUS.ToString()))
                {
                    // Parsing ignores case. A name the enum lacks, or a null value, throws an
                    // ArgumentException (ArgumentNullException derives from it), and control falls
                    // through to ConvertOldStatus.
                    Status = (EnergySource)Enum.Parse(typeof(EnergySource), (string)nodes[EnergyState.ENERGYOFBEAMSTATUS.ToString()], true);
                }
            }
            catch (ArgumentException)
            {
                // Older saved names are mapped to current sources here. Unknown names or null
                // become NONE, which also clears the units and readings.
                Status = ConvertOldStatus((string)nodes[EnergyState.ENERGYOFBEAMSTATUS.ToString()]);
            }

            // The single legacy unit string is used only when neither the base entry nor the
            // quantifier entry exists; if either one is present, the legacy string is ignored.
            var badges = nodes.ContainsKey(EnergyState.ENERGYUNITS.ToString()) && !nodes.ContainsKey(EnergyState.ENERGY_BASE.ToString()) && !nodes.ContainsKey(EnergyState.ENERGY_QUANTIFIER.ToString());
            if (badges)
            {
                SetUnits((string)nodes[EnergyState.ENERGYUNITS.ToString()]);
            }
            else
            {
                if (nodes.ContainsKey(EnergyState.ENERGY_BASE.ToString()))
                {
                    UnitBase = (EnergyUnitBase)Enum.Parse(typeof(EnergyUnitBase), (string)nodes[EnergyState.ENERGY_BASE.ToString()], true);
                }
                if (nodes.ContainsKey(EnergyState.ENERGY_QUANTIFIER.ToString()))
                {
                    UnitQuantifier = (EnergyUnitQuantifier)Enum.Parse(typeof(EnergyUnitQuantifier), (string)nodes[EnergyState.ENERGY_QUANTIFIER.ToString()], true);
                }
            }

            if (nodes.ContainsKey(EnergyState.ENERGYOFBEAM.ToString()))
            {
                // Restored after Status so that the setter is not blocked. If the restored status
                // is NONE, the saved beam value is dropped.
                Beam = (double)nodes[EnergyState.ENERGYOFBEAM.ToString()];
            }

            if (nodes.ContainsKey(EnergyState.POWER_CALIBRATION_MULTIPLIER.ToString()))
            {
                PowerCalibrationMultiplier = (double)nodes[EnergyState.POWER_CALIBRATION_MULTIPLIER.ToString()];
            }
        }

        /// <summary>
        /// Matching here is exact and case-sensitive, unlike the Enum.Parse call in SetState.
        /// </summary>
        private EnergySource ConvertOldStatus(string s)
        {
            switch (s)
            {
                case "USER_ENTERED":
                case "INTERPOLATED":
                    return EnergySource.INTERPOLATED;
                case "POWER_METER_READING_CALIBRATED":
                case "POWER_METER_READING":
                    return EnergySource.POWER_METER;
                default:
                    return EnergySource.NONE;
            }
        }

        /// <summary>
        /// Reads at most two characters, the quantifier first and then the base. For "mJ" the first
        /// pass sets Milli, marks the quantifier as given and cuts the string to "J"; the second
        /// pass sets Energy and keeps Milli. "W" sets Power and resets the quantifier to None, and
        /// "" sets both to None. Longer strings or unknown letters throw InvalidOperationException.
        /// </summary>
        private void SetUnits(string legacyString)
        {
            // Records that the first pass read a quantifier, so the second pass does not reset it.
            var superscript = false;

            while (true)
            {
                switch (legacyString.Length)
                {
                    case 0:
                        UnitBase = EnergyUnitBase.None;
                        UnitQuantifier = EnergyUnitQuantifier.None;
                        return;
                    case 1:
                        switch (legacyString[0])
                        {
                            case 'J':
                                UnitBase = EnergyUnitBase.Energy;
                                break;
                            case 'W':
                                UnitBase = EnergyUnitBase.Power;
                                break;
                            default:
                                throw new InvalidOperationException("Invalid specifier for EnergyUnitsBase: " + legacyString[0]);
                        }
                        if (!superscript)
                        {
                            UnitQuantifier = EnergyUnitQuantifier.None;
                        }
                        return;
                    case 2:
                        break;
                    default:
                        throw new InvalidOperationException("Invalid string for EnergyUnits: " + legacyString);
                }
                superscript = true;
                switch (legacyString[0])
                {
                    case 'M':
                        UnitQuantifier = EnergyUnitQuantifier.Mega;
                        break;
                    case 'k':
                        UnitQuantifier = EnergyUnitQuantifier.Kilo;
                        break;
                    case 'm':
                        UnitQuantifier = EnergyUnitQuantifier.Milli;
                        break;
                    case 'u':
                        UnitQuantifier = EnergyUnitQuantifier.Micro;
                        break;
                    case 'n':
                        UnitQuantifier = EnergyUnitQuantifier.Nano;
                        break;
                    case 'p':
                        UnitQuantifier = EnergyUnitQuantifier.Pico;
                        break;
                    default:
                        throw new InvalidOperationException("Invalid specifier for EnergyUnitsQuantifier: " + legacyString[0]);
                }
                // Keeps only the base letter for the next pass, which always takes the length-one
                // branch and returns.
                legacyString = legacyString.Substring(1,1);
            }
        }
        #endregion

    }
}
