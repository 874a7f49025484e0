/*
 * Describes running an external program: set StartInfo, call Start, then read ExitCode.
 */
namespace Fenreria.Sys;

public interface IProcess {
    Process.StartInformation StartInfo { get; }

    bool Start();

    int ExitCode { get; }
}
