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
        TALNEZO_CAM,

        // The names under which the Talnezo cameras' trunk (119) holds its API, its message to the
        // user, its extended control and the connected camera's serial number and model interface.
        TALNEZO_API,
        TALNEZO_SERVER_MESSAGE,
        TALNEZO_EXCONTROL,
        TALNEZO_SERIAL_NUMBER,
        XENETH_INTERFACE,
    }
}
