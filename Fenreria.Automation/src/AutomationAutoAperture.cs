/*
 * Exposes the result engine's current auto aperture to automation as integer centre and axis
 * values, a major-axis rotation and a per-pixel mask. The constructor only checks that the result
 * engine, data source trunk and frame buffer exist, and throws AutomationCoreCorruptionException
 * otherwise. Every property reads through AutoAperture, which looks up the auto aperture manager
 * anew on each access, so the values follow whichever aperture is current.
 */
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;

namespace Fenreria.Automation
{
    public class AutomationAutoAperture : SingletonRefObject, IAAutoAperture
    {
        private ISupportGetInterfaceX _resultEngine;
        private IManualAperture _autoAperture;
        private IFrameBuffer _framebuffer;
        public AutomationAutoAperture(ICoreLogicTrunk trunk)
        {
            _resultEngine = trunk.GetInterfaceX("RESULT_ENGINE") as ISupportGetInterfaceX;
            if (_resultEngine == null) //REQUIRED
            {
                throw new AutomationCoreCorruptionException("RESULT_ENGINE");
            }

            var core = trunk.GetInterfaceX("DATA_SOURCE_TRUNK") as ICoreLogicTrunk;
            if (core == null) //REQUIRED
            {
                throw new AutomationCoreCorruptionException("DATA_SOURCE_TRUNK");
            }

            _framebuffer = core.GetInterfaceX("FRAMEBUFFER") as IFrameBuffer;
            if (_framebuffer == null) //REQUIRED
            {
                throw new AutomationCoreCorruptionException("FRAMEBUFFER");
            }
        }

        public bool Enabled
        {
            get { return AutoAperture.IsEnabled; }
            set { AutoAperture.IsEnabled = value; }
        }

        public int CenterX
        {
            get { return (int)AutoAperture.CenterX; }
        }

        public int CenterY
        {
            get { return (int)AutoAperture.CenterY; }
        }

        public int Major
        {
            // Casting to int truncates the fractional part. Major and Minor order the width and
            // height, so Major is never less than Minor.
            get { return (int)Math.Max(AutoAperture.Width, AutoAperture.Height); }
        }

        public int Minor
        {
            get { return (int)Math.Min(AutoAperture.Width, AutoAperture.Height); }
        }

        public double Rotation
        {
            // Gives the angle of the longer axis. With Width 10, Height 20 and Rotation 0 it
            // returns π/2; equal sides also take the added π/2.
            get { return AutoAperture.Width > AutoAperture.Height ? AutoAperture.Rotation : AutoAperture.Rotation + Math.PI / 2; }
        }

        public bool[] ApertureMask
        {
            get 
            { 
                var frame = _framebuffer.LastDistributedFrame;
                // Row-major mask sized to the last distributed frame, where the index is y times
                // frame width plus x.
                var mask = new bool[frame.Width * frame.Height];
                var lines = new LineCollection(frame, AutoAperture.LimitingFormat);
                foreach (var line in lines.Lines)
                {
                    var rowIndex = (int)(line.Start.Y * frame.Width);
                    // Both ends are inclusive. With frame width 320, a line at Y 2 running from X
                    // 5 to X 7 sets indices 645 to 647.
                    for (int i = rowIndex + (int)line.Start.X; i <= rowIndex + line.End.X; ++i)
                    {
                        mask[i] = true;
                    }
                }
                return mask; 
            }
        }

        private IManualAperture AutoAperture
        {
            get
            {
                _autoAperture = (_resultEngine.GetInterfaceX(ResultEngineInterfaces.AUTO_APERTURE_MANAGER.ToString()) as IManageAutoApertures).CurrentAutoAperture;
                if (_autoAperture == null) //REQUIRED
                {
                    throw new AutomationCoreCorruptionException(ResultEngineInterfaces.MANUAL_APERTURE.ToString());
                }
                return _autoAperture;
            }
        }
    }
}
