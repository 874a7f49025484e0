/*
 * Keeps a reference frame that later frames are subtracted against, and fills it from one of two
 * sources chosen through the Subtract property. One source is the frame buffer's last distributed
 * frame. The other is a synthetic frame built from the result engine's Gaussian fit values. The
 * frame buffer and the result engine are looked up from the trunk on first use, not when the
 * object is built. Setting Subtract stores the chosen frame as the buffer's Reference special
 * frame when the frame has data. It then notifies registered ISubtractionChange listeners.
 */
using System;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.ResultEngine;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource
{
    public class ReferenceSubtract : IReferenceSubtract
    {
        private readonly ServerChangeCollection<ISubtractionChange> _callbackImp =
            new ServerChangeCollection<ISubtractionChange>();

        /// <summary>
        /// Lazy, so a trunk without a frame buffer only fails with ReferenceSubtractException on
        /// the first access, not in the constructor.
        /// </summary>
        private readonly Lazy<IFrameBuffer> _frameBuffer;
        /// <summary>
        /// Also lazy; only the Gaussian path touches it, so the Current mode works even when no
        /// result engine is registered.
        /// </summary>
        private readonly Lazy<ISupportGetInterfaceX> _resultEngine;
        private ReferenceSubtraction _currentSubtraction;

        public ReferenceSubtract(ISupportGetInterfaceX trunk)
        {
            _frameBuffer = new Lazy<IFrameBuffer>(() =>
            {
                var frameBuffer = (IFrameBuffer)trunk.GetInterfaceX(DataSourceInterfaces.FRAMEBUFFER.ToString());
                if (frameBuffer == null)
                {
                    throw new ReferenceSubtractException("ReferenceSubtract was unable to locate the Framebuffer in the given trunk");
                }
                return frameBuffer;
            });
            _resultEngine = new Lazy<ISupportGetInterfaceX>(() =>
                                                                {
                                                                    var resultEngine =
                                                                        trunk.GetInterfaceX(
                                                                            ResultEngineInterfaces.
                                                                                RESULT_ENGINE.ToString()) as
                                                                        ISupportGetInterfaceX;
                                                                    if (resultEngine == null)
                                                                    {
                                                                        throw new ReferenceSubtractException(
                                                                            "Unable to find the result engine");
                                                                    }
                                                                    return resultEngine;
                                                                });
        }

        #region IReferenceSubtract Members

        public ReferenceSubtraction Subtract
        {
            get
            {
                return _currentSubtraction;
            }
            // The new mode is stored before any work, so an unrecognised value is still kept but
            // returns early with no frame change and no notification.
            set
            {
                _currentSubtraction = value;

                IFrame newFrame;
                switch (value)
                {
                    case ReferenceSubtraction.Current:
                        newFrame = GetCurrent();
                        break;
                    case ReferenceSubtraction.Gaussian:
                        newFrame = CreateGaussFrame();
                        break;
                    default:
                        return;
                }
                // A null frame ends the setter without notifying. A frame with no data skips the
                // buffer update but listeners are still told of the change.
                if (newFrame == null) return; // nothing to signal about

                if (newFrame.HasData)
                {
                    _frameBuffer.Value.SetSpecialFrame(SpecialFrame.Reference, newFrame);
                }
                _callbackImp.CallAll(cb => cb.SubtractionChanged(this));
            }
        }

        #endregion

        /// <summary>
        /// Evaluates a rotated 2-D Gaussian over a frame shaped like the current one. It uses the
        /// fitted peak height, centroid and widths. If the current frame has no data or any fit
        /// value is null, the returned copy is not filled from the fit and HasData is not set here.
        /// </summary>
        private IFrame CreateGaussFrame()
        {
            var currentFrame = GetCurrent();
            var frame = new Frame(currentFrame);
            if (!currentFrame.HasData) return frame;

            var resultEngine = _resultEngine.Value;
            // The same router is attached to all five results while their values are read, and
            // detached from each one before any computing starts.
            IResultChange rc = new ResultChangeRouter();
            IResult heightCount = GetResult(resultEngine, "gaussianHeightCounts");
            heightCount.AddCallback(rc);
            IResult xCentroid = GetResult(resultEngine, "gaussianCentroidX");
            xCentroid.AddCallback(rc);
            IResult yCentroid = GetResult(resultEngine, "gaussianCentroidY");
            yCentroid.AddCallback(rc);

            IResult xSigma = GetResult(resultEngine, "gaussianWidth_XM_");
            xSigma.AddCallback(rc);
            IResult ySigma = GetResult(resultEngine, "gaussianWidth_Ym_");
            ySigma.AddCallback(rc);

            double? a = heightCount.Value;
            double? x0 = xCentroid.Value;
            double? y0 = yCentroid.Value;
            double? sigmaX = xSigma.Value;
            double? sigmaY = ySigma.Value;

            heightCount.RemoveCallback(rc);
            xCentroid.RemoveCallback(rc);
            yCentroid.RemoveCallback(rc);
            xSigma.RemoveCallback(rc);
            ySigma.RemoveCallback(rc);

            if (a == null || x0 == null || y0 == null || sigmaX == null || sigmaY == null)
            {
                return frame;
            }

            // The peak height is truncated to a whole count; for example, a height of 812.7
            // becomes 812.
            var height = (long)a;
            var orient = resultEngine.GetInterfaceX(ResultEngineInterfaces.OFF_AXIS_INDICATOR.ToString()) as IIndicateOnAxis ??
                         throw new ReferenceSubtractException("Unable to assertian orientation");

            // Rotation is applied only when the off-axis indicator says the beam is not on axis;
            // otherwise, or when the orientation result has no value, the angle is 0 radians.
            var angle = !orient.OnAxis
                ? (GetResult(resultEngine, "Orientation_DoesNotForceOffAxis")?.Value ?? 0)
                : 0;

            int width = frame.Width;
            int height_ = frame.Height;
            // Per-column and per-row projections are computed once so the inner loop only combines
            // them. The rotated coordinates are u = dx·cos − dy·sin and v = dx·sin + dy·cos.
            var xmxc = new double[width];
            var ymyc = new double[width];
            var xmxc2 = new double[height_];
            var ymyc2 = new double[height_];

            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);

            for (int x = 0; x < width; x++)
            {
                double diff = x - x0.Value;
                xmxc[x] = diff * cos;
                ymyc[x] = diff * sin;
            }
            for (int y = 0; y < height_; y++)
            {
                double diff = y - y0.Value;
                xmxc2[y] = diff * cos;
                ymyc2[y] = diff * sin;
            }

            // cut the sigma by 2 to take FWNE to FWE
            // for convenience combine the 2 into 1 (no point in the extra sqrt and division since we will two of them when calculating)
            double exXl = sigmaX.Value / 2;
            // Each factor is exp(−2·(u/(σ/2))²) = exp(−8u²/σ²). For example, σx = 10 gives exXl =
            // 5, so a pixel 5 columns from the centroid on axis gets exp(−2) ≈ 0.135 of the peak.
            double yYL = sigmaY.Value / 2;

            // Data is written row by row, so index = j·width + i matches the frame's row-major
            // layout.
            int index = 0;
            for (int j = 0; j < height_; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    double x = ((xmxc[i] - ymyc2[j]) / exXl);
                    double y = ((ymyc[i] + xmxc2[j]) / yYL);

                    x *= x;
                    y *= y;

                    x = Math.Pow(Math.E, -2.0 * x);
                    y = Math.Pow(Math.E, -2.0 * y);

                    // With height 1000 and factors 0.135 and 1, p is 135. Values above
                    // Int32.MaxValue are clamped so the narrowing cast cannot wrap.
                    var p = (long)(height * x * y);
                    frame.Data[index++] = (p > Int32.MaxValue) ? Int32.MaxValue : (int)p;
                }
            }

            // FilterIntroducedNoise is applied only when the source frame uses the SpiricIP
            // encoding.
            if (currentFrame.BitEncoding == DataEncoding.SpiricIP)
            {
                Processor.FilterIntroducedNoise(frame);
            }
            frame.HasData = true;
            return frame;
        }

        private IFrame GetCurrent()
        {
            return _frameBuffer.Value.LastDistributedFrame;
        }

        /// <summary>
        /// Result names are looked up under the RESULT prefix joined by a dot. A missing or
        /// non-IResult entry throws instead of returning null, so callers never see null.
        /// </summary>
        private IResult GetResult(ISupportGetInterfaceX engine, string name)
        {
            var retval = engine.GetInterfaceX(ResultEngineInterfaces.RESULT + "." + name) as IResult;
            if (retval == null)
            {
                throw new InvalidOperationException("Reference subtract was unable to find the result: " + name);
            }
            return retval;
        }

        #region ISupportServerChange Members

        public bool AddCallback(IServerChange callback)
        {
            return _callbackImp.AddCallback(callback as ISubtractionChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbackImp.RemoveCallback(callback as ISubtractionChange);
        }

        /// <summary>
        /// Notifies just the given listener with the current state, and only when it is an
        /// ISubtractionChange.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            var s = callback as ISubtractionChange;
            if (s != null)
            {
                s.SubtractionChanged(this);
            }
        }

        #endregion
    }
}
