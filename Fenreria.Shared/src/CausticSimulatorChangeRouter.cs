/*
 * Relays caustic simulator parameter changes to subscribers. These cover divergence, waist,
 * position, intensity, astigmatism, power, rotation, twist, ellipticity, alignment and pixel
 * scale. Each ...Changed method raises one event with the sender it was given, on the calling
 * thread, and does nothing if no handler is attached. The router holds no values itself, so a
 * handler reads the new setting from the sender, and its only state is the key created with the
 * instance.
 */
using Fenreria.Interfaces.CausticSimulator;
using Fenreria.Interfaces.Events;
using System;

using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared
{
    public class CausticSimulatorChangeRouter : SingletonRefObject, ICausticSimulatorChange, IServerChange, IUniqueKey
    {
        public void DivergenceChanged(object sender)
        {
            DivergenceChange?.Invoke(sender);
        }
        public void WaistLocationChanged(object sender)
        {
            WaistLocationChange?.Invoke(sender);
        }
        public void WaistSizeChanged(object sender)
        {
            WaistSizeChange?.Invoke(sender);
        }
        public void ZLocChanged(object sender)
        {
            ZLocChange?.Invoke(sender);
        }
        public void XLocChanged(object sender)
        {
            XLocChange?.Invoke(sender);
        }
        public void YLocChanged(object sender)
        {
            YLocChange?.Invoke(sender);
        }
        public void IntensityChanged(object sender)
        {
            IntensityChange?.Invoke(sender);
        }
        public void AstigmatismChanged(object sender)
        {
            AstigmatismChange?.Invoke(sender);
        }
        public void BeamPowerChanged(object sender)
        {
            // Handlers run in the order they subscribed. One that throws stops the rest, and the
            // exception reaches the caller of BeamPowerChanged.
            BeamPowerChange?.Invoke(sender);

        }
        public void RotationChanged(object sender)
        {
            // Rotation is reported through the event named BeamAngleChanged, not a RotationChange,
            // so code that wants rotation updates subscribes there.
            BeamAngleChanged?.Invoke(sender);

        }
        public void TwistRateChanged(object sender)
        {
            TwistRateChange?.Invoke(sender);
        }

        public void EllipticityChanged(object sender)
        {
            EllipticityChange?.Invoke(sender);
        }
        public void AlignmentXChanged(object sender)
        {
            AlignmentXChange?.Invoke(sender);
        }
        public void AlignmentYChanged(object sender)
        {
            AlignmentYChange?.Invoke(sender);
        }

        public void PixelScaleChanged(object sender)
        {
            PixelScaleChange?.Invoke(sender);
        }
      
        public event Void_Object DivergenceChange;
        public event Void_Object IntensityChange;
        public event Void_Object WaistLocationChange;
        public event Void_Object WaistSizeChange;
        public event Void_Object ZLocChange;
        public event Void_Object XLocChange;
        public event Void_Object YLocChange;
        public event Void_Object EllipticityChange;
        public event Void_Object AstigmatismChange;
        public event Void_Object BeamPowerChange;
        /// <summary>
        /// Unlike its neighbours, this event name ends in Changed. It is the event that
        /// RotationChanged raises.
        /// </summary>
        public event Void_Object BeamAngleChanged;
        public event Void_Object TwistRateChange;
        public event Void_Object AlignmentXChange;
        public event Void_Object AlignmentYChange;
        public event Void_Object PixelScaleChange;

        /// <summary>
        /// Fixed at construction. This router has no ClientName.
        /// </summary>
        public string UniqueKey { get; } = Guid.NewGuid().ToString();
    }
}
