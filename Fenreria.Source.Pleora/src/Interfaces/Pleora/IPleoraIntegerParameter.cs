namespace Fenreria.Interfaces.Pleora
{
    /// <summary>
    /// I prefer that these objects are stateless.  The value is "discoverable" by asking the device itself.  Caching
    /// the value could be an error and hide "someone else's change" ... maybe.
    ///</summary>
    public interface IPleoraIntegerParameter
    {
        ///<summary>Pleora GenICam Integer Value</summary>
        long Value { get; set; }

        ///<summary>Maximum Pleora GenICam Integer Value</summary>
        long Max { get; }

        ///<summary>Minimum Pleora GenICam Integer Value</summary>
        long Min { get; }

        ///<summary>Suggested incremental value allowed in GenICam Integer Value</summary>
        long Incr { get; }
    }
}
