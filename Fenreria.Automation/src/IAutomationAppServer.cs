/*
 * Declares two parameterless callback delegates and a contract for getting automation instances by
 * ID, optionally with a server type and a GUI flag.
 */
using Fenreria.Interfaces.ConsoleService;

namespace Fenreria.Automation
{
    public delegate void NonRemotingCalibrationStatusDelegate();
    public delegate void newFrame();

    public interface IAutomationAppServer
    {
        IAutomationCLT GetV5Instance(string ID, ServerTypes appType, bool showGUI);
        IAutomationCLT GetV5Instance(string ID, bool showGUI);
        IAutomationCLT GetV5Instance(string ID);
        string[] GetV5Instances();
    }
}
