namespace Fenreria.Interfaces.Talnezo
{
    /// <summary>
    /// Visibility of Talnezo objects
    /// </summary>
    public enum TalnezoVisibility
    {
        /// <summary>
        /// Visibility of FRAMEFORMAT_PRIVILEGE
        /// </summary>
        FRAMEFORMAT_PRIVILEGE,
        /// <summary>
        /// Visibility of EGB_PRIVILEGE
        /// </summary>
        EGB_PRIVILEGE,
        /// <summary>
        /// Visibility of TRIGGER_PRIVILEGE
        /// </summary>
        TRIGGER_PRIVILEGE,
        /// <summary>
        /// Visibility of CAPTURE_PRIVILEGE
        /// </summary>
        CAPTURE_PRIVILEGE,
        /// <summary>
        /// Visibility of INFO_PRIVILEGE
        /// </summary>
        INFO_PRIVILEGE,
        /// <summary>
        /// Visibility of FW_INFO_PRIVILEGE
        /// </summary>
        FW_INFO_PRIVILEGE,
        /// <summary>
        /// Visibility of EX_CONTROL_PRIVILEGE
        /// </summary>
        EX_CONTROL_PRIVILEGE,
        /// <summary>
        /// Visibility of CORRECTION_FILE_PRIVILEGE
        /// </summary>
        CORRECTION_FILE_PRIVILEGE,

        // The names under which the Talnezo user interface's panels (120) keep whether they are
        // shown.
        Capture = CAPTURE_PRIVILEGE,
        Cooling = EX_CONTROL_PRIVILEGE,
        TalnezoCorrectionVisibility = CORRECTION_FILE_PRIVILEGE,
        TalnezoEGBUI = EGB_PRIVILEGE,
    }
}
