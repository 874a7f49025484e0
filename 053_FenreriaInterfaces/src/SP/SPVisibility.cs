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
    } //SPVisibility

} // namespace SP
