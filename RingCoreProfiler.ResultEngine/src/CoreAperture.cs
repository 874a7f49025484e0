namespace RingCoreProfiler.ResultEngine
{
    using Fenreria.Interfaces;
    using Fenreria.Interfaces.DataSource;
    using Fenreria.Interfaces.Events;
    using Fenreria.Interfaces.ResultEngine;
    using Fenreria.ResultEngine;
    using Fenreria.Shared.ResultEngine;
    using RingCoreProfiler.Interfaces;
    using RingCoreProfiler.Interfaces.ResultEngine;
    using Fenreria.TreePattern.Interfaces;
    using RingCoreProfiler.Shared.Routers;
    using System;

    /// <summary>
    /// The core aperture is able to behave like a normal aperture, but where the location 
    /// and size (in auto mode) are determined by the separation results
    /// </summary>
    public sealed class CoreAperture : ManualAperture, ICoreAperture
    {
        /// <summary>
        /// A router used only to keep the separation results subscribed while in auto mode
        /// </summary>
        private readonly ResultChangeRouter _dummyRouter = new ResultChangeRouter();

        /// <summary>
        /// Used to track when the automatic mode is switched on.
        /// </summary>
        private readonly RingCoreApertureSettingChangeRouter _ringCoreApertureSettingChange = new RingCoreApertureSettingChangeRouter();

        /// <summary>
        /// The result engine which creates and maintains the interfaces
        /// </summary>
        private readonly ISupportGetInterfaceX _resultEngine;

        /// <summary>
        /// The separation method's CenterX result
        /// </summary>
        private IResult _separationCenterX;

        /// <summary>
        /// The separation method's CenterY result
        /// </summary>
        private IResult _separationCenterY;

        /// <summary>
        /// The separation method's radius result
        /// </summary>
        private IResult _separationRadius;

        /// <summary>
        /// The ring/core aperture settings
        /// </summary>
        private IRingCoreApertureSettings _apertureSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="CoreAperture"/> class.
        /// </summary>
        /// <param name="resultEngine">
        /// The result engine owning to object
        /// </param>
        public CoreAperture(ISupportGetInterfaceX resultEngine)
            : base()
        {
            // A null engine is rejected here because every later lookup, in this constructor and
            // in the auto mode handler, goes through it.
            _resultEngine = resultEngine ?? throw new InvalidOperationException($"{this.GetType().Name} received a null result engine");
            // The shape is assigned for consistency only, since CoerceShape forces any shape to
            // circular.
            this.Shape = ApertureShape.Circle;
            // The 0.2 width and height percentages give the manual starting size; in auto mode
            // ReceiveFrame replaces them with absolute sizes from the separation radius.
            this.WidthPercent = 0.2;
            this.HeightPercent = 0.2;
            this.IsEnabled = true;

            // cache the aperture settings and add a callback
            _apertureSettings = (_resultEngine.GetInterfaceX("RING_CORE_APERTURE_SETTINGS") as IRingCoreApertureSettings) ?? throw new ArgumentNullException("RING_CORE_APERTURE_SETTINGS");
            // Registration has to succeed before the auto flag can be followed, so a refused
            // callback fails construction rather than leaving the aperture unable to switch into
            // auto mode.
            if (!_apertureSettings.AddCallback(_ringCoreApertureSettingChange))
            {
                throw new InvalidOperationException($"{this.GetType().Name} failed to add callback to {nameof(IRingCoreApertureSettings)}");
            }
            // The handler is attached after registration and before EventRefresh, so the refresh
            // can invoke it and the separation results get subscribed when auto mode is already on
            // at construction.
            _ringCoreApertureSettingChange.AutoEnabledChange += OnAutoModeChange;
            _apertureSettings.EventRefresh(_ringCoreApertureSettingChange);
        }

        /// <summary>
        /// When the aperture mode is switched to or from auto, the need to track the blanking 
        /// calculations is necessary.
        /// </summary>
        private void OnAutoModeChange(object sender)
        {
            // The sender is assumed to be the settings object; a different sender would make this
            // cast null and throw.
            if ((sender as IRingCoreApertureSettings).AutoEnabled)
            {
                // Each lookup may return null; ReceiveFrame then falls back to frame-derived
                // defaults for that value.
                _separationCenterX = _resultEngine.GetInterfaceX($"{nameof(ResultEngineInterfaces.RESULT)}.{RingCoreResultNames.SEPARATION_CENTER_X}") as IResult;
                _separationCenterY = _resultEngine.GetInterfaceX($"{nameof(ResultEngineInterfaces.RESULT)}.{RingCoreResultNames.SEPARATION_CENTER_Y}") as IResult;
                _separationRadius = _resultEngine.GetInterfaceX($"{nameof(ResultEngineInterfaces.RESULT)}.{RingCoreResultNames.SEPARATION_RADIUS}") as IResult;
                // These subscriptions exist only to keep the separation results live and computed
                // while auto mode is on; the router handles no events.
                _separationCenterX?.AddCallback(_dummyRouter);
                _separationCenterY?.AddCallback(_dummyRouter);
                _separationRadius?.AddCallback(_dummyRouter);
            }
            else
            {
                // The results are unsubscribed before the references are cleared, or the router
                // would stay registered with no way to remove it later.
                _separationCenterX?.RemoveCallback(_dummyRouter);
                _separationCenterY?.RemoveCallback(_dummyRouter);
                _separationRadius?.RemoveCallback(_dummyRouter);
                _separationCenterX = null;
                _separationCenterY = null;
                _separationRadius = null;
            }
        }

        /// <summary>
        /// If the aperture is set to auto, place the aperture at the separation center and size
        /// it by the separation radius
        /// </summary>
        /// <param name="frame">
        /// The frame to receive
        /// </param>
        public override void ReceiveFrame(IFrame frame)
        {
            // Events are held back so that the base frame handling and the four property writes
            // below reach subscribers as one update once the frame is handled.
            this.SupressEvents();
            base.ReceiveFrame(frame);
            if (_apertureSettings.AutoEnabled)
            {
                // Without a separation center the aperture sits mid-frame, e.g. 320 for a 640
                // pixel wide frame.
                CenterX = _separationCenterX?.Value ?? frame.Width / 2.0;
                CenterY = _separationCenterY?.Value ?? frame.Height / 2.0;
                // The diameter is twice the separation radius; with no radius it falls back to one
                // eighth of the frame width, e.g. 80 for 640 pixels.
                Width = _separationRadius?.Value * 2 ?? frame.Width / 8.0;
                // Height copies Width so the circle stays round even when the frame is not square.
                Height = Width;
            }

            // This must run on every path, including when auto mode is off, or events would stay
            // suppressed.
            this.UnsupressEvents(true);
        }

        /// <summary>
        /// Override so we always layer the ring/core aperture as the most 
        /// sensitive aperture, which by default should always be "true"
        /// </summary>
        /// <param name="enabled">
        /// The enabled flag
        /// </param>
        /// <returns>
        /// The coerced value
        /// </returns>
        protected override bool CoerceEnabled(bool enabled) => true;

        /// <summary>
        /// Will always be circular
        /// </summary>
        /// <param name="value">
        /// The incoming shape
        /// </param>
        /// <returns>
        /// Always the circular shape
        /// </returns>
        protected override ApertureShape CoerceShape(ApertureShape value) => ApertureShape.Circle;
    }
}
