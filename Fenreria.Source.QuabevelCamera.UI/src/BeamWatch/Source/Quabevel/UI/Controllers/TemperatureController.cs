/*
 * Adapts a camera temperature object to ITemperatureController. The three properties read the
 * camera directly, the setters write its limits, and the change streams come from a router that is
 * registered as the camera's callback. The constructor attaches the router and Dispose detaches
 * it, so the streams deliver live updates only between those two calls.
 */
using System;
using System.Reactive.Linq;
using BeamWatch.Interfaces;
using BeamWatch.Shared.Routers;
using EvsaLix.Extensions;

namespace BeamWatch.Source.Quabevel.UI.Controllers
{
    public class TemperatureController : DisposableBase, ITemperatureController
    {
        private IBeamWatchCameraTemperature _cameraTemperature;
        /// <summary>
        /// Receives the camera's callbacks; the observables built in the constructor subscribe to
        /// its events.
        /// </summary>
        readonly BeamWatchTemperatureRouter _temperatureRouter = new BeamWatchTemperatureRouter("temperatureRouter");

        public TemperatureController(IBeamWatchCameraTemperature cameraTemperature)
        {
            if (cameraTemperature == null)
            {
                throw new ArgumentNullException(nameof(cameraTemperature));
            }

            _cameraTemperature = cameraTemperature;
            // StartWith reads the camera once, here, so each subscriber first gets this
            // constructor-time value and then every router update.
            TemperatureChange = _temperatureRouter.ObserveTemperatureChange().StartWith(_cameraTemperature.Temperature);
            MinTemperatureChange = _temperatureRouter.ObserveMinTemperatureChange().StartWith(_cameraTemperature.LowLimit);
            MaxTemperatureChange = _temperatureRouter.ObserveMaxTemperatureChange().StartWith(_cameraTemperature.HighLimit);

            _cameraTemperature.AddCallback(_temperatureRouter);
        }

        public double MinTemperature => _cameraTemperature.LowLimit;
        public double MaxTemperature => _cameraTemperature.HighLimit;
        public double Temperature => _cameraTemperature.Temperature;

        public void SetMinTemperature(double temperature)
        {
            _cameraTemperature.LowLimit = temperature;
        }

        public void SetMaxTemperature(double temperature)
        {
            _cameraTemperature.HighLimit = temperature;
        }

        public IObservable<double> TemperatureChange { get; }
        public IObservable<double> MinTemperatureChange { get; }
        public IObservable<double> MaxTemperatureChange { get; }

        /// <summary>
        /// Removing the callback stops the router from getting any further camera events.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _cameraTemperature.RemoveCallback(_temperatureRouter);
            base.Dispose(disposing);
        }
    }
}
