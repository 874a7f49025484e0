/*
 * Turns the router's three temperature events into observables of doubles. Each subscription
 * attaches its own handler, and disposing that subscription removes the handler, so no handler
 * stays attached once all subscribers leave. Handlers read the value from the event sender, not
 * from stored state.
 */
using System;
using System.Reactive.Linq;
using BeamWatch.Interfaces;
using BeamWatch.Shared.Routers;
using Fenreria.Interfaces.Events;

namespace BeamWatch.Source.Quabevel.UI
{
    public static class TemperatureRouterExtensions
    {
        public static IObservable<double> ObserveMinTemperatureChange(this BeamWatchTemperatureRouter router)
        {
            return Observable.Create<double>(obs =>
            {
                // The sender must be an IBeamWatchCameraTemperature; any other sender makes the
                // cast throw InvalidCastException while the event is being raised.
                Void_Object handler = sender => obs.OnNext(((IBeamWatchCameraTemperature)sender).LowLimit);
                router.TemperatureMinLimitChange += handler;
                // The returned action runs on unsubscribe and detaches exactly this handler.
                return () => { router.TemperatureMinLimitChange -= handler; };
            });
        }

        public static IObservable<double> ObserveMaxTemperatureChange(this BeamWatchTemperatureRouter router)
        {
            return Observable.Create<double>(obs =>
            {
                Void_Object handler = sender => obs.OnNext(((IBeamWatchCameraTemperature)sender).HighLimit);
                router.TemperatureMaxLimitChange += handler;
                return () => { router.TemperatureMaxLimitChange -= handler; };
            });
        }

        public static IObservable<double> ObserveTemperatureChange(this BeamWatchTemperatureRouter router)
        {
            return Observable.Create<double>(obs =>
            {
                Void_Object handler = sender => obs.OnNext(((IBeamWatchCameraTemperature)sender).Temperature);
                router.TemperatureChange += handler;
                return () => { router.TemperatureChange -= handler; };
            });
        }
    }
}
