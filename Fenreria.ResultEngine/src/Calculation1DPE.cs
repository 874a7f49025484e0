/*
 * Gives one-dimensional calculations an energy-monitor multiplier: InitializeDependentResults, run
 * from SetPartitionName, finds the monitor through the engine and registers a router whose events
 * mark the calculation not current, and Calculate caches the multiplier for MultiplierPE.
 */
using Fenreria.Interfaces;
using Fenreria.Interfaces.Frame;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using System;

namespace Fenreria.ResultEngine
{
    public abstract class Calculation1DPE : Calculation1D
    {
        private readonly EnergyMonitorChangeRouter _peRouter = new();
        private IEnergyMonitor _peMonitor;
        private double _multiplierPe;

        public override void InitializeDependentResults()
        {
            base.InitializeDependentResults();
            _peMonitor = _engine.GetInterfaceX(ResultEngineInterfaces.ENERGY_MONITOR.ToString()) as IEnergyMonitor;
            if (_peMonitor == null)
                throw new InvalidOperationException("PETranslator is unable to register for Power Energy changes");
            // Changes only clear the up-to-date flag; the multiplier itself refreshes at the next
            // Calculate.
            _peRouter.PowerEnergyChange += sender => { _upToDate = false; };
            _peRouter.StateChange += sender => { _upToDate = false; };
            if (_peMonitor.AddCallback(_peRouter) == false)
                throw new InvalidOperationException("PETranslator is unable to register for Power Energy changes");
        }

        public override void Calculate()
        {
            // Pyroelectric sources give 1.0, others the monitor's Multiplier; overrides must call
            // base first, or MultiplierPE stays 0.
            _multiplierPe = _peMonitor.Source == EnergySource.PYROELECTRIC ? 1.0f : _peMonitor.Multiplier;
        }

        protected double MultiplierPE {
            get => _multiplierPe;
        }
    }
}
