/*
 * Holds the string keys of three result groups: ring-core, ring and core.
 */
namespace RingCoreProfiler.Interfaces.ResultEngine
{
    public static class RingCoreResultGroups
    {
        public const string RingCore = "RingCoreGroup";
        public const string Ring = "RingGroup";
        public const string Core = "CoreGroup";
    }
}
