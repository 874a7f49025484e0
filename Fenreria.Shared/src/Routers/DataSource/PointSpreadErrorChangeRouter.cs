/*
 * Relays point spread notices. ErrorOccurred raises PSErrorOccurred and AvailabilityChanged raises
 * AvailabiliytChanged, each passing the sender on; both skip the call when no handler is attached.
 * The class also derives from SingletonRefObject.
 */
using Fenreria.TreePattern;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared.Routers.DataSource
{
    public class PointSpreadErrorChangeRouter : SingletonRefObject, IPointSpreadErrorChange
    {
        /// <inheritdoc />
        public event Void_Object PSErrorOccurred;

        /// <inheritdoc />
        public event Void_Object AvailabiliytChanged;

        /// <inheritdoc />
        public void ErrorOccurred(object sender)
        {
            PSErrorOccurred?.Invoke(sender);
        }

        /// <inheritdoc />
        public void AvailabilityChanged(object sender)
        {
            // The event spelling differs from this method's name; subscribers must attach to
            // AvailabiliytChanged to hear it.
            AvailabiliytChanged?.Invoke(sender);
        }
        public string UniqueKey { get; } = System.Guid.NewGuid().ToString();
    }
}
