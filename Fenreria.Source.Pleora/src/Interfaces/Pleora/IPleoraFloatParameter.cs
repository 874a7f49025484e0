namespace Fenreria.Interfaces.Pleora
{
    /// <summary>
    /// Value, Max and Min are single-precision floats, so any GenICam double range is narrowed when
    /// read through this interface.
    /// </summary>
    public interface IPleoraFloatParameter
    {
        /// <summary>Pleora GenICam Float Value</summary>
        float Value { set; get; }

        /// <summary>Maximum Pleora GenICam Float Value</summary>
        float Max { get; }

        /// <summary>Minimum Pleora GenICam Float Value</summary>
        float Min { get; }
    }
}
