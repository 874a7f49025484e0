/*
 * Reads and writes the camera's bad-pixel list over the serial link, and switches the camera's
 * bad-pixel correction on and off through a boolean parameter of the raw data source. The trigger
 * and serial port are fetched from the trunk when the object is built, while the raw data source
 * is looked up on first use. The list is stored as pairs of signed 16-bit values at one of two
 * addresses, chosen by the trigger mode, and ends with a -1 marker when there is room. Registered
 * callbacks hear of each list read and each on/off change, and only the on/off flag goes into
 * saved state.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Fenreria.Interfaces.RawDataSource;

using static Fenreria.Interfaces.RawDataSource.RawDataSourceInterfaces;

using Fenreria.Shared;
using EvsaLix.Configuration;
using Fenreria.TreePattern;
using Fenreria.Interfaces;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.Pleora;
using Fenreria.Source.Pleora;

using static Fenreria.Interfaces.Pleora.PleoraInterfaces;
using Fenreria.Interfaces.Pyrocam.IV;

namespace Fenreria.Source.Pyrocam.IV
{
    public class PyrocamIVBadPixelCorrection : SingletonRefObject, IBadPixelCorrection
    {
        /// <summary>
        /// Capacity counted in shorts, not pixels: 2000 shorts hold 1000 X,Y pairs, which is what
        /// GetMaxBadPixel reports.
        /// </summary>
        private static int _badPixMapSize = 2000;
        private readonly ICoreLogicTrunk _rawDSTrunk;
        private IPleoraRawDataSource _ds = null;
        
        private readonly IPleoraSerialPortIPEngine _serial;

        private readonly IPyrocamTrigger _trigger;

        private readonly ServerChangeCollection<IBadPixelCorrectionChange> _badPixCallbacks = new ServerChangeCollection<IBadPixelCorrectionChange>();

        /// <summary>
        /// A null trunk throws ArgumentException, and a trunk that cannot supply TRIGGER or
        /// SERIAL_PORT throws InvalidOperationException, so both are resolved before any list
        /// access.
        /// </summary>
        public PyrocamIVBadPixelCorrection(ICoreLogicTrunk trunk)
        {
            _rawDSTrunk = trunk ?? throw new ArgumentException("PyrocamIVBadPixelCorrection received a null trunk");
            _trigger = (IPyrocamTrigger)_rawDSTrunk.GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString());
            if(_trigger == null)
            {
                throw new InvalidOperationException("PyrocamIVBadPixelCorrection unable to find Trigger in trunk");
            }

            _serial = (IPleoraSerialPortIPEngine)_rawDSTrunk.GetInterfaceX(PleoraInterfaces.SERIAL_PORT.ToString());
            if (_serial == null)
            {
                throw new InvalidOperationException("PyrocamIVBadPixelCorrection unable to find Serial Controller in trunk");
            }
        }
        public int GetMaxBadPixel => _badPixMapSize / 2;
        /// <summary>
        /// Every read goes to the camera with no caching, and every call tells the callbacks that
        /// the list is current.
        /// </summary>
        public IList<IPixel> PixelList {

            get
            {
                var pixels = new List<IPixel>();
                if (_serial == null)
                {
                    return pixels;
                }

                //pairs of values, signed 16 bit integers
                short[] buf = new short[_badPixMapSize];
                // Byte size of the buffer: 2 bytes per short times 2000 shorts gives 4000 bytes of
                // unmanaged memory for the serial read.
                int sz = Marshal.SizeOf(buf[0]) * buf.Length;
                IntPtr iptr = Marshal.AllocHGlobal(sz);
                // The read sits between setting SuspendTriggerRate to true and back to false. The
                // address is one of two, picked by whether the trigger mode is PULSED, and the
                // setter writes to the same one.
                _trigger.SuspendTriggerRate = true;
                _serial.Read((uint)(_trigger.TriggerMode == PyrocamTriggerModes.PULSED ? 0x003C0000 : 0x00340000), iptr, sz);
                _trigger.SuspendTriggerRate = false;
                Marshal.Copy(iptr, buf, 0, buf.Length);
                // Walks the buffer two shorts at a time. The first X below 0 or above 319, such as
                // the -1 the setter writes, ends the list, and Y is taken without a range check.
                // With no marker, all 1000 pairs are returned.
                for (int sub = 0; sub < buf.Length; sub += 2)
                {
                    //special marker
                    if(buf[sub] < 0 || buf[sub]>319)
                    {
                        break;
                    }
                    pixels.Add(new Pixel(buf[sub], buf[sub+1]));
                }
                Marshal.FreeHGlobal(iptr);

                _badPixCallbacks.CallAll((IBadPixelCorrectionChange cb) => { cb.BadPixelListIsCurrent(this); });

                return pixels;
            }
            set { 
                
                if(value == null)
                {
                    return;
                }
                
                // Unmanaged size in bytes: 2 shorts per pixel at 2 bytes each, capped at 4000,
                // plus 2 for the end marker; for 3 pixels that is min(12, 4000) + 2 = 14.
                IntPtr ptr = Marshal.AllocHGlobal((Math.Min((value.Count*2) * 2, _badPixMapSize * 2)) + 2);

                // One short for X and one for Y per pixel, plus a slot for the -1 marker.
                short[] bad = new short[value.Count * 2 + 1];

                int j=0;
                foreach (var pix in value)
                {
                    short val = (short)pix.X;
                    // An X outside 0..319 ends the list here without advancing j, so the marker
                    // written below lands where that X would have gone.
                    if(Modify(ref val))
                    {
                        break;
                    }
                    bad[j++] = val;
                                        
                    val = (short)pix.Y;
                    // A bad Y also ends the list, and --j drops the X already stored so no half
                    // pair is written. Example: (5,7),(10,400) leaves j at 2, then the marker
                    // makes j 3 and sz 6 bytes.
                    if (Modify(ref val))
                    {
                        --j;
                        break;
                    }
                    bad[j++] = val;

                    // Stops once 2000 shorts (1000 pixels) are filled, and later pixels are
                    // dropped.
                    if(j == _badPixMapSize)
                    {
                        break;
                    }
                }

                //number of bytes
                int sz = j * 2;

                //null terminate
                if(j < _badPixMapSize)
                {
                    // The marker is added only when there is room, so a full list of 1000 pixels
                    // is written without one, 4000 bytes in all.
                    bad[j] = -1;
                    ++j;
                    sz += 2;
                }

                // Only the j shorts in use are copied, so the copied bytes match sz.
                Marshal.Copy(bad, 0, ptr, j /*number of shorts*/);
                _serial.Write((uint)(_trigger.TriggerMode == PyrocamTriggerModes.PULSED ? 0x003C0000 : 0x00340000), ptr, sz);
                Marshal.FreeHGlobal(ptr);
              
            }
        }

        /// <summary>
        /// Any value outside 0..319 becomes -1, the same marker that ends the list, and true tells
        /// the caller to stop.
        /// </summary>
        private bool Modify(ref short val)
        {
            if (val >= 320 || val <= -1)
            {
                val = -1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// False while the source is disconnected; otherwise the BadPixCorrection parameter is read
        /// from the camera each time.
        /// </summary>
        public bool CorrectionEnabled 
        { 
            get 
            {
                return !DS.IsConnected ? false : DS.UseBooleanParameter("BadPixCorrection", p => { return p.Value; });
            } 
        }

        /// <summary>
        /// Does nothing while disconnected; otherwise it writes the parameter and notifies every
        /// callback, even when the value was already set.
        /// </summary>
        public void SetBadPixelCorrection(bool onOff)
        {
            if (!DS.IsConnected)
            {
                return;
            }
             DS.UseBooleanParameter("BadPixCorrection", p => { return p.Value = onOff; });
            _badPixCallbacks.CallAll((IBadPixelCorrectionChange cb) => { cb.OnOffChanged(this); });
        }
        public bool SupportsRowColumnBadPixCorrection => true;

        /// <summary>
        /// Only the BAD_PIX_CORRECTION_ON entry is applied, and its value must be a bool; a null
        /// dictionary or a missing key leaves the camera as it is, and the pixel list is never
        /// restored.
        /// </summary>
        public void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes == null)
            {
                return;
            }

            if (nodes.ContainsKey(PyrocamIVBadPixelCorrectionState.BAD_PIX_CORRECTION_ON.ToString()))
            {
                SetBadPixelCorrection((bool)nodes[PyrocamIVBadPixelCorrectionState.BAD_PIX_CORRECTION_ON.ToString()]);
            }
        }
        /// <summary>
        /// The flag is read from the camera, so a disconnected source saves false.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            IPersistentStateDictionary node = new PersistentStateDictionary();
            node[PyrocamIVBadPixelCorrectionState.BAD_PIX_CORRECTION_ON.ToString()] = CorrectionEnabled;
            return node;
        }

        /// <summary>
        /// Resolved from the trunk on first use and cached once found; while the trunk has none,
        /// each access looks again and throws InvalidOperationException.
        /// </summary>
        private IPleoraRawDataSource DS
        {
            get
            {
                if (_ds == null)
                {
                    _ds = (IPleoraRawDataSource)_rawDSTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());
                }
                if (_ds == null)
                {
                    throw new System.InvalidOperationException("Unable to find the PleaoraRawDataSource");
                }
                return _ds;
            }
        }
        public bool AddCallback(IServerChange callback)
        {
            return _badPixCallbacks.AddCallback(callback as IBadPixelCorrectionChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _badPixCallbacks.RemoveCallback(callback as IBadPixelCorrectionChange);
        }

        /// <summary>
        /// Sends only OnOffChanged, and only to callbacks of the bad-pixel change type; any other
        /// callback is ignored.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            (callback as IBadPixelCorrectionChange)?.OnOffChanged(this);
        }

    }
}
