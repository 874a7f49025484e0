/*
 * Relays beam-maker setting changes to whoever subscribed. Each ...Changed method raises its
 * matching event with the same sender, synchronously and on the calling thread. The router keeps
 * no setting values, only the name passed in and a key made once per instance, so a handler sees
 * only the sender object and reads any new value from it. Subscribers must attach before a change
 * is reported, because a report with no subscribers is simply dropped.
 */
using System;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared
{
    public class BMBeamMakerRouter : SingletonRefObject, IBeamMakerChange, IServerChange, IUniqueKey, IRouterChange
    {
        /// <summary>
        /// The name is stored without checks, null included. The key is a fresh GUID string, so two
        /// routers built with the same name still have different UniqueKey values.
        /// </summary>
        public BMBeamMakerRouter(string name)
        {
            ClientName = name;
            UniqueKey = Guid.NewGuid().ToString();
        }

        public void BeamSelectedChanged(object sender)
        {
            // The ?. reads the delegate once, so a handler removed during the call cannot cause a
            // null reference here. An exception thrown by a handler propagates to the caller and
            // stops the handlers after it.
            BeamSelectedChange?.Invoke(sender);
        }

        public void BeamTypeChanged(object sender)
        {
            BeamTypeChange?.Invoke(sender);
        }

        public void BeamAngleChanged(object sender)
        {
            BeamAngleChange?.Invoke(sender);
        }

        public void BeamWidthXChanged(object sender)
        {
            BeamWidthXChange?.Invoke(sender);
        }

        public void BeamWidthYChanged(object sender)
        {
            BeamWidthYChange?.Invoke(sender);
        }

        public void PixelBitsChanged(object sender)
        {
            PixelBitsChange?.Invoke(sender);
        }

        public void BeamToFrameScaleXChanged(object sender)
        {
            BeamToFrameScaleXChange?.Invoke(sender);
        }

        public void BeamToFrameScaleYChanged(object sender)
        {
            BeamToFrameScaleYChange?.Invoke(sender);

        }

        public void BeamIntensityScaleChanged(object sender)
        {
            BeamIntensityScaleChange?.Invoke(sender);
        }
        public event Void_Object BeamSelectedChange;
        public event Void_Object BeamTypeChange;
        public event Void_Object BeamAngleChange;
        public event Void_Object BeamWidthXChange;
        public event Void_Object BeamWidthYChange;
        public event Void_Object PixelBitsChange;
        public event Void_Object BeamToFrameScaleXChange;
        public event Void_Object BeamToFrameScaleYChange;
        public event Void_Object BeamIntensityScaleChange;

        public void PixelScaleXChanged(object sender) { PixelScaleXChange?.Invoke(sender); }
        public void PixelScaleYChanged(object sender) { PixelScaleYChange?.Invoke(sender); }
        public void BeamPowerChanged(object sender) { BeamPowerChange?.Invoke(sender); }
        public void BeamPhaseChanged(object sender) { BeamPhaseChange?.Invoke(sender); }
        /// <summary>
        /// The method and event names differ here: a location change raises BeamLocationChange, so
        /// subscribers attach to that event.
        /// </summary>
        public void BeamMakerLocationChanged(object sender) { BeamLocationChange?.Invoke(sender); }

        public event Void_Object PixelScaleXChange;
        public event Void_Object PixelScaleYChange;
        public event Void_Object BeamPowerChange;
        public event Void_Object BeamPhaseChange;
        public event Void_Object BeamLocationChange;
        public string UniqueKey { get; }
        public string ClientName { get; }
    }
}
