/*
 * Keeps a software region of interest over a raw camera data source. While it is on, the camera
 * runs at full frame, the ROI is edited here, and SetFormat pushes it to the camera. Geometry is
 * held in full-resolution units, and the public properties divide it by the current binning.
 * Turning the ROI on resolves the raw source from the trunk on first use, saves the camera's
 * previous format and starts the source. Turning it off without SetFormat restores the saved
 * format. Registered ISWCustomROIChange callbacks hear of changes, and a data source change turns
 * the ROI off and drops the cached raw source.
 */
using System;

using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource
    {
    public class SWCustomROI : ISWCustomROI
        {
        public SWCustomROI(ICoreLogicTrunk trunk)
            {
            _dsTrunk = trunk ?? throw new ArgumentNullException(nameof(trunk));
            _callbacks = new ServerChangeCollection<ISWCustomROIChange>();
            // Field initializers run before the constructor body, so _lensRouter already exists
            // here. Lens events reaching it while it is registered on the raw source flip the Y
            // offset.
            _lensRouter.LensChange += LensChange;
            }

        private readonly ICoreLogicTrunk _dsTrunk;
        /// <summary>
        /// These are resolved by SetRdsTrunk on the first turn-on and cleared by DSChanging, so the
        /// next turn-on resolves them again for the new source.
        /// </summary>
        private ICoreLogicTrunk _rdsTrunk;
        private IRawDataSource _rds;
        private ISupportServerChange _sourceSelectConnect;
        private readonly ServerChangeCollection<ISWCustomROIChange> _callbacks;
        private DataSourceChangeRouter _dsChangeRouter;
        /// <summary>
        /// This is the camera format saved at turn-on, in the camera's binned units. Turn-off
        /// restores it unless SetFormat has set it to null.
        /// </summary>
        private IROIFormat _previousFormat;
        private bool _customROIOn;
        private int _maxHeight;
        private int _maxWidth;
        /// <summary>
        /// Width, height and offsets are stored in full-resolution units, and the getters divide
        /// them by _binning. When _rds.Lens is false, _yOffset is measured from the edge opposite
        /// the camera's offset.
        /// </summary>
        private int _height;
        private int _width;
        private int _xOffset;
        private int _yOffset;
        private bool _modified;
        /// <summary>
        /// Lets the Format setter apply four properties and fire at most one SWROIChanged, while
        /// _modified records whether any of them changed.
        /// </summary>
        private bool _suspendCallback;
        private const int MIN_DIMENSION = 64;

        private readonly LensRouter _lensRouter = new(nameof(SWCustomROI));
        private bool _centerX;
        private bool _centerY;
        private int _binning = 1;

        /// <summary>
        /// Measures the Y offset from the other edge. For example, with _maxHeight 1024, _height
        /// 256 and _yOffset 100, the result is 668, and applying it again gives back 100.
        /// </summary>
        private void LensChange(object sender) => _yOffset = _maxHeight - (_yOffset + _height);
        private void DSChanging(object sender)
            {
            // This must run before _rds is cleared, because turning off uses _rds to restore the
            // saved format and unregister the lens router.
            SWCustomROIOn = false;
            _sourceSelectConnect?.RemoveCallback(_dsChangeRouter);
            _rdsTrunk = null;
            _rds = null;
            _sourceSelectConnect = null;
            _dsChangeRouter = null;
            }

        /// <summary>
        /// Setting true fires SWROIChanged at once and resets the flag. While callbacks are
        /// suspended, the flag stays true for the Format setter to check.
        /// </summary>
        private bool Modified
            {
            set
                {
                _modified = value;
                if (_suspendCallback
                    || !_modified)
                    return;
                _modified = false;
                _callbacks.CallAll(cb => cb.SWROIChanged(this));
                }
            }

        #region ISWCustomROI Members

        public bool SWCustomROIOn
            {
            get => _customROIOn;
            set
                {
                if (_customROIOn == value)
                    return;
                _customROIOn = value;

                _callbacks.CallAll(cb => cb.SWCustomROIOnChanged(this));

                if (!_customROIOn)
                    {
                    // back to original format
                    if (_previousFormat != null)
                        {
                        // This scales the binned camera values up in place to full-resolution
                        // units, the same units SetFormat and the full-frame call pass to
                        // SetROIFormat. For example, width 640 at binning 2 becomes 1280. Offsets
                        // are scaled only when the source reports that binning affects them.
                        if (_previousFormat.Binning > 1)
                            {
                            // binning was set originally on the _previousFormat
                            _previousFormat.Width *= _previousFormat.Binning;
                            _previousFormat.Height *= _previousFormat.Binning;

                            if(_rds.BinningAffectsROIOffsets)
                                {
                                _previousFormat.XOffset *= _previousFormat.Binning;
                                _previousFormat.YOffset *= _previousFormat.Binning;
                                }
                            }

                        _rds.SetROIFormat(_previousFormat);
                        }

                    // Unregisters the lens router that the turn-on path added.
                    _rds.RemoveCallback(_lensRouter);
                    return;
                    }

                // starting SW ROI
                if (_rdsTrunk == null)
                    SetRdsTrunk();

                // register for lens change events if they exist
                if (!_rds.AddCallback(_lensRouter))
                    throw new InvalidOperationException(
                        "SWCustomROI can't register for lens change events");

                // full frame - make sure CamFormat.Regions are 0
                IROIFormat format = Format;
                // Saves the current camera format, then switches the camera to its maximum size at
                // the same binning.
                IRawFrameFormat camFormat = _rds.CurrentFrameFormat;
                _binning = camFormat.BinningX;
                _previousFormat = new ROIFormat(
                    camFormat.Width, camFormat.Height,
                    camFormat.OffsetX, camFormat.OffsetY, _binning);
                _rds.SetROIFormat(new ROIFormat(camFormat.MaxWidth, camFormat.MaxHeight, 0, 0, _binning));

                _maxWidth = camFormat.MaxWidth;
                // Converts the saved binned size to full resolution, so camera width 640 at
                // binning 2 gives _width 1280.
                _width = _previousFormat.Width * _binning;
                _maxHeight = camFormat.MaxHeight;
                _height = _previousFormat.Height * _binning;

                int binningFactor = _rds.BinningAffectsROIOffsets ? _binning : 1;
                _xOffset = _previousFormat.XOffset * binningFactor;
                // Without a lens the offset is flipped to the other edge. With _maxHeight 1024,
                // _height 256 and a saved offset of 100 at factor 1, _yOffset is 668.
                _yOffset = _rds.Lens
                    ? _previousFormat.YOffset * binningFactor
                    : _maxHeight - _height - (_previousFormat.YOffset * binningFactor);

                // Centering overrides the saved offsets, and integer division rounds down.
                if (_centerX)
                    _xOffset = (_maxWidth - _width) / 2;
                if (_centerY)
                    _yOffset = (_maxHeight - _height) / 2;

                _callbacks.CallAll(cb => cb.SWROIChanged(this));

                // force start the source so the trigger mode can adjust
                ISourceStartStop startStop = (ISourceStartStop)((ISupportGetInterfaceX)_dsTrunk).GetInterfaceX(
                    "START_STOP_SOURCE");
                if (startStop == null)
                    throw new InvalidOperationException(
                        "SWCustomROI cannot find the Source Start Stop object in the trunk");
                if (startStop.Status != DataSourceStatus.Running)
                    startStop.Start();
                }
            }

        /// <summary>
        /// Looks up the raw data source trunk, registers the change router with the source-select
        /// object, then takes the raw data source. It throws InvalidOperationException when the
        /// trunk or the select object is missing or registration is refused.
        /// </summary>
        private void SetRdsTrunk()
            {
            _rdsTrunk = (ICoreLogicTrunk)((ISupportGetInterfaceX)_dsTrunk).GetInterfaceX(
                "RAW_DATA_SOURCE_TRUNK");
            if (_rdsTrunk == null)
                throw new InvalidOperationException(
                    "Unable to get Raw Data Source trunk from trunk");

            _dsChangeRouter = new DataSourceChangeRouter();
            _dsChangeRouter.DSChanging += DSChanging;
            _sourceSelectConnect = (ISupportServerChange)((ISupportGetInterfaceX)_dsTrunk).GetInterfaceX(
                "SOURCE_SELECT_CONNECT");
            if (_sourceSelectConnect == null)
                throw new InvalidOperationException(
                    "SWCustomROI can't find the Source Select Connect object in the trunk");
            if (!_sourceSelectConnect.AddCallback(_dsChangeRouter))
                throw new InvalidOperationException(
                    "SWCustomROI is unable to register for Data Source Change events");

            _rds = (IRawDataSource)((ISupportGetInterfaceX)_rdsTrunk).GetInterfaceX("RAW_DATA_SOURCE");
            }

        /// <summary>
        /// Only the divisor changes; the stored full-resolution values stay as they are. With
        /// _width 1280, going from binning 1 to 2 makes Width read 640. The setter does nothing
        /// while the ROI is off.
        /// </summary>
        public int Binning
            {
            get => _binning;
            set
                {
                if (!_customROIOn)
                    return;
                if (_binning == value)
                    return;
                _binning = value;
                _callbacks.CallAll(cb => cb.SWROIChanged(this));
                }
            }

        public int Width
            {
            get => _width / _binning;
            set
                {
                if (!_customROIOn)
                    return;

                // The value is scaled to full resolution, then clamped to [MIN_DIMENSION,
                // _maxWidth], with the minimum applied last. At binning 2, a value of 20 becomes
                // 40 and is raised to 64. The offset is then pulled left so the right edge stays
                // inside the frame, or recentred when CenterX is on.
                value *= _binning;
                value = Math.Min(value, _maxWidth);
                value = Math.Max(MIN_DIMENSION, value);
                if (_width == value)
                    return;
                _width = value;
                if (_width + _xOffset > _maxWidth)
                    _xOffset = _maxWidth - _width;
                if (_centerX)
                    _xOffset = (_maxWidth - _width) / 2;
                Modified = true;
                }
            }

        public int XOffset
            {
            get => _xOffset / _binning;
            set
                {
                // Direct offsets are ignored while centering is on, so a centred offset changes
                // only through Width or CenterX.
                if (!_customROIOn
                    || _centerX)
                    return;
                value *= _binning;   
                // The upper bound uses the camera's current MaxWidth. With MaxWidth 1280, _width
                // 400 and binning 2, a value of 500 becomes 1000 and is clamped to 880.
                value = Math.Min(_rds.CurrentFrameFormat.MaxWidth - _width, value);
                value = Math.Max(0, value);
                if (value == _xOffset)
                    return;
                _xOffset = value;
                Modified = true;
                }
            }

        public int Height
            {
            get => _height / _binning;
            set
                {
                if (!_customROIOn)
                    return;

                // Works like Width, on the vertical axis, with _maxHeight and CenterY.
                value *= _binning;
                value = Math.Min(value, _maxHeight);
                value = Math.Max(MIN_DIMENSION, value);
                if (_height == value)
                    return;
                _height = value;
                if (_height + _yOffset > _maxHeight)
                    _yOffset = _maxHeight - _height;
                if (_centerY)
                    _yOffset = (_maxHeight - _height) / 2;
                Modified = true;
                }
            }

        public int YOffset
            {
            get => _yOffset / _binning;
            set
                {
                if (!_customROIOn
                    || _centerY)
                    return;

                // Works like XOffset: with MaxHeight 1024, _height 256 and binning 1, a value of
                // 900 is clamped to 768.
                value *= _binning;
                value = Math.Min(_rds.CurrentFrameFormat.MaxHeight - _height, value);
                value = Math.Max(0, value);
                if (value == _yOffset)
                    return;
                _yOffset = value;
                Modified = true;
                }
            }

        public IROIFormat Format
            {
            get
                {
                // Reports binned values by integer division, so _xOffset 101 at binning 2 reads as
                // 50.
                ROIFormat result = new(
                    _width / _binning, _height / _binning, 
                    _xOffset / _binning, _yOffset / _binning, 
                    _binning)
                    {
                    MaxWidth = _maxWidth / _binning,
                    MaxHeight = _maxHeight / _binning
                    };

                return result;
                }
            set
                {
                _suspendCallback = true;
                // Width and Height are applied before the offsets, so offset clamping uses the new
                // size.
                Width = value.Width;
                Height = value.Height;
                XOffset = value.XOffset;
                YOffset = value.YOffset;
                _suspendCallback = false;
                // Fires the single deferred SWROIChanged if any of the four setters changed
                // something.
                if (_modified)
                    Modified = true;
                }
            }

        public void SetFormat()
            {
            if (!_customROIOn)
                return;
            // Converts the Y offset back to the camera's convention when there is no lens, the
            // inverse of the flip done at turn-on.
            int yOffset = _rds.Lens
                ? _yOffset
                : _maxHeight - (_yOffset + _height);
            ROIFormat format = new(_width, _height, _xOffset, yOffset, _binning);
            _rds.SetROIFormat(format);
            // Because _previousFormat is cleared, the turn-off below keeps the new format instead
            // of restoring the old one.
            _previousFormat = null;

            // make true values agree with camera
            IRawFrameFormat camFormat = _rds.CurrentFrameFormat;
            // The camera may adjust the request, so the stored values are read back from it and
            // scaled to full resolution. Offsets are scaled only when binning affects them.
            _binning = camFormat.BinningX;
            _width = camFormat.Width * _binning;
            _height = camFormat.Height * _binning;
            _xOffset = camFormat.OffsetX;
            _yOffset = camFormat.OffsetY;
            if (_rds.BinningAffectsROIOffsets)
                {
                _xOffset *= _binning;
                _yOffset *= _binning;
                }

            // With _previousFormat null, turning off only notifies callbacks and removes the lens
            // router.
            SWCustomROIOn = false;
            }

        public bool AddCallback(IServerChange callback) =>
            _callbacks.AddCallback(callback as ISWCustomROIChange);

        /// <summary>
        /// Replays all four notifications to one callback so it can catch up on the current state.
        /// Callbacks of other types are ignored.
        /// </summary>
        public void EventRefresh(IServerChange callback)
            {
            if (callback is not ISWCustomROIChange cb)
                return;
            cb.SWCustomROIOnChanged(this);
            cb.SWROIChanged(this);
            cb.SWROICenterXChanged(this);
            cb.SWROICenterYChanged(this);
            }

        public bool RemoveCallback(IServerChange callback) =>
            _callbacks.RemoveCallback(callback as ISWCustomROIChange);

        public bool CenterX
            {
            get => _centerX;
            set
                {
                if (!_customROIOn)
                    return;
                if (_centerX == value)
                    return;
                // XOffset is set before _centerX becomes true, because its setter ignores values
                // while centering is on. With _maxWidth 1280, _width 400 and binning 2, this
                // passes 220, which the setter scales to 440.
                if (value)
                    XOffset = (_maxWidth - _width) / (2 * _binning);
                _centerX = value;

                _callbacks.CallAll(cb => cb.SWROICenterXChanged(this));
                }
            }

        public bool CenterY
            {
            get => _centerY;
            set
                {
                if (!_customROIOn)
                    return;
                if (_centerY == value)
                    return;
                // The Y offset is set before _centerY becomes true for the same reason as CenterX.
                // With _maxHeight 1024, _height 256 and binning 1, it becomes 384.
                if (value)
                    YOffset = (_maxHeight - _height) / (2 * _binning);
                _centerY = value;

                _callbacks.CallAll(cb => cb.SWROICenterYChanged(this));
                }
            }
        #endregion
        }
    }
