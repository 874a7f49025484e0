namespace EvsaLix.Diagnostics
{
    /// <summary>
    /// The numbers rise with severity from 0 to 5, so a level compares by value as a threshold.
    /// </summary>
    public enum AppLogLevel
    {
        /// <summary>
        ///     Anything and everything you might want to know about
        ///     a running block of code.
        /// </summary>
        Verbose = 0,

        /// <summary>
        ///     Internal system events that aren't necessarily
        ///     observable from the outside.
        /// </summary>
        Debug = 1,

        /// <summary>
        ///     The lifeblood of operational intelligence - things
        ///     happen.
        /// </summary>
        Information = 2,

        /// <summary>
        ///     Service is degraded or endangered.
        /// </summary>
        Warning = 3,

        /// <summary>
        ///     Functionality is unavailable, invariants are broken
        ///     or data is lost.
        /// </summary>
        Error = 4,

        /// <summary>
        ///     Service is not responsive or unavailable.
        /// </summary>
        Fatal = 5,

        /// <summary>
        ///     Nothing is logged; also the level of a factory that is not set up yet.
        /// </summary>
        None = 6
    }
}
