/*
 * Serves a data server's interface objects for Pleora hardware by name, building each one lazily
 * on its first request and caching it in the shared _interfaceDict before the base class answers.
 * A static constructor sets up native library loading once, before any instance exists. Logger
 * requests go through a logger factory with an empty fallback, and raw data source aliases are
 * redirected to one name. Disposal releases the raw data source first, then the objects this class
 * created, then the unlocker.
 */
using EvsaLix.Diagnostics;
using EvsaLix.Extensions;
using Fenreria.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Source.Pleora.API;

using Fenreria.TreePattern.Interfaces;
using System.Reflection;

namespace Fenreria.Source.Pleora
{
    public class PleoraCoreLogicTrunk : DataServerCoreLogicTrunk
    {
        /// <summary>
        /// Created with each instance and released last in Dispose.
        /// </summary>
        private readonly NorvaTor.UnlockingSampleClass _pleoraUnlocker = new NorvaTor.UnlockingSampleClass();

        /// <summary>
        /// Sets the DLL directory before resolving PvDotNet and NorvaTor, so their native
        /// dependencies can be found in the assembly's native directory.
        /// </summary>
        static PleoraCoreLogicTrunk()
        {
            Shared.NativeMethods.SetDllDirectory(typeof(PleoraCoreLogicTrunk).Assembly.GetNativeDirectory());
            Shared.NativeAssemblyResolver.Resolve("PvDotNet");
            Shared.NativeAssemblyResolver.Resolve("NorvaTor");
        }

        /// <summary>
        /// These fields hold the same objects stored in _interfaceDict, so Dispose can reach them
        /// directly; each stays null until its name is first requested.
        /// </summary>
        private PleoraSystem _system;
        private PleoraDevice _device;
        private PleoraSerialPortIPEngine _serialPort;
        private PleoraBufferFactory _bufferFactory;
        private PleoraStream _stream;

        public override object GetInterfaceX(string interfaceX)
        {
            if (interfaceX == "APP_LOGGER" || interfaceX == "IAppLogger")
            {
                // Asks this same method for the factory, which falls through to the base class; a
                // missing or non-factory result yields EmptyAppLogger. Loggers are not cached, so
                // each call builds a new one.
                var result = (GetInterfaceX("APP_LOGGER_FACTORY") as IAppLoggerFactory)?.CreateLogger("PleoraDataSource");
                if (result == null)
                {
                    result = new EmptyAppLogger();
                }
                return result;
            }

            // The data server's provider (014) asks for the raw data source, and captures through it, under
            // its own names; the camera plug-ins create it as RAW_DATA_SOURCE.
            if (interfaceX == RawDataSourceInterfaces.RawDataSource.ToString() || interfaceX == RawDataSourceInterfaces.RawCapture.ToString() || interfaceX == RawDataSourceInterfaces.IRawDataSource.ToString())
            {
                // All three aliases resolve to the single RAW_DATA_SOURCE entry and so share one
                // instance.
                return GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());
            }

            // An existing entry is never replaced, so each field keeps its first instance. The
            // enumerator is keyed by the requested name, so "ENUMERATOR" and then
            // "DEVICE_ENUMERATOR" create two separate enumerators.
            if (!_interfaceDict.ContainsKey(interfaceX))
            {

                if (interfaceX == "DEVICE_ENUMERATOR" || interfaceX == "ENUMERATOR" || interfaceX == nameof(RawDataSourceInterfaces.IRawDataSourceEnumerator))
                {
                    _interfaceDict[interfaceX] = new PleoraRawDataSourceEnumerator(this);
                }

                if (interfaceX == "SYSTEM")
                {
                    _system = new PleoraSystem();
                    _interfaceDict[interfaceX] = _system;
                }

                if (interfaceX == "DEVICE")
                {
                    _device = new PleoraDevice(this);
                    _interfaceDict[interfaceX] = _device;
                }

                if (interfaceX == "STREAM")
                {
                    _stream = new PleoraStream();
                    _interfaceDict[interfaceX] = _stream;
                }

                if (interfaceX == "BUFFER_FACTORY")
                {
                    _bufferFactory = new PleoraBufferFactory();
                    _interfaceDict[interfaceX] = _bufferFactory;
                }

                if (interfaceX == "SERIAL_PORT")
                {
                    _serialPort = new PleoraSerialPortIPEngine(this);
                    _interfaceDict[interfaceX] = _serialPort;
                }

                if (interfaceX == "DRIVER_CHECKER")
                {
                    _interfaceDict[interfaceX] = new PleoraInstaller();
                }

                if (interfaceX == "IP_CONFIGURATOR")
                {
                    // The nested logger request returns before reaching the dictionary, so it
                    // cannot re-enter this creation step.
                    _interfaceDict[interfaceX] = new PleoraIPConfigurator(this, GetInterfaceX("IAppLogger") as IAppLogger);
                }

            }

            // The base class produces the returned value for every name, including entries just
            // stored.
            return base.GetInterfaceX(interfaceX);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The raw data source disconnects (its Dispose) while the device it stops is still open.
                (_interfaceDict.TryGetValue(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString(), out var source) ? source : null).TryDispose();
                // Runs after the raw data source is released, so the device is still open while
                // that source stops it.
                _system?.Dispose();
                _device?.Dispose();
                _stream?.Dispose();
                _serialPort?.Dispose();
                _bufferFactory?.Dispose();
                _pleoraUnlocker.TryDispose();
            }

            base.Dispose(disposing);
        }
    }
}
