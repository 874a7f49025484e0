/*
 * Implements an addressed register protocol over the device's serial channel. Each Read or Write
 * opens the port (Serial0 on GEV devices, Bulk0 otherwise), flushes received bytes, sends a
 * command packet, exchanges data and closes the port again. Addresses below 0x10000 use a short
 * packet with a 16-bit address. Larger addresses use a 9-byte packet with a big-endian 32-bit
 * address and count. The byte-array and char overloads funnel into the IntPtr overloads, which
 * alone take SerialMutex and then lock this instance. SDK failures close the port and surface as
 * InvalidOperationException.
 */
using System;
using System.Runtime.InteropServices;
using PvDotNet;
using Fenreria.Interfaces.Pleora;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Pleora.API
{
    public sealed partial class PleoraSerialPortIPEngine : IPleoraSerialPortIPEngine
    {
        /// <summary>
        /// Serial port for GigESerialPort
        /// </summary>
        private PvDeviceSerialPort _port;
        /// <summary>
        /// Core logic trunk that supplies the device
        /// </summary>
        private ICoreLogicTrunk _trunk;
        /// <summary>
        /// The port object is created here but opened only inside each Read or Write. The device is
        /// fetched from the trunk on every call, so a device connected after construction is still
        /// found.
        /// </summary>
        public PleoraSerialPortIPEngine(ICoreLogicTrunk trunk)
        {
            // Acquire the FEN context here.  It's highly possible
            // we haven't even been initialized at this point, so don't
            // check whether an owner is properly set.
            if (trunk == null) throw new InvalidOperationException("PleoraSerialPort needs a CLT to operate");
            _trunk = trunk;
            _port = new PvDeviceSerialPort();
        }
        /// <summary>
        /// Serial write to a given address
        /// </summary>
        /// <param name="addr">The register to which to send the data</param>
        /// <param name="data">Not scalar, but an array really.  Can be calculated using AddrOfPinnedObject</param>
        /// <param name="count">The size of the data array (e.g. byte[]) to send</param>
        /// <returns></returns>
        public bool Write(UInt32 addr, IntPtr data, Int32 count)
        {
            // If device is not there... this needs to be boolean as well... well, it IS
            PleoraDevice dev = (PleoraDevice)_trunk.GetInterfaceX("DEVICE");
            // A missing or disconnected device is the only case that returns false. Every later
            // failure throws instead.
            if (dev == null) return false;
            if (!dev.Connected) return false;
            // SerialMutex is taken before the instance lock and released in the finally, so a
            // thrown InvalidOperationException never leaves the channel held; the wrapper
            // overloads take neither before calling here, so the order is the same as Read's.
            SerialMutex.Wait();
            try
            {
                // This should be locked, since the count variable is actually in the commands
                // if you know what I mean - and all the packets are really packets + count bytes..
                lock (this)
                {
                    byte[] cmd = null;
                    // Short form example: addr 0x1234 gives 'W', 0x12, 0x34 and then three zero
                    // bytes. The count is not part of this packet.
                    if (addr < 0x10000)
                    {
                        try
                        {
                            // Each call opens its own port session. A failed open closes the port
                            // before rethrowing, so the next call starts from a closed port.
                            _port.Open(dev.Device, dev.isPvDeviceGEV ? PvDeviceSerial.Serial0 : PvDeviceSerial.Bulk0);
                        }
                        catch (PvException ex)
                        {
                            _port.Close();
                            throw new InvalidOperationException(ex.Result.Description);
                        }
                        // Clear RX buffer
                        _port.FlushRxBuffer();
                        cmd = new byte[6];
                        cmd[0] = (byte)'W';
                        cmd[1] = (byte)((addr & 0xFF00) >> 8);
                        cmd[2] = (byte)(addr & 0x00FF);
                        cmd[3] = 0x00;
                        cmd[4] = 0x00;
                        cmd[5] = 0x00;
                    }
                    else
                    {
                        try
                        {
                            _port.Open(dev.Device, dev.isPvDeviceGEV ? PvDeviceSerial.Serial0 : PvDeviceSerial.Bulk0);
                        }
                        catch (PvException ex)
                        {
                            _port.Close();
                            throw new InvalidOperationException(ex.Result.Description);
                        }
                        // Clear RX buffer
                        _port.FlushRxBuffer();
                        // Long form example: addr 0x00012345 with count 4 gives 'w', 0x00, 0x01,
                        // 0x23, 0x45, 0x00, 0x00, 0x00, 0x04, most significant byte first.
                        cmd = new byte[9];
                        cmd[0] = (byte)'w';
                        cmd[1] = (byte)((addr & 0xFF000000) >> 24);
                        cmd[2] = (byte)((addr & 0x00FF0000) >> 16);
                        cmd[3] = (byte)((addr & 0x0000FF00) >> 8);
                        cmd[4] = (byte)(addr & 0x000000FF);
                        cmd[5] = (byte)((count & 0xFF000000) >> 24);
                        cmd[6] = (byte)((count & 0x00FF0000) >> 16);
                        cmd[7] = (byte)((count & 0x0000FF00) >> 8);
                        cmd[8] = (byte)(count & 0x000000FF);
                    }
                    // Send command packet
                    try
                    {
                        // The command packet and the payload are sent as two separate writes. The
                        // reply is read only after both have gone out.
                        _port.Write(cmd);
                    }
                    catch (PvException ex)
                    {
                        _port.Close();
                        throw new InvalidOperationException(ex.Result.Description);
                    }
                    // Send data
                    try
                    {
                        // Yuck.  Now we have to run a byte[] over the byte* coming in.
                        byte[] wdata = new byte[count];
                        // The port writes managed arrays only, so count bytes are copied from the
                        // unmanaged pointer. The pointer must address at least count readable
                        // bytes.
                        Marshal.Copy(data, wdata, 0, count);
                        UInt32 bytesWritten = _port.Write(wdata);
                        // A partial write is reported as an InvalidOperationException rather than
                        // a false return.
                        if (bytesWritten != count)
                        {
                            throw new InvalidOperationException("PleoraSerialPort::Write - bytesWritten does not match count");
                        }
                    }
                    catch (PvException ex)
                    {
                        _port.Close();
                        throw new InvalidOperationException(ex.Result.Description);
                    }
                    // Returns: ACK (0x06) if success
                    try
                    {
                        byte[] rdata;
                        // Waits up to 10000 for the reply. Any first byte other than ACK (0x06)
                        // closes the port and throws with the STATE_ERROR description.
                        rdata = _port.Read(10000);
                        if (rdata[0] != 0x06)
                        {
                            _port.Close();
                            PvResult res = new PvResult(PvResultCode.STATE_ERROR);
                            throw new InvalidOperationException(res.Description);
                        }
                        // The port is closed on success too, so every call leaves it closed for
                        // the next caller.
                        _port.Close();
                    }
                    catch (PvException ex)
                    {
                        _port.Close();
                        throw new InvalidOperationException(ex.Result.Description);
                    }
                }
            }
            finally
            {
                // Released in finally, so a thrown exception from inside the lock still frees the
                // channel.
                SerialMutex.Release();
            }
            return true;
        }
        public bool Write(UInt32 addr, byte[] data, Int32 count)
        {
            bool success = false;
            IPleoraDevice dev = (IPleoraDevice)_trunk.GetInterfaceX("DEVICE");
            if (dev == null) return success;
            if (!dev.Connected) return success;
            // Pins the array so its address stays fixed while the pointer overload copies from it.
            // The array must hold at least count bytes.
            GCHandle gch = GCHandle.Alloc(data, GCHandleType.Pinned);
            // The pointer overload takes SerialMutex and then the instance lock itself; locking this
            // here first would reverse that order against Read and deadlock both.
            success = this.Write(addr, gch.AddrOfPinnedObject(), count);
            gch.Free();
            return success;
        }
        public bool WriteChar(UInt32 addr, char ch)
        {
            bool success = false;
            IPleoraDevice dev = (IPleoraDevice)_trunk.GetInterfaceX("DEVICE");
            if (dev == null) return success;
            if (!dev.Connected) return success;
            // The char is truncated to its low byte. For example, 'A' (0x0041) sends 0x41, and
            // 0x263A sends 0x3A.
            byte[] data = new byte[1] { (byte)ch };
            success = this.Write(addr, data, 1);
            return success;
        }
        public bool Read(UInt32 addr, IntPtr data, Int32 count)
        {
            // Uses the same device checks, port selection and framing rules as the pointer Write
            // overload.
            PleoraDevice dev = (PleoraDevice)_trunk.GetInterfaceX("DEVICE");
            if (dev == null) return false;
            if (!dev.Connected) return false;
            SerialMutex.Wait();
            try
            {
                lock (this)
                {
                    byte[] cmd = null;
                    // Short read: 'R' plus a 16-bit address, 3 bytes in all. The reply is copied
                    // as is, with no ACK check or stripping.
                    if (addr < 0x10000)
                    {
                        try
                        {
                            _port.Open(dev.Device, dev.isPvDeviceGEV ? PvDeviceSerial.Serial0 : PvDeviceSerial.Bulk0);
                        }
                        catch (PvException ex)
                        {
                            _port.Close();
                            throw new InvalidOperationException(ex.Result.Description);
                        }
                        // Clear RX buffer
                        _port.FlushRxBuffer();
                        cmd = new byte[3];
                        cmd[0] = (byte)'R';
                        cmd[1] = (byte)((addr & 0xFF00) >> 8);
                        cmd[2] = (byte)(addr & 0x00FF);
                    }
                    else
                    {
                        try
                        {
                            _port.Open(dev.Device, dev.isPvDeviceGEV ? PvDeviceSerial.Serial0 : PvDeviceSerial.Bulk0);
                        }
                        catch (PvException ex)
                        {
                            // A failure while closing is ignored here, so the open error is the
                            // one reported.
                            try
                            {
                                _port.Close();
                            }
                            catch { }
                            throw new InvalidOperationException(ex.Result.Description);
                        }
                        // Clear RX buffer
                        _port.FlushRxBuffer();
                        // Long read: 'r', the 32-bit address and the 32-bit count, laid out the
                        // same way as the long write packet.
                        cmd = new byte[9];
                        cmd[0] = (byte)'r';
                        cmd[1] = (byte)((addr & 0xFF000000) >> 24);
                        cmd[2] = (byte)((addr & 0x00FF0000) >> 16);
                        cmd[3] = (byte)((addr & 0x0000FF00) >> 8);
                        cmd[4] = (byte)(addr & 0x000000FF);
                        cmd[5] = (byte)((count & 0xFF000000) >> 24);
                        cmd[6] = (byte)((count & 0x00FF0000) >> 16);
                        cmd[7] = (byte)((count & 0x0000FF00) >> 8);
                        cmd[8] = (byte)(count & 0x000000FF);
                    }
                    try
                    {
                        _port.Write(cmd);
                    }
                    catch (PvException ex)
                    {
                        _port.Close();
                        throw new InvalidOperationException(ex.Result.Description);
                    }
                    try
                    {
                        byte[] read;
                        // Waits up to 60000 for the first chunk, longer than the write's ACK wait.
                        read = _port.Read(60000);
                        Int32 consumed;
                        if (addr >= 0x10000)
                        {
                            // Long-form replies must start with ACK, which is stripped before
                            // copying. For example, the reply 06 AA BB leaves AA BB, and a lone 06
                            // leaves an empty array.
                            if (read[0] != 0x06)
                            {
                                _port.Close();
                                PvResult res = new PvResult(PvResultCode.STATE_ERROR);
                                throw new InvalidOperationException(res.Description);
                            }
                            if (read.Length > 1)
                            {
                                byte[] another = new byte[read.Length - 1];
                                System.Buffer.BlockCopy(read, 1, another, 0, another.Length);
                                read = another;
                            }
                            else read = new byte[0];
                        }
                        // Clamps the copy to count, so surplus bytes are dropped. A negative count
                        // is treated as zero, so nothing is copied and the loop below is skipped.
                        Int32 toCopy = Math.Min(read.Length, Math.Max(count, 0));
                        if (toCopy > 0) Marshal.Copy(read, 0, data, toCopy);
                        consumed = toCopy;
                        // Keeps reading until count bytes have arrived. Example: with count 5 and
                        // 3 data bytes after the ACK, consumed becomes 3, and the next chunk fills
                        // data+3 and data+4.
                        while (consumed < count)
                        {
                            read = _port.Read(60000);
                            toCopy = Math.Min(read.Length, count - consumed);
                            if (toCopy > 0) Marshal.Copy(read, 0, data + consumed, toCopy);
                            consumed += toCopy;
                        }
                        // Closed after a complete read, so the next call reopens and flushes from
                        // a clean state.
                        _port.Close();
                    }
                    catch (PvException ex)
                    {
                        _port.Close();
                        throw new InvalidOperationException(ex.Result.Description);
                    }
                }
            }
            finally
            {
                SerialMutex.Release();
            }
            return true;
        }
        public bool Read(UInt32 addr, ref byte[] data, Int32 count)
        {
            // Pins the array so the pointer overload can write into it directly. The array must be
            // at least count bytes long, and the ref parameter is never reassigned.
            GCHandle gch = GCHandle.Alloc(data, GCHandleType.Pinned);
            // Must invoke outside of the mutex'ed region 
            // because we are already locking *this*.
            bool retval = false;
            retval = this.Read(addr, gch.AddrOfPinnedObject(), count);
            gch.Free();
            return retval;
        }
        public char ReadChar(UInt32 addr)
        {
            char retval = '\0';
            IPleoraDevice dev = (IPleoraDevice)_trunk.GetInterfaceX("DEVICE");
            if (dev == null) return retval;
            if (!dev.Connected) return retval;
            // Requests 5 bytes into an 8-byte buffer and returns the byte at index 3 as a char. It
            // returns '\0' when no connected device exists, and exceptions from Read propagate.
            byte[] data = new byte[8];
            if (this.Read(addr, ref data, 5))
            {
                retval = (char)data[3];
            }
            return retval;
        }
        /// <summary>
        /// Dispose of the instance - release the serial port.
        /// </summary>
        public void Dispose()
        {
            // Releases the SDK port. Any open session is left to the port's own disposal.
            _port?.Dispose();
            _port = null;
        }
    }
}
