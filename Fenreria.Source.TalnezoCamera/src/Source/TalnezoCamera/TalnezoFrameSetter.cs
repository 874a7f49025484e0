/*
 * Holds the frame geometry of a Talnezo camera, meaning width, height, data encoding, binning,
 * offsets, ROI maxima and pixel pitch, and saves or restores it as a persistent state dictionary.
 * The constructor starts with 1 by 1 binning of the user-set type and picks the pixel pitch from
 * the model's display name in the API's metrics list. State is written under ten fixed keys, and
 * on restore each key is optional and is read back in the same order.
 */
using EvsaLix.Configuration;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Talnezo;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using System;

#pragma warning disable IDE0290, IDE0052

namespace Fenreria.Source.TalnezoCamera
{
    /// <summary>
    /// Frame geometry for a Talnezo camera: width, height, encoding, binning, offsets, maximum ROI
    /// and pixel pitch in micrometres.
    /// </summary>
    [Serializable]
    public class TalnezoFrameSetter : RawFrame, IFrameSetter, IRawFrameFormat
    {
        private ITalnezoAPI _camAPI;
        private ICoreLogicTrunk _xenTrunk;

        /// <summary>
        /// camID indexes the API's metrics list, so the API must be present and must hold an entry
        /// for that ID when this runs.
        /// </summary>
        public TalnezoFrameSetter(ICoreLogicTrunk trunk, int width, int height, DataEncoding bitEncoding, ushort camID)
            : base(width, height, bitEncoding, 1, 1, BinType.UserSet)
        {
            _xenTrunk = trunk;
            _camAPI = _xenTrunk.GetInterfaceX(TalnezoCameraInterfaces.TALNEZO_API.ToString()) as ITalnezoAPI;

            // The pixel pitch is chosen by exact display-name match: the 640-wide CL model gets 20
            // by 20 micrometres, while the 320-wide USB model and every unmatched name get 30 by
            // 30.
            switch ((string)_camAPI.CameraMetricsList[camID].PrettyName)
            {
                case "XEVA-USB-FPA-320-100Hz":       
                    {
                        _pixelScaleXum = 30;
                        _pixelScaleYum = 30;
                        break;
                    }
                case "XEVA-CL-FPA-640-100Hz":
                    {
                        _pixelScaleXum = 20;
                        _pixelScaleYum = 20;
                        break;
                    } 
                default:
                    {
                        _pixelScaleXum = 30;
                        _pixelScaleYum = 30;
                        break;
                    } 
            }
        }

        /// <summary>
        /// Plain accessors over the stored ROI maxima, with no range check against the frame size.
        /// </summary>
        public int MaxRoiWidth { get { return _maxWidth; } set { _maxWidth = value; } }
        public int MaxRoiHeight { get { return _maxHeight; } set { _maxHeight = value; } }

        /// <summary>
        /// Always reports success; nothing here is sent to the camera.
        /// </summary>
        public bool SetFormat()
        {
            return true;
        }

        #region IPersist
        /// <summary>
        /// Every field is stored as its own typed value, so SetState can unbox each one back with a
        /// matching cast.
        /// </summary>
        public override IPersistentStateDictionary GetState()
        {
            var state = new PersistentStateDictionary();

            var stateVal = TalnezoFrameSetterState.WIDTH.ToString();
            state[stateVal] = _width;
            stateVal = TalnezoFrameSetterState.HEIGHT.ToString();
            state[stateVal] = _height;
            stateVal = TalnezoFrameSetterState.BITENCODING.ToString();
            state[stateVal] = _bitEncoding;
            stateVal = TalnezoFrameSetterState.BINTYPE.ToString();
            state[stateVal] = _binType;
            stateVal = TalnezoFrameSetterState.BINNINGX.ToString();
            state[stateVal] = _binningX;
            stateVal = TalnezoFrameSetterState.BINNINGY.ToString();
            state[stateVal] = _binningY;
            stateVal = TalnezoFrameSetterState.OFFSETX.ToString();
            state[stateVal] = _offsetX;
            stateVal = TalnezoFrameSetterState.OFFSETY.ToString();
            state[stateVal] = _offsetY;
            stateVal = TalnezoFrameSetterState.MAXROIWIDTH.ToString();
            state[stateVal] = _maxWidth;
            stateVal = TalnezoFrameSetterState.MAXROIHEIGHT.ToString();
            state[stateVal] = _maxHeight;

            return (state);
        }

        /// <summary>
        /// Keys that are absent are skipped, so a partial dictionary updates only the fields it
        /// names.
        /// </summary>
        public override void SetState(IPersistentStateDictionary nodes)
        {
            try
            {
                if (nodes.ContainsKey(TalnezoFrameSetterState.WIDTH.ToString()))
                {
                    // The casts unbox and need the stored value to have exactly the expected type;
                    // otherwise the exception ends the restore at that key, earlier fields keep
                    // their new values, and later ones stay unchanged.
                    _width = (int)nodes[TalnezoFrameSetterState.WIDTH.ToString()];
                }

                if (nodes.ContainsKey(TalnezoFrameSetterState.HEIGHT.ToString()))
                {
                    _height = (int)nodes[TalnezoFrameSetterState.HEIGHT.ToString()];
                }

                if (nodes.ContainsKey(TalnezoFrameSetterState.BITENCODING.ToString()))
                {
                    _bitEncoding = (DataEncoding)nodes[TalnezoFrameSetterState.BITENCODING.ToString()];
                }

                if (nodes.ContainsKey(TalnezoFrameSetterState.BINTYPE.ToString()))
                {
                    _binType = (BinType)nodes[TalnezoFrameSetterState.BINTYPE.ToString()];
                }

                if (nodes.ContainsKey(TalnezoFrameSetterState.BINNINGX.ToString()))
                {
                    _binningX = (int)nodes[TalnezoFrameSetterState.BINNINGX.ToString()];
                }

                if (nodes.ContainsKey(TalnezoFrameSetterState.BINNINGY.ToString()))
                {
                    _binningY = (int)nodes[TalnezoFrameSetterState.BINNINGY.ToString()];
                }

                if (nodes.ContainsKey(TalnezoFrameSetterState.OFFSETX.ToString()))
                {
                    // Offsets and ROI maxima are assigned through properties, while width, height,
                    // encoding and binning are written straight to the fields.
                    OffsetX = (int)nodes[TalnezoFrameSetterState.OFFSETX.ToString()];
                }

                if (nodes.ContainsKey(TalnezoFrameSetterState.OFFSETY.ToString()))
                {
                    OffsetY = (int)nodes[TalnezoFrameSetterState.OFFSETY.ToString()];
                }
                
                if (nodes.ContainsKey(TalnezoFrameSetterState.MAXROIWIDTH.ToString()))
                {
                    MaxRoiWidth = (int)nodes[TalnezoFrameSetterState.MAXROIWIDTH.ToString()];
                }

                if (nodes.ContainsKey(TalnezoFrameSetterState.MAXROIHEIGHT.ToString()))
                {
                    MaxRoiHeight = (int)nodes[TalnezoFrameSetterState.MAXROIHEIGHT.ToString()];
                }
            }
            catch { }
        }
        #endregion
    }
}
