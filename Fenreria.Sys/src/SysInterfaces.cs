/*
 * Lists system interface kinds; PROCESS is the only member.
 */
namespace Fenreria.Sys;

public enum SysInterfaces {
    PROCESS,
}
