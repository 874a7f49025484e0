/*
 * Decides whether the current Windows user may use an application type by checking two privilege
 * dictionaries, one keyed by application type name and one keyed by group name. GetPrivilegeHelper
 * hands out one shared instance, and the UserGroups property reads and caches the current
 * identity's groups on first use. Missing settings grant access: a null dictionary, an absent app
 * key, or a user in no listed group all count as allowed. The final answer needs both the app
 * check and the group check to pass.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using EvsaLix.Application;
using Fenreria.Interfaces.Privilege;

namespace Fenreria.Privileges
{
    /// <summary>
    /// Helper for handling data & access privileges
    /// </summary>
    public sealed class PrivilegeHelper : IPrivilegeHelper
    {
        /// <summary>
        /// Shared instance, assigned both by GetPrivilegeHelper and by the constructor itself.
        /// </summary>
        private static PrivilegeHelper _singleton = null;

        /// <summary>
        /// Stays null until first read; where translation is unsupported it stays null, so each
        /// read queries the identity again.
        /// </summary>
        private IdentityReferenceCollection _userGroups;

        /// <summary>
        /// Method to Create a singleton instance of this class
        /// </summary>
        public static PrivilegeHelper GetPrivilegeHelper()
        {
            if (_singleton == null)
            {
                _singleton = new PrivilegeHelper();
            }

            return _singleton;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        private PrivilegeHelper()
        {
            this.InitializeSettings();
            _singleton = this;
        }

        private void Revive()
        {
            if (_singleton == null)
            {
                this.InitializeSettings();
                _singleton = this;
            }
        }

        private void InitializeSettings()
        {
        }

        private IdentityReferenceCollection UserGroups
        {
            get
            {
                if (this._userGroups == null)
                {
                    WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent();
                    IdentityReferenceCollection ntAccountSids;
                    try
                    {
                        // Translate turns each group SID into an account reference whose Value is
                        // in DOMAIN\Name form.
                        ntAccountSids = currentIdentity.Groups.Translate(typeof (NTAccount));
                    }
                    catch (NotImplementedException)
                    {
                        // Mono does not list a Windows identity's groups (nor walk such a list):
                        // under it the user is in no group that a privilege names, so the
                        // application's privileges decide.
                        ntAccountSids = null;
                    }

                    this._userGroups = ntAccountSids;
                }
                return this._userGroups;
            }
            set 
            {
                this._userGroups = value;
            }
        }

        public bool IsAuthorized(ApplicationTypes applicationType, IPrivilegeDictionary appGroups, IPrivilegeDictionary userGroups)
        {

            string appGroupKey = applicationType.ToString();

            if (appGroupKey == null || appGroupKey == String.Empty)
            {
                return true;
            }

            if (appGroups == null)
            {
                return true;
            }

            if (userGroups == null)
            {
                return true;
            }

            // An application type with no entry in appGroups is allowed by default, while an entry
            // that is not a bool throws.
            bool isAuthorizedApp = true;
            if (appGroups.ContainsKey(appGroupKey))
            {
                try
                {
                    isAuthorizedApp = (bool)appGroups[appGroupKey];
                }
                catch
                {
                    throw new Exception("PrivilegesHelper::IsAuthorized() - appGroups setting is not a bool");
                }
            }

            bool isAuthorizedUser = false;
            bool userMatch = false;

            // A null group list is walked as empty, so no group can match.
            foreach (IdentityReference irUserGroup in (IEnumerable<IdentityReference>)UserGroups ?? new IdentityReference[0])
            {
                string sUserGroup = "";

                // Names are upper-cased and any domain prefix is dropped, e.g. "CORP\Admins"
                // becomes "ADMINS", and userGroups is looked up with that key.
                sUserGroup = irUserGroup.Value.ToUpper();
                if (sUserGroup.Contains("\\"))
                {
                    sUserGroup = sUserGroup.Substring(sUserGroup.LastIndexOf("\\") + 1);
                }

                if (userGroups.ContainsKey(sUserGroup))
                {
                    userMatch = true;
                    try
                    {
                        // One matching group set to true is enough: groups set to false and true
                        // together give true.
                        isAuthorizedUser |= (bool)userGroups[sUserGroup];
                    }
                    catch
                    {
                        throw new Exception("PrivilegesHelper::IsAuthorized() - userGroups setting is not a bool");
                    }
                }
            }

            // When none of the user's groups appear in userGroups, the user check passes and only
            // the app setting decides.
            isAuthorizedUser = userMatch ? isAuthorizedUser : true;

            return isAuthorizedApp && isAuthorizedUser;
        }
    }
}
