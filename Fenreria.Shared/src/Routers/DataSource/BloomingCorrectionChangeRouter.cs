/*
 * Relays blooming correction notices: EnableChanged, IsAvailableChanged and WaveLengthChanged each
 * raise the like-named event with the caller's sender and do nothing when no handler is attached.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared.Routers.DataSource
{
    public class BloomingCorrectionChangeRouter : IBloomingCorrectionChange
    {
        public event Void_Object EnableChange;

        public event Void_Object IsAvailableChange;

        public event Void_Object WaveLengthChange;

        /// <summary>
        /// Set once per instance from a new Guid; it never changes afterwards.
        /// </summary>
        public string UniqueKey { get; } = System.Guid.NewGuid().ToString();

        public void EnableChanged(object sender)
        {
            EnableChange?.Invoke(sender);
        }

        public void IsAvailableChanged(object sender)
        {
            IsAvailableChange?.Invoke(sender);
        }

        public void WaveLengthChanged(object sender)
        {
            WaveLengthChange?.Invoke(sender);
        }
    }
}
