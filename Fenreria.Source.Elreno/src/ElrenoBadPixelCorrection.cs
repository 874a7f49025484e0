/*
 * Reads and writes the camera's bad-pixel table over the serial port, with up to _maxPixels
 * entries of four bytes each starting at address _badPixLoc. Each entry holds X then Y as
 * big-endian 16-bit values, and a coordinate of 0xffff marks the end of the list. PixelList reads
 * entries until it meets that marker. It writes by sorting the list and filling every slot,
 * padding unused slots with the marker.
 */
using System;
using System.Collections.Generic;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Elreno
{
    public class ElrenoBadPixelCorrection : SingletonRefObject, IBadPixelCorrection, ISupportServerChange
    {
        private readonly IPleoraSerialPortIPEngine _serialPort;

        protected bool _badPixCorrectionEnabled;
        /// <summary>
        /// Base serial address of the table; entry n sits at _badPixLoc + 4*n, so entry 3 starts at
        /// 0xa10c.
        /// </summary>
        private int _badPixLoc = 0xa100;
        private int _maxPixels = 100;

        public ElrenoBadPixelCorrection(ICoreLogicTrunk trunk)
        {
            if (trunk == null)
            {
                throw new ArgumentException("ElrenoBadPixelCorrection received a null trunk");
            }

            _serialPort = (IPleoraSerialPortIPEngine)trunk.GetInterfaceX(PleoraInterfaces.SERIAL_PORT.ToString());
            if (_serialPort == null)
            {
                throw new InvalidOperationException("GeivicamBadPixelCorrection was unable to find IPleoraSerialPortIPEngine in the trunk");
            }
        }

        #region IBadPixelCorrection Members
        public IList<IPixel> PixelList
        {
            get
            {
                var pixelList = new List<IPixel>();

                // Stops at the first entry with either coordinate 0xffff, so at most _maxPixels
                // pixels are returned.
                for (int pixel = 0; pixel < _maxPixels; ++pixel)
                {
                    var p = GetMappedPixel(pixel);
                    if (p.X == 0xffff || p.Y == 0xffff)
                    {
                        break;
                    }

                    pixelList.Add(p);
                }

                return pixelList;
            }
            set
            {
                (value as List<IPixel>).Sort();
                if (!SetMappedPixel(value))
                {
                    throw new InvalidOperationException("Camera write failure");
                }
            }
        }

        public int GetMaxBadPixel
        {
            get { return _maxPixels; }
        }

        public bool CorrectionEnabled
        {
            get { return _badPixCorrectionEnabled; }
        }

        public void SetBadPixelCorrection(bool onOff)
        {
        }

        public bool SupportsRowColumnBadPixCorrection
        {
            get { return false; }
        }
        #endregion

        #region Private Helpers
        private IPixel GetMappedPixel(int pixel)
        {
            var addr = (uint)(_badPixLoc + (pixel * 4));
            var x_high = _serialPort.ReadChar(addr + 0);
            var x_low = _serialPort.ReadChar(addr + 1);
            var y_high = _serialPort.ReadChar(addr + 2);
            var y_low = _serialPort.ReadChar(addr + 3);

            // Rebuilds each coordinate from its high and low bytes, e.g. 0x01 and 0x23 give
            // 0x0123.
            return new Pixel((x_high<<8) | x_low, (y_high<<8) | y_low);
        }

        private bool SetMappedPixel(IList<IPixel> pixels)
        {
            for (int pixel = 0; pixel < _maxPixels; ++pixel)
            {
                var addr = (uint)(_badPixLoc + (pixel * 4));
                // Slots past the supplied pixels get the 0xffff marker, so a later read stops
                // after the last pixel written; pixels beyond _maxPixels are not written.
                IPixel p = new Pixel(0xffff, 0xffff);
                if (pixel < pixels.Count)
                {
                    p = pixels[pixel];
                }
                // A failed byte write returns false at once, and the slots before it stay written.
                if (!_serialPort.WriteChar(addr + 0, (char)(p.X >> 8)))
                {
                    return false;
                }
                if (!_serialPort.WriteChar(addr + 1, (char)(p.X & 0xff)))
                {
                    return false;
                }
                if (!_serialPort.WriteChar(addr + 2, (char)(p.Y >> 8)))
                {
                    return false;
                }
                if (!_serialPort.WriteChar(addr + 3, (char)(p.Y & 0xff)))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion


        /// <summary>
        /// No subscribers are stored; registration and removal report success, and EventRefresh
        /// does nothing.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            return true;
        }

        public void EventRefresh(IServerChange callback)
        {
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return true;
        }
    }
}
