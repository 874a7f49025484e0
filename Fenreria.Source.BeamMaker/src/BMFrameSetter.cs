/*
 * Describes the frame geometry the beam maker produces. It is a RawFrame subclass whose width,
 * height, bit encoding, binning and pixel scale are fixed at construction and saved and restored
 * through GetState and SetState. Each constructor builds the base frame, checks the trunk, then
 * runs CommonConstructor to reserve four extra buffer bytes. SetFormat answers true without
 * changing anything.
 */
using EvsaLix.Configuration;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using BinType = Fenreria.Interfaces.BinType;

namespace Fenreria.Source.BeamMaker
{
    [Serializable]
    public class BMFrameSetter : RawFrame, IFrameSetter, IRawFrameFormat
    {
        private ICoreLogicTrunk _bmTrunk = null;

        public IRawFrameFormat CurrentFrameFormat => throw new NotImplementedException();

        public string CurrentFrameFormatName => throw new NotImplementedException();

        public BMFrameSetter(ICoreLogicTrunk trunk)
        {
            _bmTrunk = trunk ?? throw new ArgumentException("Valid trunk object required to create BMFrameSetter");
            CommonConstructor();
        }

        /// <summary>
        /// Builds a frame of the given size and encoding with 1×1 binning in Binning mode.
        /// </summary>
        public BMFrameSetter(ICoreLogicTrunk trunk, int width, int height, DataEncoding bitEncoding)
            : base(width, height, bitEncoding, 1, 1, BinType.Binning)
        {
            _bmTrunk = trunk ?? throw new ArgumentException("Valid trunk object required to create BMFrameSetter");
            CommonConstructor();
        }

        /// <summary>
        /// The binning values are passed to the base constructor and assigned again after
        /// CommonConstructor, which does not touch them.
        /// </summary>
        public BMFrameSetter(ICoreLogicTrunk trunk, int width, int height, DataEncoding bitEncoding,
            BinType binMode, int binningX, int binningY)
            : base(width, height, bitEncoding, binningX, binningY, binMode)
        {
            _bmTrunk = trunk ?? throw new ArgumentException("Valid trunk object required to create BMFrameSetter");
            CommonConstructor();
            _binType = binMode;
            _binningX = binningX;
            _binningY = binningY;
        }

        /// <summary>
        /// The base initializer reads customFormat before the body runs, so a null customFormat
        /// fails there, and the trunk check happens only after the base frame exists. The body then
        /// copies the maximum size, offsets and binning.
        /// </summary>
        public BMFrameSetter(ICoreLogicTrunk trunk, IRawFrameFormat customFormat)
            : base(customFormat.Width, customFormat.Height, customFormat.BitEncoding, customFormat.BinningX,
                  customFormat.BinningY, customFormat.BinningType)
        {
            _bmTrunk = trunk ?? throw new ArgumentException("Valid trunk object required to create BMFrameSetter");
            CommonConstructor();

            _maxWidth = customFormat.MaxWidth;
            _maxHeight = customFormat.MaxHeight;
            _offsetX = customFormat.OffsetX;
            _offsetY = customFormat.OffsetY;
            _binningX = customFormat.BinningX;
            _binningY = customFormat.BinningY;
            _binType = customFormat.BinningType;
            // Pixel scale is copied only when the format is also an IRawFrame; otherwise it keeps
            // whatever the base constructor set.
            if (customFormat is IRawFrame)
            {
                var camTemp = customFormat as IRawFrame;
                _pixelScaleXum = camTemp.PixelScaleXum;
                _pixelScaleYum = camTemp.PixelScaleYum;
            }
        }

        /// <summary>
        /// Runs at the end of every constructor overload, so the extra byte count is the same
        /// however the frame was built.
        /// </summary>
        private void CommonConstructor()
        {
            _extraBufferBytes = 4;          // Simulated cameras do need 4 bytes for each cross to fill up the array!
        }

        /// <summary>
        /// Applies nothing: the active format is whatever construction and SetState left in the
        /// fields.
        /// </summary>
        public bool SetFormat()
        {
            return true;
        }

        public override IPersistentStateDictionary GetState()
        {
            // Saves eight values under fixed string keys. Offsets and maximum size are not part of
            // the saved state.
            IPersistentStateDictionary state = new PersistentStateDictionary();
            state["WIDTH"] = _width;
            state["HEIGHT"] = _height;
            state["DATAENCODING"] = _bitEncoding;
            state["BINMODE"] = _binType;
            state["BINSIZEX"] = _binningX;
            state["BINSIZEY"] = _binningY;
            state["PIXELXSCALE"] = _pixelScaleXum;
            state["PIXELYSCALE"] = _pixelScaleYum;

            return state;
        }

        /// <summary>
        /// Every key is optional, and a missing one keeps the current field. The casts unbox, so a
        /// value must be stored with exactly that type: a boxed Int32 width works, but a boxed long
        /// throws InvalidCastException, which is not caught here and leaves the later keys
        /// unapplied. No listener is notified.
        /// </summary>
        public override void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes.ContainsKey("WIDTH"))
            {
                _width = (Int32)nodes["WIDTH"];
            }
            if (nodes.ContainsKey("HEIGHT"))
            {
                _height = (Int32)nodes["HEIGHT"];
            }
            if (nodes.ContainsKey("BINMODE"))
            {
                _binType = (BinType)nodes["BINMODE"];
            }
            if (nodes.ContainsKey("BINSIZEX"))
            {
                _binningX = (Int32)nodes["BINSIZEX"];
            }
            if (nodes.ContainsKey("BINSIZEY"))
            {
                _binningY = (Int32)nodes["BINSIZEY"];
            }
            if (nodes.ContainsKey("DATAENCODING"))
            {
                _bitEncoding = (DataEncoding)nodes["DATAENCODING"];
            }
            if (nodes.ContainsKey("PIXELXSCALE"))
            {
                _pixelScaleXum = (Double)nodes["PIXELXSCALE"];
            }
            if (nodes.ContainsKey("PIXELYSCALE"))
            {
                _pixelScaleYum = (Double)nodes["PIXELYSCALE"];
            }
        }

        public IList<string> GetSupportedFrameFormats()
        {
            throw new NotImplementedException();
        }

        public bool SetROIFormat(IROIFormat format)
        {
            throw new NotImplementedException();
        }

        public bool SetFrameFormatByName(string strFormatName)
        {
            throw new NotImplementedException();
        }

        public bool AddCustomFrameFormat(Object frameFormatMetric)
        {
            throw new NotImplementedException();
        }

        public bool RemoveFrameFormatByName(string strFormatName)
        {
            throw new NotImplementedException();
        }
    }
}
