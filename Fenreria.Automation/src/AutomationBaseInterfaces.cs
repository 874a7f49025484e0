/*
 * Defines the string keys that automation code passes to GetInterfaceX; each constant's value
 * equals its own name.
 */
namespace Fenreria.Automation
{
    /// <summary>
    /// Holds only constants. AutomationBaseCLT compares requests against these keys with ordinal
    /// string equality, so spelling and case must match exactly.
    /// </summary>
    public class AutomationBaseInterfaces
    {
        public const string AUTOMATION_SAVELOAD_SETUP = "AUTOMATION_SAVELOAD_SETUP";
        public const string AUTOMATION_SAVELOAD_DATA = "AUTOMATION_SAVELOAD_DATA";
        public const string AUTOMATION_EXPORT = "AUTOMATION_EXPORT";
        public const string AUTOMATION_DATA_SOURCE = "AUTOMATION_DATA_SOURCE";
        public const string AUTOMATION_PROCESSOR = "AUTOMATION_PROCESSOR";
        public const string AUTOMATION_RESULTS_PRIORITY = "AUTOMATION_RESULTS_PRIORITY";
        /// <summary>
        /// This key and the FRAME_INFO, SPATIAL, LOGGER and TRUNK keys have no branch in
        /// AutomationBaseCLT.GetInterfaceX.
        /// </summary>
        public const string AUTOMATION_RESULTS_POWER_ENERGY = "AUTOMATION_RESULTS_POWER_ENERGY";
        public const string AUTOMATION_RESULTS_FRAME_INFO = "AUTOMATION_RESULTS_FRAME_INFO";
        public const string AUTOMATION_RESULTS_SPATIAL = "AUTOMATION_RESULTS_SPATIAL";
        public const string AUTOMATION_AUTO_APERTURE = "AUTOMATION_AUTO_APERTURE";
        public const string AUTOMATION_FRAME_BUFFER = "AUTOMATION_FRAME_BUFFER";
        /// <summary>
        /// Resolves to the same AutomationFrameBuffer type as AUTOMATION_FRAME_BUFFER, but is
        /// cached as a separate object.
        /// </summary>
        public const string AUTOMATION_COMMENTING = "AUTOMATION_COMMENTING";
        public const string AUTOMATION_DATA_SOURCE_EGB = "AUTOMATION_DATA_SOURCE_EGB";
        public const string AUTOMATION_POWER_ENERGY = "AUTOMATION_POWER_ENERGY";
        public const string AUTOMATION_LOGGER = "AUTOMATION_LOGGER";
        public const string AUTOMATION_DATA_SOURCE_EXTERNAL_TRIGGER = "AUTOMATION_DATA_SOURCE_EXTERNAL_TRIGGER";
        public const string AUTOMATION_DATA_SOURCE_VIDEO_TRIGGER = "AUTOMATION_DATA_SOURCE_VIDEO_TRIGGER";
        public const string AUTOMATION_MANUAL_APERTURE = "AUTOMATION_MANUAL_APERTURE";
        public const string AUTOMATION_OPTICAL_SCALE = "AUTOMATION_OPTICAL_SCALE";
        public const string AUTOMATION_CALIBRATION = "AUTOMATION_CALIBRATION";
        public const string AUTOMATION_TRUNK = "AUTOMATION_TRUNK";
        public const string AUTOMATION_INSTANCE = "AUTOMATION_INSTANCE";
        public const string AUTOMATION_BEAM_GAGE_TRUNK = "AUTOMATION_BEAM_GAGE_TRUNK";
        public const string AUTOMATION_BLOOMING_CORRECTION = "AUTOMATION_BLOOMING_CORRECTION";
    }
}
