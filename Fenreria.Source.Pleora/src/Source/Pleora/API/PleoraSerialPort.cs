/*
 * Wraps a PvDeviceSerialPort for stream-style serial I/O on the device that the trunk supplies
 * under "DEVICE". Open must succeed before Write or Read do anything. Each SDK operation is
 * bracketed by SerialMutex.Wait and Release. A PvException closes the port, so later calls see it
 * as closed until it is reopened.
 */
using System;
using PvDotNet;
using Fenreria.Interfaces.Pleora;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Pleora.API
{
    public sealed partial class PleoraSerialPort : IPleoraSerialPort
    {
        #region Private Data Members

        /// <summary>
        /// Serial port for GigESerialPort
        /// </summary>
        private PvDeviceSerialPort _port;

        /// <summary>
        /// Core logic trunk that supplies the device
        /// </summary>
        private readonly ICoreLogicTrunk _trunk;

        /// <summary>
        /// A null trunk throws at once. The port is created closed, and Open binds it to whichever
        /// device the trunk holds at that moment.
        /// </summary>
        public PleoraSerialPort(ICoreLogicTrunk trunk)

        {
            // Acquire the FEN context here.  It's highly possible
            // we haven't even been initialized at this point, so don't
            // check whether an owner is properly set.
            _trunk = trunk ?? throw new InvalidOperationException("PleoraSerialPort needs a CLT to operate");
            _port = new PvDeviceSerialPort();
        }

        #endregion Private Data Members

        #region IPleoraSerialPort Members

        public UInt32 SetRxBufferSize
        {
            set
            {
                // Setting the size while the port is closed is ignored. An unchanged value is not
                // written again.
                if (_port.IsOpened)
                    if (_port.RxBufferSize != value)
                        _port.RxBufferSize = value;
            }
            get => _port.RxBufferSize;
        }

        public bool Open(PleoraDeviceSerial pvDeviceSerial)
        {
            // Lots of assumptions here.
            PleoraDevice dev = (PleoraDevice)_trunk.GetInterfaceX("DEVICE");
            // Returns false without touching the port when the trunk has no device or the device
            // is not connected.
            if (dev == null)
                return false;

            if (!dev.Connected)
                return false;

            var exOccurred = false;
            SerialMutex.Wait();
            try
            {
                // The enum cast keeps only the numeric value. For example, DEV_INTERNAL_CAMERA
                // passes 4, the same value as Bulk2.
                _port.Open(dev.Device, (PvDeviceSerial)pvDeviceSerial);
                return _port.IsOpened;
            }
            catch (PvException)
            {
                exOccurred = true;
                return false;
            }
            finally
            {
                SerialMutex.Release();

                // Close runs only after SerialMutex has been released, because Close waits on
                // SerialMutex itself.
                if (exOccurred)
                    Close();
            }
        }

        public void Close()
        {
            // Closing an already closed port does nothing. Errors from the SDK close are
            // swallowed, so Close never throws a PvException.
            if (!_port.IsOpened)
                return;
            SerialMutex.Wait();
            try
            {
                _port.Close();
            }
            catch (PvException)
            {
            }
            finally
            {
                SerialMutex.Release();
            }
        }

        public bool Write(byte[] bytes)
        {
            if (!_port.IsOpened) return false;
            var exOccurred = false;
            SerialMutex.Wait();
            try
            {
                // Unread received bytes are discarded before every write, so the next Read returns
                // only data that arrived after this write.
                _port.FlushRxBuffer();
                _port.Write(bytes);
            }
            catch (PvException)
            {
                exOccurred = true;
                return false;
            }
            finally
            {
                SerialMutex.Release();
                if (exOccurred)
                    Close();
            }
            // True means both the flush and the write completed without a PvException.
            return true;
        }

        public byte[] Read(uint timeout = 5000)
        {
            if (!_port.IsOpened)
                return null;
            // Stays null when the port is closed or the SDK read throws. In the throwing case the
            // port is also closed.
            byte[] retVal = null;
            var exOccurred = false;
            SerialMutex.Wait();
            try
            {
                retVal = _port.Read(timeout);
            }
            catch (PvException)
            {
                exOccurred = true;
            }
            finally
            {
                SerialMutex.Release();

                if (exOccurred)
                    Close();
            }
            return retVal;
        }

        public void Dispose()
        {
            // Exceptions from disposal are swallowed, and the port reference is cleared
            // afterwards.
            try
            {
                _port?.Dispose();
                _port = null;
            }
            catch { }
        }

        #endregion IPleoraSerialPort Members
    }
}
