/*
 * Runs an external program synchronously: the caller fills StartInfo, then Start copies it into
 * one System.Diagnostics.Process, launches it and blocks until exit.
 */
namespace Fenreria.Sys;

public class Process : IProcess {
    private System.Diagnostics.Process _process = new();
    private StartInformation _info = new();

    public class StartInformation {
        private string _name;
        public string FileName {
            get => _name;
            set => _name = value;
        }

        private string _args;
        public string Arguments {
            get => _args;
            set => _args = value;
        }
    }

    public bool Start() {
        _process.StartInfo.FileName = _info.FileName;
        _process.StartInfo.Arguments = _info.Arguments;
        if (!_process.Start())
            return false;
        // Waiting first is required, because ExitCode cannot be read before the process exits.
        _process.WaitForExit();
        // Success means exit code 0; a nonzero code gives false although the program ran.
        return ExitCode == 0;
    }

    public Process.StartInformation StartInfo => _info;

    public int ExitCode => _process.ExitCode;
}
