using System;
using System.Security.Cryptography;

namespace Fenreria.Automation
{
    /// <summary>
    /// Exposes a set of typed automation services, each fetched by a string key from the shared
    /// _clt object, and shuts down Instance when disposed.
    /// </summary>
    public class AutomatedBase : IDisposable
    {
        /// <summary>
        /// Source for every service property below; derived classes must assign it before any of
        /// those properties is read, or the getter throws NullReferenceException.
        /// </summary>
        protected IAutomationCLT _clt;

        /// <summary>
        /// Assigned only by this class or derived classes and may stay null, which Dispose
        /// tolerates.
        /// </summary>
        public IAutomationInstance Instance { get; protected set; }

        /// <summary>
        /// Each getter calls GetInterfaceX again on every read, with nothing cached here; the
        /// explicit cast throws InvalidCastException if the returned object is not of the named
        /// interface, while a null result passes through as null.
        /// </summary>
        public IASaveLoadSetup SaveLoadSetup { get { return (IASaveLoadSetup)_clt.GetInterfaceX("AUTOMATION_SAVELOAD_SETUP"); } }

        public IASaveLoadData SaveLoadData { get { return (IASaveLoadData)_clt.GetInterfaceX("AUTOMATION_SAVELOAD_DATA"); } }

        public IAExport Export { get { return (IAExport)_clt.GetInterfaceX("AUTOMATION_EXPORT"); } }

        public IADataSource DataSource { get { return (IADataSource)_clt.GetInterfaceX("AUTOMATION_DATA_SOURCE"); } }

        public IACalibration Calibration { get { return (IACalibration)_clt.GetInterfaceX("AUTOMATION_CALIBRATION"); } }

        public IAProcessor Processor { get { return (IAProcessor)_clt.GetInterfaceX("AUTOMATION_PROCESSOR"); } }

        public IAFrame ResultsPriorityFrame { get { return (IAFrame)_clt.GetInterfaceX("AUTOMATION_RESULTS_PRIORITY"); } }

        public IAAutoAperture AutoAperture { get { return (IAAutoAperture)_clt.GetInterfaceX("AUTOMATION_AUTO_APERTURE"); } }

        public IAFrameBuffer FrameBuffer { get { return (IAFrameBuffer)_clt.GetInterfaceX("AUTOMATION_FRAME_BUFFER"); } }

        public IACommenting Commenting { get { return (IACommenting)_clt.GetInterfaceX("AUTOMATION_COMMENTING"); } }

        public IADataSourceEGB EGB { get { return (IADataSourceEGB)_clt.GetInterfaceX("AUTOMATION_DATA_SOURCE_EGB"); } }

        public IAPowerEnergy PowerEnergy { get { return (IAPowerEnergy)_clt.GetInterfaceX("AUTOMATION_POWER_ENERGY"); } }

        public IADataSourceExternalTrigger ExternalTrigger { get { return (IADataSourceExternalTrigger)_clt.GetInterfaceX("AUTOMATION_DATA_SOURCE_EXTERNAL_TRIGGER"); } }

        public IADataSourceVideoTrigger VideoTrigger { get { return (IADataSourceVideoTrigger)_clt.GetInterfaceX("AUTOMATION_DATA_SOURCE_VIDEO_TRIGGER"); } }

        public IAManualAperture ManualAperture { get { return (IAManualAperture)_clt.GetInterfaceX("AUTOMATION_MANUAL_APERTURE"); } }

        public IAOpticalScale OpticalScale { get { return (IAOpticalScale)_clt.GetInterfaceX("AUTOMATION_OPTICAL_SCALE"); } }

        public IABloomingCorrection BloomingCorrection { get { return (IABloomingCorrection)_clt.GetInterfaceX("AUTOMATION_BLOOMING_CORRECTION"); } }

        /// <summary>
        /// With disposing false nothing is done, so Shutdown runs only through the public Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // Remoting and socket exceptions from Shutdown are swallowed so Dispose
                    // completes; any other exception type still propagates.
                    Instance?.Shutdown();
                }
                catch (System.Runtime.Remoting.RemotingException) { }
                catch (System.Net.Sockets.SocketException) { }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Tells the runtime not to run a finalizer for this object, since cleanup already
            // happened through Dispose(true).
            GC.SuppressFinalize(this);
        }
    }
}
