/*
 * Declares a provider that turns an input string into result partition info.
 */
namespace RingCoreProfiler.Interfaces.ResultEngine
{
    public interface IRingCoreResultPartitionInfoProvider
    {
        string CoerceResultPartitionInfo( string interfaceX );
    }
}
