/*
 * Lets automation clients set or clear the energy calibration. It translates client unit enums
 * into core unit enums and forwards them to the result engine's energy monitor. The result engine
 * is required at construction, while the energy monitor is looked up on first use and then cached.
 * CalibrateFrame and RemoveCalibration are the only paths to the monitor, and both go through the
 * lazy EnergyMonitor property.
 */
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.Frame;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System.Collections.Generic;
using EvsaLix.Results.Translation;

namespace Fenreria.Automation
{
    public class AutomationPowerEnergy : SingletonRefObject, IAPowerEnergy
    {
        private readonly ISupportGetInterfaceX _resultEngine;
        private IEnergyMonitor _energyMonitor;
        /// <summary>
        /// These tables translate client enums to core enums. CalibrateFrame looks them up by key,
        /// so a client value with no entry throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<AutomationPwrEngyUnitBase, EnergyUnitBase> _bases = new Dictionary<AutomationPwrEngyUnitBase, EnergyUnitBase>();
        private readonly Dictionary<AutomationPwrEngyUnitQuantifier, EnergyUnitQuantifier> _quants = new Dictionary<AutomationPwrEngyUnitQuantifier, EnergyUnitQuantifier>();

        public AutomationPowerEnergy(ICoreLogicTrunk Trunk)
        {
            _resultEngine = Trunk.GetInterfaceX(nameof(ResultEngineInterfaces.RESULT_ENGINE)) as ISupportGetInterfaceX;
            if (_resultEngine == null)
            {
                throw new AutomationCoreCorruptionException(nameof(ResultEngineInterfaces.RESULT_ENGINE));
            }
            // NONE, JOULES and WATTS each get an entry. JOULES maps to Energy and WATTS to Power,
            // the reverse of the mapping AutomationFrame.EnergyUnitsBase uses.
            _bases[AutomationPwrEngyUnitBase.NONE] = EnergyUnitBase.None;
            _bases[AutomationPwrEngyUnitBase.JOULES] = EnergyUnitBase.Energy;
            _bases[AutomationPwrEngyUnitBase.WATTS] = EnergyUnitBase.Power;

            // The entries cover every quantifier that AutomationFrame.EnergyUnitsQuantifier can
            // report, plus NONE, so a quantifier read from a frame can be passed back in without a
            // lookup failure.
            _quants[AutomationPwrEngyUnitQuantifier.NONE] = EnergyUnitQuantifier.None;
            _quants[AutomationPwrEngyUnitQuantifier.MEGA] = EnergyUnitQuantifier.Mega;
            _quants[AutomationPwrEngyUnitQuantifier.KILO] = EnergyUnitQuantifier.Kilo;
            _quants[AutomationPwrEngyUnitQuantifier.MICRO] = EnergyUnitQuantifier.Micro;
            _quants[AutomationPwrEngyUnitQuantifier.MILLI] = EnergyUnitQuantifier.Milli;
            _quants[AutomationPwrEngyUnitQuantifier.NANO] = EnergyUnitQuantifier.Nano;
            _quants[AutomationPwrEngyUnitQuantifier.PICO] = EnergyUnitQuantifier.Pico;
        }

        public void RemoveCalibration()
        {
            // Setting NONE makes AutomationFrame.IsFrameCalibrated false and its calibrated data
            // all zeros.
            EnergyMonitor.Source = EnergySource.NONE;
        }

        /// <summary>
        /// With no quantifier, the value is taken in base units (joules or watts).
        /// </summary>
        public void CalibrateFrame(double inputValue, AutomationPwrEngyUnitBase b) { CalibrateFrame(inputValue, b, AutomationPwrEngyUnitQuantifier.NONE); }

        /// <summary>
        /// For example, CalibrateFrame(5, WATTS, MILLI) passes 5, Power and Milli to the energy
        /// monitor. Both dictionary lookups run only after the NONE and zero check, so an ignored
        /// call never throws KeyNotFoundException.
        /// </summary>
        public void CalibrateFrame(double inputValue, AutomationPwrEngyUnitBase b, AutomationPwrEngyUnitQuantifier q)
        {
            // A NONE unit or a zero value is silently ignored and leaves the existing calibration
            // unchanged.
            if (b != AutomationPwrEngyUnitBase.NONE && inputValue != 0)
            {
                EnergyMonitor.SetUserSettings(inputValue, _bases[b], _quants[q]);
            }
        }

        /// <summary>
        /// A successful lookup is cached for later calls. A failed lookup throws and leaves the
        /// field null, so the next access tries the lookup again.
        /// </summary>
        private IEnergyMonitor EnergyMonitor
        {
            get
            {
                if (_energyMonitor == null)
                {
                    _energyMonitor = _resultEngine.GetInterfaceX(ResultEngineInterfaces.ENERGY_MONITOR.ToString()) as IEnergyMonitor;
                    if (_energyMonitor == null)
                    {
                        throw new AutomationCoreCorruptionException(ResultEngineInterfaces.ENERGY_MONITOR.ToString());
                    }
                }
                return _energyMonitor;
            }
        }
    }
}
