/*
 * CCCProvider loads a raw data source from an assembly, connects it for consumers and pulls frames
 * from its capture interface. On first Connect, LoadDataSource loads the trunk object from the
 * assembly named in the info and registers shared services on it; the trunk's raw data source
 * interface is then connected to that info. PostConnect fetches the capture interface.
 * StartWritingFrames hands it the shared buffers and starts it, and WriteFrame polls it for frames
 * until stopped. When Disconnect leaves no sponsors, the data source is disconnected and the
 * provider shuts itself down and disposes.
 */
namespace Fenreria.DataServer
{
    #region References

    using EvsaLix.Application;
    using EvsaLix.Extensions;
    using Fenreria.Interfaces;
    using Fenreria.Interfaces.DataServer;
    using Fenreria.Interfaces.DataSource;
    using Fenreria.Interfaces.RawDataSource;
    using Fenreria.Shared;
    using Fenreria.TreePattern.Interfaces;
    using System;
    using System.IO;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Runtime.Remoting;

    #endregion References

    public class CCCProvider : ProviderBase
    {
        #region Fields

        /// <summary>
        /// Gate for WriteFrame. It is set true in StartWritingFrames and cleared first in
        /// StopWritingFrames.
        /// </summary>
        private bool _allowWriting;
        /// <summary>
        /// Null until PostConnect finds a trunk that exposes an IRawCapture; the start, stop and
        /// write steps skip capture work while it is null.
        /// </summary>
        private IRawCapture _capture;

        #endregion Fields

        #region Constructors

        public CCCProvider()
        {
        }

        public CCCProvider(System.Threading.ManualResetEventSlim shutDownNotification)
            : base(shutDownNotification)
        {
        }

        #endregion Constructors

        #region Methods

        public override void Connect(IConsumer consumer, IDSInfo info)
        {
            PreConnect(consumer, info);

            try
            {
                // The trunk is loaded once and reused, so later consumers only repeat the source
                // Connect below.
                if (_rawDataSourceTrunk == null)
                {
                    Logger?.Information("Connecting to data source {DataSource}", info);
                    // If no attribute yields a trunk, this is null and the next call throws, which
                    // the catch block below handles like any other failure.
                    _rawDataSourceTrunk = LoadDataSource(info.FileName);
                }

                // A trunk without a raw data source interface is accepted without any connect
                // attempt or error.
                if (_rawDataSourceTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) is IRawDataSource source)
                {
                    if (!source.Connect(info))
                    {
                        throw new ArgumentException("Data source connection to the requested serial number failed!");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger?.Error(ex, "Failed to connect consumer");
                // Clearing the key, info and trunk makes a later Connect reload the assembly from
                // scratch instead of reusing a half-connected source.
                _uniqueKey = string.Empty;
                _dataSourceInfo = null;
                _rawDataSourceTrunk = null;
                throw;
            }

            // PostConnect runs only when data source info is still set after PreConnect and the
            // connect steps.
            if (_dataSourceInfo != null)
            {
                PostConnect(consumer);
            }
        }

        public override void Disconnect(IConsumer consumer, bool stopSendingToConsumer)
        {
            string consumerId;
            // Reading the key of a remote consumer can fail once it is gone; the fallback id is
            // used only for the log line.
            try
            {
                consumerId = consumer.UniqueKey;
            }
            catch (Exception ex) when (ex is RemotingException or SocketException)
            {
                consumerId = "unknown";
            }

            Logger?.Debug("Disconnecting consumer with id {ConsumerId} from provider with id {ProviderId}", consumerId, UniqueKey);
            base.Disconnect(consumer, stopSendingToConsumer);
            Logger?.Debug("Provider with id {ProviderID} has {Count} sponsors remaining", UniqueKey, _sponsors.Count);
            // Only when base.Disconnect has removed the last sponsor is the shared data source
            // torn down.
            if (_sponsors.Count <= 0)
            {
                Logger?.Debug("No sponsors remaining, will disconnect data source");
                // A failing source disconnect is logged only, so ShutDown and Dispose still run.
                try
                {
                    if (RawDataSourceTrunk?.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) is IRawDataSource source)
                    {
                        source.Disconnect();
                    }
                }
                catch (System.Exception ex)
                {
                    Logger?.Error(ex, "Failed to disconnect data source");
                }

                ShutDown();
                Dispose();
            }
        }

