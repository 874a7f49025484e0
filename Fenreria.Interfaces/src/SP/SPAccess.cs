/*
 * Seven Boolean switches for SP camera features, and a change interface with one callback per
 * switch. Each callback is named after its property with "Changed" added. It carries no value,
 * only the sender.
 */
using System;

namespace Fenreria.Interfaces.SP
{
    public interface ISPAccess
    {
        Boolean FrameFormatOn
        {
            get;
            set;
        }

        Boolean FrameRateOn
        {
            get;
            set;
        }

        // External Gain and Brightness
        Boolean EGBOn
        {
            get;
            set;
        }

        Boolean TriggerOn
        {
            get;
            set;
        }

        Boolean CaptureOn
        {
            get;
            set;
        }

        Boolean SPInfoOn
        {
            get;
            set;
        }

        Boolean SPFWInfoOn
        {
            get;
            set;
        }
    }

    public interface ISPAccessChange : Fenreria.TreePattern.Interfaces.IServerChange, Fenreria.TreePattern.Interfaces.IUniqueKey
    {
        /// <summary>
        /// OneWay makes each callback fire-and-forget under .NET Remoting. The caller does not
        /// wait, and an exception in the listener does not reach it.
        /// </summary>
        [System.Runtime.Remoting.Messaging.OneWay]
        void FrameFormatOnChanged(Object sender);
        [System.Runtime.Remoting.Messaging.OneWay]
        void FrameRateOnChanged(Object sender);
        [System.Runtime.Remoting.Messaging.OneWay]
        void EGBOnChanged(Object sender);
        [System.Runtime.Remoting.Messaging.OneWay]
        void TriggerOnChanged(Object sender);
        [System.Runtime.Remoting.Messaging.OneWay]
        void CaptureOnChanged(Object sender);
        [System.Runtime.Remoting.Messaging.OneWay]
        void SPInfoOnChanged(Object sender);
        [System.Runtime.Remoting.Messaging.OneWay]
        void SPFWInfoOnChanged(Object sender);
    }
}
