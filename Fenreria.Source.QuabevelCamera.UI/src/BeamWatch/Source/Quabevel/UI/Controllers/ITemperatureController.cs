/*
 * Contract for reading a camera's current temperature and its low and high limits, writing both
 * limits, and observing changes to all three values.
 */
using System;

namespace BeamWatch.Source.Quabevel.UI.Controllers
{
    public interface ITemperatureController
    {
        double MinTemperature { get; }
        double MaxTemperature { get; }
        double Temperature { get; }
        void SetMinTemperature(double temperature);
        void SetMaxTemperature(double temperature);
        IObservable<double> TemperatureChange { get; }
        IObservable<double> MinTemperatureChange { get; }
        IObservable<double> MaxTemperatureChange { get; }
    }
}
