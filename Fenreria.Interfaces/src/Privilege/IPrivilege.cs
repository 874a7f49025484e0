/*
 * Lets a component read and replace its privilege dictionary and report whether a named panel is
 * enabled, optionally per application type.
 */
using EvsaLix.Application;

namespace Fenreria.Interfaces.Privilege
{
    public enum PrivilegeInterfaces
    {
        IPRIVILEGE
    }

    public interface IPrivilege
    {
        IPrivilegeDictionary GetPrivilege();
        
        void SetPrivilege(IPrivilegeDictionary privilege);
        
        bool GetEnabled(ApplicationTypes applicationType, string panel);
        
        bool GetEnabled(string panel);
    }
}
