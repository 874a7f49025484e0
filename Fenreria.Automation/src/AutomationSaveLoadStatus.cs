namespace Fenreria.Automation
{

    // ****************************************
    // Name    AutomationSaveLoadStatus             
    //
    /// <summary>Status returned from saving or loading a file.</summary> 
    
    public enum AutomationSaveLoadStatus
    {
        /// <summary>Ran successfully </summary>
        SUCCESS,
        /// <summary>The loading file doesn't exist</summary>
        DOESNT_EXIST,
        /// <summary>There was a Save or Load error</summary>
        PERSISTENCE_ERROR,
        /// <summary>File is read only</summary>
        READ_ONLY,
        /// <summary>File is the wrong type</summary>
        FILETYPE_ERROR,
    }
}
