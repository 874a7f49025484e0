/*
 * Keeps an enabled elliptical aperture for the result engine. While automatic mode is on in the
 * shared ring-core aperture settings, it recentres and resizes itself on every frame from three
 * fitted ring results. The constructor gets the settings through the engine, subscribes a change
 * router and replays the current state, so OnAutoModeChange has run once before any frame arrives.
 * OnAutoModeChange gets or releases the three result handles as auto mode is switched.
 * ReceiveFrame reads the handles while events are held back, so one frame's changes are released
 * together.
 */
using RingCoreProfiler.Interfaces;
using RingCoreProfiler.Interfaces.ResultEngine;
using RingCoreProfiler.Shared;
using RingCoreProfiler.Shared.Routers;
using Fenreria.Interfaces;
using Fenreria.Shared.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using System;
using Fenreria.Interfaces.ResultEngine;

namespace RingCoreProfiler.ResultEngine
{
    public sealed class RingAperture : Fenreria.ResultEngine.ManualAperture, IRingAperture
    {
        private readonly ISupportGetInterfaceX _resultEngine;

        /// <summary>
        /// Fitted ring results fetched by name when auto mode turns on. They stay null while auto
        /// mode is off, or when the engine returns no such result, and then ReceiveFrame falls back
        /// to sizes based on the frame.
        /// </summary>
        private IResult _ringCenterX;
        private IResult _ringCenterY;
        private IResult _ringRadius;

        /// <summary>
        /// Registered on the three results only while auto mode is on. The register and unregister
        /// calls are paired with the life of the result handles.
        /// </summary>
        private readonly ResultChangeRouter _dummyRouter = new ResultChangeRouter();

        private readonly IRingCoreApertureSettings _apertureSettings;
        private readonly RingCoreApertureSettingChangeRouter _ringCoreApertureSettingChange = new RingCoreApertureSettingChangeRouter();

        public RingAperture(ISupportGetInterfaceX resultEngine)
            : base()
        {
            _resultEngine = resultEngine ?? throw new InvalidOperationException("RingAperture received a null result engine");

            // Starting placement: centred, with width and height set to 0.7 of the frame in each
            // direction.
            Shape = ApertureShape.Ellipse;
            CenterXPercent = 0.5;
            CenterYPercent = 0.5;
            WidthPercent = 0.7;
            HeightPercent = 0.7;
            IsEnabled = true;

            _apertureSettings =
                _resultEngine.GetInterfaceX(nameof(RingCoreInterfaces.RING_CORE_APERTURE_SETTINGS)) as IRingCoreApertureSettings
                ?? throw new ArgumentNullException(nameof(RingCoreInterfaces.RING_CORE_APERTURE_SETTINGS));

            // Construction fails outright if the settings object refuses the router, because auto
            // mode could never be tracked without it.
            if (!_apertureSettings.AddCallback(_ringCoreApertureSettingChange))
                throw new InvalidOperationException("RingAperture failed to add callback to IRingCoreApertureSettings");

            _ringCoreApertureSettingChange.AutoEnabledChange += OnAutoModeChange;
            // EventRefresh calls AutoEnabledChanged on the router at once, so the result handles
            // match the current setting before the first frame.
            _apertureSettings.EventRefresh(_ringCoreApertureSettingChange);
        }

        private void OnAutoModeChange(object sender)
        {
            if ((sender as IRingCoreApertureSettings).AutoEnabled)
            {
                // The key has the form RESULT.<name>. The engine's GetInterfaceX rewrites it to
                // the partition that owns that result before resolving it.
                _ringCenterX = _resultEngine.GetInterfaceX(nameof(ResultEngineInterfaces.RESULT) + $".{nameof(RCRD.RingFittedCenterX)}") as IResult;
                _ringCenterY = _resultEngine.GetInterfaceX(nameof(ResultEngineInterfaces.RESULT) + $".{nameof(RCRD.RingFittedCenterY)}") as IResult;
                _ringRadius = _resultEngine.GetInterfaceX(nameof(ResultEngineInterfaces.RESULT) + $".{nameof(RCRD.RingRadiusEstimate)}") as IResult;

                _ringCenterX?.AddCallback(_dummyRouter);
                _ringCenterY?.AddCallback(_dummyRouter);
                _ringRadius?.AddCallback(_dummyRouter);
            }
            else
            {
                // The router is removed before the references are dropped, so the results no
                // longer hold it.
                _ringCenterX?.RemoveCallback(_dummyRouter);
                _ringCenterY?.RemoveCallback(_dummyRouter);
                _ringRadius?.RemoveCallback(_dummyRouter);

                _ringCenterX = null;
                _ringCenterY = null;
                _ringRadius = null;
            }
        }

        public override void ReceiveFrame(IFrame frame)
        {
            // The base update and the auto-sizing both change dimensions. Events are held back
            // across both and released together afterwards.
            SupressEvents();
            base.ReceiveFrame(frame);

            if (_apertureSettings.AutoEnabled)
            {
                // Each value falls back on its own. For a 640x480 frame with no fitted results,
                // the centre is (320, 240) and the width is 160. A fitted radius of 50 gives a
                // width of 200, which is twice the ring diameter.
                CenterX = _ringCenterX?.Value ?? frame.Width / 2;
                CenterY = _ringCenterY?.Value ?? frame.Height / 2;
                Width = _ringRadius?.Value * 4 ?? frame.Width / 4;
                // Height copies Width, so the ellipse is always a circle in auto mode.
                Height = Width;
            }
            UnsupressEvents(true);
        }

        /// <summary>
        /// Whatever callers set, these coercions keep the aperture enabled and elliptical.
        /// </summary>
        protected override bool CoerceEnabled(bool enabled)
        {
            return true;
        }

        protected override ApertureShape CoerceShape(ApertureShape value)
        {
            return ApertureShape.Ellipse;
        }
    }
}
