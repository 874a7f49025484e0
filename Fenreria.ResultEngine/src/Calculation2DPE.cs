/*
 * Gives two-dimensional calculations the same energy-monitor multiplier flow: the monitor is
 * fetched from the engine during InitializeDependentResults, its events mark the calculation not
 * current, and Calculate caches the factor.
 */
using Fenreria.Interfaces;
using Fenreria.Interfaces.Frame;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using System;

namespace Fenreria.ResultEngine
{
    public abstract class Calculation2DPE : Calculation2D
    {
        private readonly EnergyMonitorChangeRouter _peRouter = new();
        private IEnergyMonitor _peMonitor;
        private double _multiplierPe;

        public override void InitializeDependentResults()
        {
            base.InitializeDependentResults();
            _peMonitor = _engine.GetInterfaceX(ResultEngineInterfaces.ENERGY_MONITOR.ToString()) as IEnergyMonitor;
            // A missing monitor or a refused registration throws, which aborts SetPartitionName as
            // well.
            if (_peMonitor == null)
                throw new InvalidOperationException("PETranslator is unable to register for Power Energy changes");
            _peRouter.PowerEnergyChange += sender => { _upToDate = false; };
            _peRouter.StateChange += sender => { _upToDate = false; };
            if (_peMonitor.AddCallback(_peRouter) == false)
                throw new InvalidOperationException("PETranslator is unable to register for Power Energy changes");
        }

        public override void Calculate()
        {
            // A pyroelectric source gives 1.0 whatever Multiplier the monitor reports.
            _multiplierPe = _peMonitor.Source == EnergySource.PYROELECTRIC ? 1.0f : _peMonitor.Multiplier;
        }

        /// <summary>
        /// Stays zero until base Calculate has run at least once.
        /// </summary>
        protected double MultiplierPE
        {
            get => _multiplierPe;
        }
    }
}
