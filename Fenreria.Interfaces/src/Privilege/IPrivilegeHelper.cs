/*
 * Declares a helper that judges an application type against two privilege dictionaries. It also
 * declares the minimal string-keyed dictionary those privileges travel in, with add, lookup,
 * indexing, key listing and removal.
 */
using System.Collections.Generic;
using EvsaLix.Application;

namespace Fenreria.Interfaces.Privilege
{
    public enum PrivilegeHelperInterfaces
    {
        PRIVILEGE_HELPER
    }

    public interface IPrivilegeHelper
    {
        // Returns true if at least one app is checked
        bool IsAuthorized(ApplicationTypes applicationType, 
                          IPrivilegeDictionary apps, 
                          IPrivilegeDictionary userGroups);
    }

    public interface IPrivilegeDictionary
    {
        void Add(string key, object value);


        bool ContainsKey(string key);

        object this[string key] { get; set; }

        System.Collections.ICollection Keys { get; }



        void Remove(string key);
    }
}
