using Fenreria.Interfaces.RawDataSource;

namespace Fenreria.Interfaces.Talnezo
{
    /// <summary>
    /// The interface is for a raw capture of Talnezo cameras
    /// </summary>
    public interface ITalnezoRawCapture: IRawCapture
    {
        /// <summary>
        /// TRUE if the capture is running at the moment
        /// </summary>
        bool IsStreaming { get; }

        /// <summary>
        /// Stop the capture and wait until it is stopped
        /// </summary>
        void SynchronousStop();

        /// <summary>
        /// Start the capture and wait until it is started
        /// </summary>
        void SynchronousStart();
    }
}
