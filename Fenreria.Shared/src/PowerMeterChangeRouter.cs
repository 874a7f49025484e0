/*
 * Six small routers relay power-meter notifications, one per kind of change: meter, enumeration,
 * channel, trigger, scale and wavelength. Each holds a get-only UniqueKey set once in its
 * constructor from a new GUID. Each raises its events synchronously when the matching method is
 * called. PowerMeterChangeRouter differs in that a full meter change also fans out to its range
 * and wavelength events.
 */
using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using IServerChange = Fenreria.TreePattern.Interfaces.IServerChange;

namespace Fenreria.Shared
{
    public class PowerMeterChangeRouter
        : SingletonRefObject,
            IPowerMeterChange
    {
        public event Void_Object PMChanging;
        public event Void_Object PMChanged;
        public event Void_Object RangeChanged;
        public event Void_Object WaveLengthChanged;

        /// <summary>
        /// Gives each instance its own GUID key; the property has no setter, so the key cannot
        /// change afterwards.
        /// </summary>
        public PowerMeterChangeRouter()
        {
            UniqueKey = Guid.NewGuid().ToString();
        }

        public void PowerMeterChanging(object sender)
        {
            if (PMChanging != null)
            {
                PMChanging(sender);
            }
        }

        /// <summary>
        /// Raises PMChanged first, then RangeChanged, then WaveLengthChanged, all with the same
        /// sender, so a subscriber to range or wavelength alone still hears about a meter change. A
        /// handler that throws stops the rest: an exception from a PMChanged handler propagates out
        /// before RangeChange and WavelengthChange run.
        /// </summary>
        public void PowerMeterChanged(object sender)
        {
            if (PMChanged != null)
            {
                PMChanged(sender);
            }

            RangeChange(sender);
            WavelengthChange(sender);
        }

        /// <summary>
        /// Also callable on its own when only the range changed; PMChanged does not fire in that
        /// case.
        /// </summary>
        public void RangeChange(object sender)
        {
            if (RangeChanged != null)
            {
                RangeChanged(sender);
            }
        }

        /// <summary>
        /// Raises this router's own WaveLengthChanged, which is separate from the event of the same
        /// name on PowerMeterWavelengthChangeRouter; subscribing to one does not deliver the other.
        /// </summary>
        public void WavelengthChange(object sender)
        {
            if (WaveLengthChanged != null)
            {
                WaveLengthChanged(sender);
            }
        }

        public string UniqueKey { get; }
    }

    public class PowerMeterEnumeratorChangeRouter
        : SingletonRefObject,
            IPowerMeterEnumeratorChange
    {
        public event Void_Object PowerMetersEnumerated;

        public PowerMeterEnumeratorChangeRouter()
        {
            UniqueKey = Guid.NewGuid().ToString();
        }

        public string UniqueKey { get; }

        public void NotifyPowerMetersEnumerated(object sender)
        {
            if (PowerMetersEnumerated != null)
            {
                PowerMetersEnumerated(sender);
            }
        }
    }

    public class PowerMeterChannelChangeRouter
        : SingletonRefObject,
            IPowerMeterChannelChange
    {
        public event Void_Object ChannelChanged;

        public PowerMeterChannelChangeRouter()
        {
            UniqueKey = Guid.NewGuid().ToString();
        }

        public void PowerMeterChannelChanged(object sender)
        {
            if (ChannelChanged != null)
            {
                ChannelChanged(sender);
            }
        }

        public string UniqueKey { get; }
    }

    public class PowerMeterTriggerChangeRouter
        : SingletonRefObject,
            IPowerMeterTriggerChange
    {
        public event Void_Object TriggerChanged;

        public PowerMeterTriggerChangeRouter()
        {
            UniqueKey = Guid.NewGuid().ToString();
        }

        public void PowerMeterTriggerChanged(object sender)
        {
            if (TriggerChanged != null)
            {
                TriggerChanged(sender);
            }
        }

        public string UniqueKey { get; }
    }

    public class PowerMeterScaleChangeRouter
        : SingletonRefObject,
            IPowerMeterScaleChange
    {
        public event Void_Object ScaleChanged;

        public PowerMeterScaleChangeRouter()
        {
            UniqueKey = Guid.NewGuid().ToString();
        }

        public void PowerMeterScaleChanged(object sender)
        {
            if (ScaleChanged != null)
            {
                ScaleChanged(sender);
            }
        }

        public string UniqueKey { get; }
    }

    /// <summary>
    /// Its WaveLengthChanged fires only from PowerMeterWavelengthChanged, never from
    /// PowerMeterChangeRouter.PowerMeterChanged.
    /// </summary>
    public class PowerMeterWavelengthChangeRouter
        : SingletonRefObject,
            IPowerMeterWavelengthChange
    {
        public event Void_Object WaveLengthChanged;

        public PowerMeterWavelengthChangeRouter()
        {
            UniqueKey = Guid.NewGuid().ToString();
        }

        public void PowerMeterWavelengthChanged(object sender)
        {
            if (WaveLengthChanged != null)
            {
                WaveLengthChanged(sender);
            }
        }

        public string UniqueKey { get; }
    }
}
