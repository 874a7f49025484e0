using Fenreria.Interfaces.Setup;
using Fenreria.TreePattern;

namespace Fenreria.Interfaces.SP
{
    // SPVisibility
    public enum SPVisibility
    {
        /// <summary>
        /// Values are implicit, so inserting or reordering entries renumbers every later privilege.
        /// </summary>
        FRAMEFORMAT_PRIVILEGE,
        EGB_PRIVILEGE,
        TRIGGER_RIBBONBAR_PRIVILEGE,
        CAPTURE_PRIVILEGE,
        INFO_PRIVILEGE,
        FW_INFO_PRIVILEGE,

        // The names under which the SP user interface's panels (116) keep whether they are shown.
        CaptureUI = CAPTURE_PRIVILEGE,
        TRIGGER = TRIGGER_RIBBONBAR_PRIVILEGE,
    } //SPVisibility

} // namespace SP
