namespace Fenreria.Interfaces.Quabevel
{
    //
    // Just for framework testing.   The highly structured
    // version information would otherwise need to be accessed
    // field by field making testing a little cumbersome.   But
    // now we just need another fake.
    //
    public interface IQuabevelInfo
    {
        /// <summary>
        /// Returned as one struct so a fake can supply all version fields at once.
        /// </summary>
        LucamFormattedVersion LucamInfo { get; }
    }
}
