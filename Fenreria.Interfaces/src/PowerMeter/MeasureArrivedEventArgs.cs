using System;

namespace Fenreria.Interfaces.PowerMeter
{
    /// <summary>
    /// A single reading from a power meter channel.
    /// </summary>
    public struct _MeasureArrivedStruct
    {
        /// <summary>
        /// A handle to a specific power meter device
        /// </summary>
        public short DeviceHandle;
        /// <summary>
        /// A specific channel on the power meter device
        /// </summary>
        public short Channel;
        // There is a C++ like time structure that could be filled out, but
        // its easier to use the .Net time and just delay converting to the
        // device time until we need to.
        public Double Time;
        /// <summary>
        /// The value from the power meter  - Joules/cm^2 for the PM150
        /// </summary>
        public Double Value;
        /// <summary>
        /// A character string conveying the units of the reading - may be useful
        /// </summary>
        public String Units;
        /// <summary>
        /// Status is kept as a Double.
        /// </summary>
        public Double Status;

        public _MeasureArrivedStruct(Int16 deviceHandle, Int16 channel, Double time, Double  value, String units, Double status)
        {
            this.DeviceHandle = deviceHandle;
            this.Channel = channel;
            this.Time = time;
            this.Value = value;
            this.Units = units;
            this.Status = status;
        }
    }
    /// <summary>
    /// Event arguments that carry one measurement from a power meter's driver to its selector. No
    /// WPF event route takes them, so they are plain event arguments, which the drivers can raise
    /// where WPF is not there (Mono).
    /// </summary>
    public class MeasureArrivedEventArgs : EventArgs
    { 
		public _MeasureArrivedStruct Measurement;
	}
}
