/*
 * Keeps Intensity, Noise and SelectedNoiseDistribution in two-way sync with an IRingCoreSimulator.
 * For each property, a router event is turned into an observable. It starts with the simulator
 * itself, so the current value is read at once, and its values set the property. A second pipeline
 * watches the property, drops values already equal to the simulator's, and writes the rest back on
 * the task scheduler. The constructor wires these pipelines before it registers the router with
 * the simulator.
 */
using EvsaLix.UI.ViewModels;
using RingCoreProfiler.Interfaces.DataSource;
using System.Reactive.Linq;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.Events;
using RingCoreProfiler.Shared.Routers;
using EvsaLix.UI;
using Fenreria.Interfaces.BeamMaker;
using System.Linq;
using ReactiveUI;

namespace RingCoreProfiler.Source.BeamMaker.UI.ViewModels
{
    public class BeamMakerViewModel : ViewModelBase, IDisposable
    {
        private readonly IRingCoreSimulator _simulator;
        private double _intensity;
        private double _noise;
        private OptionDescriptor<NoiseDistribution> _selectedNoiseDistribution;

        public BeamMakerViewModel(IRingCoreSimulator simulator)
        {
            _simulator = simulator ?? throw new ArgumentNullException(nameof(IRingCoreSimulator));

            // A new router per view model; its events feed every pipeline below.
            var ringcoreChangeRouter = new RingCoreSimulatorChangeRouter();

            // The hooks attach their handlers to the router before AddCallback and EventRefresh
            // receive it.
            HookIntoIntensity(ringcoreChangeRouter);
            HookIntoNoise(ringcoreChangeRouter);

            _simulator.AddCallback(ringcoreChangeRouter);
            _simulator.EventRefresh(ringcoreChangeRouter);
        }
        public IReadOnlyList<OptionDescriptor<NoiseDistribution>> NoiseDistributions { get; private set; }
        private void HookIntoIntensity(RingCoreSimulatorChangeRouter router)
        {

            // Each router payload is cast to IRingCoreSimulator, so the handler expects the event
            // argument to be the simulator.
            ObserveIntensityXChanging(router)
               .StartWith(_simulator)
               .Subscribe(
               cs =>
               {
                   // The simulator keeps a fraction and the view shows a percentage: 0.25 shows as
                   // 25. A null intensity shows as 0.
                   Intensity = (cs as IRingCoreSimulator).Intensity * 100 ?? 0;
               }).DisposeWith(this);


            // The filter stops echoes. After a read of 0.25, Intensity is 25 and 25 != 25 is
            // false, so nothing is written. A user value of 40 is written as 0.4.
            this.WhenAnyValue(x => x.Intensity).Where(x => x != _simulator.Intensity * 100).ObserveOnTaskScheduler().Subscribe((x) =>
            {
                _simulator.Intensity = Intensity / 100;
            });

        }
        private void HookIntoNoise(RingCoreSimulatorChangeRouter router)
        {
            Observable
              .Create<object>(
                obs =>
                {
                    // Each subscriber gets its own handler on NoiseChange, and disposing the
                    // subscription removes it.
                    Fenreria.Interfaces.Events.Void_Object handler = obs.OnNext;
                    router.NoiseChange += handler;
                    return () => { router.NoiseChange -= handler; };
                })
                .StartWith(_simulator)
                .Subscribe(
                cs =>
                {
                    Noise = (cs as IRingCoreSimulator).Noise ?? 0;
                }).DisposeWith(this);


            // Noise is not scaled, so the comparison and the write use the raw simulator value.
            this.WhenAnyValue(x => x.Noise)
               .Where(x => x != _simulator.Noise)
               .ObserveOnTaskScheduler()
               .Subscribe((x) =>
               {
                   _simulator.Noise = Noise;
               });

            // This must be assigned before the subscription below, because its StartWith value is
            // looked up in the list straight away.
            NoiseDistributions = new List<OptionDescriptor<NoiseDistribution>>
        {
            new OptionDescriptor<NoiseDistribution>(NoiseDistribution.None, "None", null),
            new OptionDescriptor<NoiseDistribution>(NoiseDistribution.Gaussian, "Gaussian", null)
        };

            Observable
           .Create<object>(
             obs =>
             {
                 Fenreria.Interfaces.Events.Void_Object handler = obs.OnNext;
                 router.NoiseTypeChange += handler;
                 return () => { router.NoiseTypeChange -= handler; };
             })
             .StartWith(_simulator)
             .Subscribe(
             dist =>
             {
                 // FirstOrDefault gives null when the simulator's NoiseType is not one of the two
                 // listed options.
                 this.SelectedNoiseDistribution = this.NoiseDistributions.FirstOrDefault(
                  d => d.Option == (dist as IRingCoreSimulator).NoiseType);
             }).DisposeWith(this);


            // Null selections are dropped before Select reads Option, so a null from the lookup
            // above never reaches the simulator.
            this.WhenAnyValue(x => x.SelectedNoiseDistribution)
               .Where(d => d != null)
               .Select(d => d.Option)
               .Where(o => o != _simulator.NoiseType)
               .ObserveOnTaskScheduler()
               .Subscribe(d =>
               {
                   _simulator.NoiseType = d;
               }).DisposeWith(this);
        }

        public OptionDescriptor<NoiseDistribution> SelectedNoiseDistribution
        {
            get => _selectedNoiseDistribution;
            set => this.UpdateProperty(ref _selectedNoiseDistribution, value);
        }

        public double Intensity
        {
            get
            {
                return _intensity;
            }
            set
            {
                // An equal value returns before UpdateProperty, so nothing is raised and
                // WhenAnyValue has no new value to forward.
                if (_intensity == value)
                {
                    return;
                }

                UpdateProperty(ref _intensity, value);
            }
        }

        public double Noise
        {
            get
            {
                return _noise;
            }
            set
            {
                if (_noise == value)
                {
                    return;
                }

                UpdateProperty(ref _noise, value);
            }
        }

        /// <summary>
        /// A cold observable: each subscription adds its own IntensityChange handler and removes it
        /// when disposed.
        /// </summary>
        private static IObservable<object> ObserveIntensityXChanging(RingCoreSimulatorChangeRouter router)
        {
            return Observable.Create<object>(
              obs =>
              {
                  Fenreria.Interfaces.Events.Void_Object handler = obs.OnNext;
                  router.IntensityChange += handler;
                  return () => { router.IntensityChange -= handler; };
              });
        }
    }
}
