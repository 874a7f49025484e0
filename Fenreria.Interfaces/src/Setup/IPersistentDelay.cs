using NS = EvsaLix.Configuration;  


namespace Fenreria.Interfaces.Setup
{
	/// <summary>
	/// This is to fix a problem that occurs when loading either a setup file or a data file that causes events to occur
    /// that modify the controls on a form. We need the events to occur, but don't want to save anything to a file or iso-store. 
    /// Having UI action cause settings to be stored; causes the stored values in a file/iso-store (read from a setup or data file)
    /// to be overwritten when done with this state. To avoid this, UI interactions are made to point to different code the 
    /// normally applies their settings. This is a temporary state from which to escape from when done loading a setup/data file.
	/// </summary>
    public interface IPersistentDelay: NS.IPersistent
    {
        /// <summary>
        /// While true, UI events raised during a load must not write settings; set it back to false
        /// once loading ends.
        /// </summary>
        bool SuspendNotifications
        {
            set;
        }
    }
}
