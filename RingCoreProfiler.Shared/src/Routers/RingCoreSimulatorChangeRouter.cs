/*
 * Relays simulator notifications for intensity, noise and noise type. Each Changed method
 * re-raises its matching event with the caller's sender and skips the call when nothing is
 * subscribed.
 */
using RingCoreProfiler.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern.Interfaces;
using System;

namespace RingCoreProfiler.Shared.Routers
{
    public class RingCoreSimulatorChangeRouter : IRingCoreSimulatorChange
    {
        public event Void_Object IntensityChange;
        public event Void_Object NoiseChange;
        public event Void_Object NoiseTypeChange;
        public void IntensityChanged(object sender)
        {
            IntensityChange?.Invoke(sender);
        }

        public void NoiseChanged(object sender)
        {
            NoiseChange?.Invoke(sender);
        }

        public void NoiseTypeChanged(object sender)
        {
            NoiseTypeChange?.Invoke(sender);
        }
        /// <summary>
        /// Set once at construction, so the key is fixed for this instance and differs across
        /// instances.
        /// </summary>
        public string UniqueKey { get; } = Guid.NewGuid().ToString();
    }
}
