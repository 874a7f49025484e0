namespace RingCoreProfiler.Shared
{
    /// <summary>
    /// The ids of the ring-core engine's partitions (034), as the partition manager gives them: the full frame keeps
    /// the master id, and the core and ring-core partitions, created in that order after it, the first two free ids.
    /// </summary>
    public static class PartitionIds
    {
        public const string FULL_FRAME = "FULL_FRAME";
        public const string CoreRegionOfInterest = "P1";
        public const string RingCoreRegion = "P2";
    }
}
