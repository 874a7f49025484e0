namespace Fenreria.Interfaces.Talnezo
{
    /// <summary>
    /// Available interfaces for Talnezo Cameras
    /// </summary>
    public enum TalnezoCameraInterfaces
    {
        /// <summary>
        /// Access top-level talnezo camera operations
        /// </summary>
        TALNEZO_ACCESS,
        /// <summary>
        /// Access camera firmware version and firmware update operations
        /// </summary>
        CAMERA_API,
        /// <summary>
        /// Access for silent streaming. Used only for camera firmware update.
        /// </summary>
        MESSAGE,
        /// <summary>
        /// Access to customizable pattern
        /// </summary>
        EX_CONTROL,
        /// <summary>
        /// Access for serial number operations
        /// </summary>
        SERIAL_NUMBER,
        /// <summary>
        /// Data model interface
        /// </summary>
        TALNEZO_CAM
    }
}
