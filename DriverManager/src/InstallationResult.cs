using Microsoft.Deployment.WindowsInstaller;

namespace DriverManager
{
    /// <summary>
    /// The outcome of one installation or removal: the exit code of the setup program or of
    /// msiexec, or a state given directly, such as Broken for an installation the user declined.
    /// </summary>
    public class InstallationResult
    {
        private const int ERROR_SUCCESS = 0;
        private const int ERROR_INSTALL_FAILURE = 1603;
        private const int ERROR_SUCCESS_REBOOT_REQUIRED = 3010;

        public InstallationResult(int exitCode)
        {
            ExitCode = exitCode;
            // 0 and 3010 are the Windows Installer's codes for success; any other code failed.
            State = exitCode == ERROR_SUCCESS || exitCode == ERROR_SUCCESS_REBOOT_REQUIRED ? InstallState.Default : InstallState.Broken;
        }

        public InstallationResult(InstallState state)
        {
            State = state;
            ExitCode = state == InstallState.Broken ? ERROR_INSTALL_FAILURE : ERROR_SUCCESS;
        }

        public int ExitCode { get; }

        public InstallState State { get; }

        public bool RebootRequired => ExitCode == ERROR_SUCCESS_REBOOT_REQUIRED;

        public bool Failed => State == InstallState.Broken;
    }
}
