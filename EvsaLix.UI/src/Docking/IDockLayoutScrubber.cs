namespace EvsaLix.UI.Docking
{
    /// <summary>
    /// Checks the docking layouts that the shell saves and restores.
    /// </summary>
    public interface IDockLayoutScrubber
    {
        /// <summary>
        /// The layout a program starts with.
        /// </summary>
        string DefaultLayout { get; }

        /// <summary>
        /// The layout to restore, or null when it is not fit to restore.
        /// </summary>
        string ScrubLayout(string layout);
    }
}
