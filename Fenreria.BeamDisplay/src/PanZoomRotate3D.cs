/*
 * Holds the 3D view state of a beam display (translation, tilt, scale and rotation angle), clamps
 * values set through the public properties, and notifies registered listeners when a value really
 * changes. The constructor registers the instance with the data source's frame computer manager
 * and pushes the starting values through the private setters. At that point the four callback
 * collections are still empty, so those first notifications reach nobody. AddCallback sorts each
 * listener into the collections for the change interfaces it implements. EventRefresh replays the
 * current values to one listener, and GetState/SetState save and restore the four values under
 * fixed keys.
 */
using System;
using System.Windows;
using System.Windows.Media.Media3D;
using EvsaLix.Configuration;
using EvsaLix.Extensions;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.BeamDisplay
{
    /// <summary>
    /// Implements IPan3D interface.
    /// </summary>
    public class PanZoomRotate3D : ITilt3D, IPan3D, ISupportServerChange, IZoom, IRotate3D, IFrameComputer, IReceiveFrames, IServerChange, IUniqueKey, IPersistent
    {
        /// <summary>
        /// Container used to look up the data source trunk and the 2D beam display by interface
        /// name.
        /// </summary>
        private ICoreLogicTrunk _beamDisplayTrunk;
        /// <summary>
        /// Supplies the palette scale bounds that GetTranslationZRange depends on; it is only
        /// assigned at the end of the constructor.
        /// </summary>
        private IBeamDisplay2D _beamDisplay2D;
        /// <summary>
        /// Starting view values, applied unclamped by the constructor; for example, Z of -6.25 lies
        /// inside the fixed Z bounds of -12 to -0.5.
        /// </summary>
        private Point3D _translation = new Point3D(0.375, 12.5, -6.25);
        private Vector3D _tilt = new Vector3D(-0.07, 0.2, 0.97);
        private double _scale = 35.5;
        private double _rotationAngle = 180;
        /// <summary>
        /// Stays (0,0) until the first frame with data arrives, then keeps that frame's size.
        /// </summary>
        private Size _lastImageSize = new Size(0, 0);
        /// <summary>
        /// A fresh GUID for each instance, so every object gets its own key.
        /// </summary>
        private string _uniqueKey = Guid.NewGuid().ToString();

        private const double MIN_SCALE = 1.0;
        private const double MAX_SCALE = 70.0;
        private const double MAX_TRANSLATE_X = 4.0;
        private const double MIN_TRANSLATE_X = -3.25;
        private const double MAX_TRANSLATE_Y = 18.0;
        private const double MIN_TRANSLATE_Y = 7.0;
        private const double MAX_TRANSLATE_Z = -0.5;
        private const double MIN_TRANSLATE_Z = -12.0;
        /// <summary>
        /// Factor applied to the squared palette-derived term in GetTranslationZRange.
        /// </summary>
        private const double SCALE_RATE = 0.3125;

        private ServerChangeCollection<IPan3DChange> _pan3DChangeCallbacks = new ServerChangeCollection<IPan3DChange>();
        private ServerChangeCollection<IZoomChange> _zoom3DChangeCallbacks = new ServerChangeCollection<IZoomChange>();
        private ServerChangeCollection<ITilt3DChange> _tilt3DChangeCallbacks = new ServerChangeCollection<ITilt3DChange>();
        private ServerChangeCollection<IRotate3DChange> _rotate3DChangeCallbacks = new ServerChangeCollection<IRotate3DChange>();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="beamDisplayTrunk">beam display controller.</param>
        public PanZoomRotate3D(ICoreLogicTrunk beamDisplayTrunk)
        {
            _beamDisplayTrunk = beamDisplayTrunk;
            // Requires the trunk to expose both the data source trunk and its frame computer
            // manager; a null from either lookup would throw on the next member access.
            ICoreLogicTrunk dataSourceTrunk = _beamDisplayTrunk.GetInterfaceX(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK)) as ICoreLogicTrunk;
            (dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString()) as IManageFrameComputers).AddFrameComputer(this);

            // Uses the private setters, which skip clamping and equality checks; the public
            // Translation setter could not run here because its Z range reads _beamDisplay2D,
            // which is assigned below.
            SetTilt(_tilt);
            SetTranslation(_translation);
            SetScale(_scale);
            SetRotation(_rotationAngle);

            _beamDisplay2D = beamDisplayTrunk.GetInterfaceX(BeamDisplayInterfaces.BEAM_DISPLAY_2D.ToString()) as IBeamDisplay2D;
        }

        private void SetTranslation(Point3D value)
        {
            _translation = value;
            _pan3DChangeCallbacks.CallAll(cb => cb.TranslationChanged(this));
        }

        private void SetTilt(Vector3D value)
        {
            _tilt = value;
            _tilt3DChangeCallbacks.CallAll(cb => cb.TiltChanged(this));
        }

        private void SetScale(double value)
        {
            _scale = value;
            _zoom3DChangeCallbacks.CallAll(cb => cb.ScaleChanged(this));
        }

        private void SetRotation(double value)
        {
            _rotationAngle = value;
            _rotate3DChangeCallbacks.CallAll(cb => cb.RotationChanged(this));
        }

        public Point3D Translation
        {
            get { return _translation; }
            set
            {
                double minX, maxX, minY, maxY, minZ, maxZ;
                GetTranslationXRange(out minX, out maxX);
                GetTranslationYRange(out minY, out maxY);
                GetTranslationZRange(out minZ, out maxZ);
                // Clamps each axis with Min(Max(min, v), max); for example, X = 5 becomes 4.0 and
                // Y = 3 becomes 7.0.
                value.X = Math.Min(Math.Max(minX, value.X), maxX);
                value.Y = Math.Min(Math.Max(minY, value.Y), maxY);
                value.Z = Math.Min(Math.Max(minZ, value.Z), maxZ);
                // Compares after clamping, so a request beyond a bound that the value already sits
                // on sends no notification.
                if (value == _translation) return;
                SetTranslation(value);
            }
        }

        public void GetTranslationXRange(out double min, out double max)
        {
            min = MIN_TRANSLATE_X;
            max = MAX_TRANSLATE_X;
        }

        public void GetTranslationYRange(out double min, out double max)
        {
            min = MIN_TRANSLATE_Y;
            max = MAX_TRANSLATE_Y;
        }

        public void GetTranslationZRange(out double min, out double max)
        {
            // Widens the fixed Z bounds by an amount derived from the palette span. For a span of
            // 50: 100/50 = 2, then the next line gives 2 + 2·2·0.3125 − 2 = 1.25. That yields a
            // min of −12 − 0.625 = −12.625 and a max of −0.5 + 1.25/6 ≈ −0.292.
            double maxScale = 100 / (_beamDisplay2D.MaxPaletteScale - _beamDisplay2D.MinPaletteScale);
            // Net effect is maxScale = maxScale² × SCALE_RATE.
            maxScale += maxScale * maxScale * SCALE_RATE - maxScale;
            min = MIN_TRANSLATE_Z - maxScale / 2;
            max = MAX_TRANSLATE_Z + maxScale / 6;
        }

        public double Scale
        {
            get { return _scale; }
            set
            {
                double min, max;
                GetScaleRange(out min, out max);
                value = Math.Min(Math.Max(value, min), max);
                if (value == _scale) return;
                SetScale(value);
            }
        }

        public void GetScaleRange(out double min, out double max)
        {
            min = MIN_SCALE;
            max = MAX_SCALE;
        }

        public void ZoomScaleBy(double delta)
        {
            // A positive delta lowers the scale: delta 50 from 35.5 gives 33.5, and the Scale
            // setter then clamps the result to 1–70.
            Scale = _scale - delta / 25;
        }

        public bool AddCallback(IServerChange callback)
        {
            // The listener is cast to each change interface in turn; the result is true if any of
            // the four collections reports an add.
            var result = false;
            result |= _pan3DChangeCallbacks.AddCallback(callback as IPan3DChange);
            result |= _zoom3DChangeCallbacks.AddCallback(callback as IZoomChange);
            result |= _tilt3DChangeCallbacks.AddCallback(callback as ITilt3DChange);
            result |= _rotate3DChangeCallbacks.AddCallback(callback as IRotate3DChange);
            return result;
        }

        public bool RemoveCallback(IServerChange callback)
        {
            // Mirrors AddCallback: true if the listener was removed from at least one collection.
            var result = false;
            result |= _pan3DChangeCallbacks.RemoveCallback(callback as IPan3DChange);
            result |= _zoom3DChangeCallbacks.RemoveCallback(callback as IZoomChange);
            result |= _tilt3DChangeCallbacks.RemoveCallback(callback as ITilt3DChange);
            result |= _rotate3DChangeCallbacks.RemoveCallback(callback as IRotate3DChange);
            return result;
        }

        public void EventRefresh(IServerChange callback)
        {
            // A listener implementing several interfaces receives one call per interface, in the
            // order translation, scale, tilt, rotation.
            if (callback is IPan3DChange)
                (callback as IPan3DChange).TranslationChanged(this);
            if (callback is IZoomChange)
                (callback as IZoomChange).ScaleChanged(this);
            if (callback is ITilt3DChange)
                (callback as ITilt3DChange).TiltChanged(this);
            if (callback is IRotate3DChange)
                (callback as IRotate3DChange).RotationChanged(this);
        }

        #region IReceiveFrames Members

        public FrameComputingPriority ComputingPriority
        {
            get { return FrameComputingPriority.FRAME; }
        }

        public void ReceiveFrame(Fenreria.Interfaces.IFrame frame)
        {
            // Frames that are null or have no data are ignored; only the first frame with data
            // sets the stored size.
            if (frame == null || !frame.HasData) return;
            var frameSize = new Size(frame.Width, frame.Height);
            if (_lastImageSize.Width == 0 && _lastImageSize.Height == 0)
                _lastImageSize = frameSize;
        }

        public void ComputeFrame()
        {
        }

        #endregion

        public string UniqueKey
        {
            get { return _uniqueKey; }
        }

        public IPersistentStateDictionary GetState()
        {
            // Stores the raw field values with no clamping; SetState reads them back under the
            // same keys.
            var currentState = new PersistentStateDictionary();
            currentState.Add(PanZoom3DState.TRANSLATION3D.ToString(), _translation);
            currentState.Add(PanZoom3DState.SCALE3D.ToString(), _scale);
            currentState.Add(PanZoom3DState.TILT3D.ToString(), _tilt);
            currentState.Add(PanZoom3DState.ROTATE3D.ToString(), _rotationAngle);
            return currentState;
        }

        public void SetState(IPersistentStateDictionary nodes)
        {
            // Each entry is restored on its own, so a missing key or a value of the wrong type
            // leaves only that value unchanged. Restoring goes through the public properties, so
            // clamping applies and listeners are notified. The Z bound depends on the palette
            // scales at the time of restore.
            try { Translation = (Point3D)nodes[PanZoom3DState.TRANSLATION3D.ToString()]; } catch { }
            try { Scale = (double)nodes[PanZoom3DState.SCALE3D.ToString()]; } catch { }
            try { Tilt = (Vector3D)nodes[PanZoom3DState.TILT3D.ToString()]; } catch { }
            try { RotationAngle = (double)nodes[PanZoom3DState.ROTATE3D.ToString()]; } catch { }
        }


        public Vector3D Tilt
        {
            get { return _tilt; }
            set
            {
                // Tilt ranges span the whole double range, so finite values pass unchanged and
                // only infinities are pulled to double.MinValue or double.MaxValue.
                double minX, maxX, minY, maxY, minZ, maxZ;
                GetTiltXRange(out minX, out maxX);
                GetTiltYRange(out minY, out maxY);
                GetTiltZRange(out minZ, out maxZ);
                value.X = Math.Min(Math.Max(minX, value.X), maxX);
                value.Y = Math.Min(Math.Max(minY, value.Y), maxY);
                value.Z = Math.Min(Math.Max(minZ, value.Z), maxZ);
                if (value == _tilt) return;
                SetTilt(value);
            }
        }

        public void GetTiltXRange(out double min, out double max)
        {
            min = double.MinValue;
            max = double.MaxValue;
        }

        public void GetTiltYRange(out double min, out double max)
        {
            min = double.MinValue;
            max = double.MaxValue;
        }

        public void GetTiltZRange(out double min, out double max)
        {
            min = double.MinValue;
            max = double.MaxValue;
        }

        public double RotationAngle
        {
            get { return _rotationAngle; }
            set
            {
                // No clamping or wrapping is done: GetRotationAngleRange is not consulted, so 540
                // stays 540; only an unchanged value skips notification.
                if (value == _rotationAngle) return;
                SetRotation(value);
            }
        }

        public void GetRotationAngleRange(out double min, out double max)
        {
            min = double.MinValue;
            max = double.MaxValue;
        }
    }
}