        protected override void PostConnect(IConsumer consumer)
        {
            base.PostConnect(consumer);
            if (RawDataSourceTrunk != null)
            {
                // An as-cast, so a trunk without a matching capture object leaves _capture null
                // and frame capture is skipped.
                _capture = RawDataSourceTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_CAPTURE.ToString()) as IRawCapture;
            }
        }

        protected override void ResetAllMembers()
        {
            base.ResetAllMembers();
            if (_rawDataSourceTrunk != null)
            {
                // The frame format callback is removed before disposal so the trunk holds no
                // reference back to this provider.
                _rawDataSourceTrunk.RemoveCallback(_frameFormatCallback);
                (_rawDataSourceTrunk as IDisposable)?.Dispose();
            }

            // Cleared even when the trunk was already null, so the next Connect loads a fresh
            // trunk.
            _rawDataSourceTrunk = null;
        }

        protected override void StartWritingFrames()
        {
            if (_capture != null)
            {
                // Buffers are handed over before Start; the minimum queue size is read from the
                // capture afterwards.
                _capture.SetSharedBuffers(_sharedBuffers);
                _capture.Start();
                _minQueueSize = _capture.MinBuffersRequired;
            }

            // Set before the base call, so WriteFrame sees writing allowed from its first pass.
            _allowWriting = true;
            base.StartWritingFrames();
        }

        protected override void StopWritingFrames()
        {
            try
            {
                // Cleared before the capture stops, so WriteFrame stops accepting reads while Stop
                // runs.
                _allowWriting = false;
                _capture?.Stop();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to stop capture when stopping frame write thread");
            }
            finally
            {
                // The base stop runs even if stopping the capture throws.
                base.StopWritingFrames();
            }
        }

        protected override void UnlockCaptureBuffer(uint nextbuffer)
        {
            // Returns the buffer with the given index to the capture for reuse.
            _capture.UnlockBuffer(nextbuffer);
        }

        protected override void WriteFrame(IRawFrame f)
        {
            if (_capture != null)
            {
                // Busy loop: it keeps calling Read until a read succeeds while writing is allowed,
                // or the writing thread stops. With no capture it returns at once.
                while (_writingThread.IsRunning)
                {
                    if (_allowWriting && _capture.Read(ref f))
                    {
                        // The second check means a read that finishes after writing was disabled
                        // does not end the loop; it spins until the thread stops.
                        if (_allowWriting)
                        {
                            break;
                        }
                    }
                }
            }
        }

        private ICoreLogicTrunk LoadDataSource(string assemblyName)
        {
            string runningDirectory;
            try
            {
                // Any failure to find the entry assembly's directory falls back to the current
                // relative directory.
                runningDirectory = Assembly.GetEntryAssembly().GetRunningDirectory();
            }
            catch
            {
                runningDirectory = @"./";
            }

            ICoreLogicTrunk result = null;
            // Path.Combine returns assemblyName unchanged when it is already an absolute path.
            var assemblyPath = Path.Combine(runningDirectory, assemblyName);
            // Load failures are not caught here; they reach the catch block in Connect.
            var assembly = Assembly.LoadFrom(assemblyPath);
            // Attributes are tried in order. The first ObjectName that creates an ICoreLogicTrunk
            // gets the logger factory, application info and EGB server registered, and ends the
            // loop. If none does, null is returned.
            foreach (var att in assembly.GetCustomAttributes<NamedObjectAttribute>())
            {
                try
                {
                    result = assembly.CreateInstance(att.ObjectName) as ICoreLogicTrunk;
                    if (result == null)
                    {
                        continue;
                    }

                    result.AddInterfaceX("IAppLoggerFactory", LoggerFactory);
                    result.AddInterfaceX(Fenreria.Interfaces.Applications.ApplicationInterfaces.APPLICATION_INFO.ToString(), new RemotableApplicationInfo(EvsaLixApplication.FindApplicationInfo()));
                    result.AddInterfaceX(RawDataSourceInterfaces.EGB_SERVER.ToString(), new EGBServer());
                    break;
                }
                catch (Exception ex)
                {
                    Logger?.Error(ex, "Failed to load the data source from {DataSourceAssembly}", assemblyPath);
                }
            }

            return result;
        }

        /// <inheritdoc cref="Provider.Dispose()" />
        /// <remarks>
        /// Do not implement a finalizer in derived classes.
        /// </remarks>
        protected override void Dispose(bool disposing)
        {
            // The base class is disposed first, then the trunk, which is only disposed when called
            // from Dispose rather than a finalizer.
            base.Dispose(disposing);
            if (disposing)
            {
                _rawDataSourceTrunk?.TryDispose();
            }
        }

        #endregion Methods
    }
}
