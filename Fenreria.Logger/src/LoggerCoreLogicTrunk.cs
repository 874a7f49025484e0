/*
 * Serves logger services and panel privileges on request, and falls back to a main trunk for names
 * it cannot answer. A request for any of the four logger interfaces builds all four together on
 * first use. That build first runs SetPrivilege, which fixes the privilege tables and stores one
 * bool per panel key in the same interface dictionary. GetEnabled later reads those bools back
 * through GetInterfaceX. The privilege helper is created on its first request, and a request for
 * the privilege interface is answered with the trunk itself.
 */
using System;
using EvsaLix.Application;
using EvsaLix.Extensions;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.Privilege;
using Fenreria.Privileges;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Logger
{
    public class LoggerCoreLogicTrunk : CoreLogicTrunk, IPrivilege
    {
        /// <summary>
        /// Lookups that neither this trunk nor its base resolve are handed to this trunk. Services
        /// built here receive this trunk rather than the main one, so they reach application-wide
        /// interfaces through this fallback.
        /// </summary>
        private readonly ISupportGetInterfaceX _mainTrunk;
        /// <summary>
        /// Per-panel privileges in effect, with one entry for each key of _appPrivilege;
        /// MakeUserPrivilege builds it lazily.
        /// </summary>
        private IPrivilegeDictionary _userPrivilege;
        /// <summary>
        /// Default privileges per panel key, built once by MakeAppPrivilege. Its keys decide which
        /// panels SetPrivilege accepts and registers.
        /// </summary>
        private IPrivilegeDictionary _appPrivilege;

        public LoggerCoreLogicTrunk(ISupportGetInterfaceX mainTrunk)
        {
            _mainTrunk = mainTrunk;
        }

        public override object GetInterfaceX(string interfaceX)
        {
            // The four names share one build. The first request for any of them creates all four,
            // and the factory key marks that the build has run, so later requests skip
            // CreateLogger.
            if (interfaceX == LoggerInterfaces.LOGGING_PERSISTER_FACTORY.ToString() ||
                interfaceX == LoggerInterfaces.LOGGER_SUBSCRIPTION.ToString() ||
                interfaceX == LoggerInterfaces.LOGGER.ToString() ||
                interfaceX == LoggerInterfaces.PARTITION_LOGGER.ToString())
            {
                if (!_interfaceDict.ContainsKey(LoggerInterfaces.LOGGING_PERSISTER_FACTORY.ToString()))
                    CreateLogger();
            }

            // No return here: once the helper is added, the base lookup below finds it, as it does
            // the logger services.
            if (interfaceX == PrivilegeHelperInterfaces.PRIVILEGE_HELPER.ToString())
                CreatePrivilegeHelper();

            // The trunk implements IPrivilege itself, so it is returned directly rather than
            // stored in the interface dictionary.
            if (interfaceX == PrivilegeInterfaces.IPRIVILEGE.ToString())
                return this;

            // Null from the base lookup means the name is not held here, so the main trunk is
            // asked; its answer, null included, is returned as is.
            return base.GetInterfaceX(interfaceX) ?? _mainTrunk.GetInterfaceX(interfaceX);
        }

        protected virtual void CreateLogger()
        {
            // Runs before the services are added, so the per-panel bool entries exist from the
            // start. The empty dictionary matches no key, so user privileges stay at their empty
            // defaults and only authorization is computed.
            SetPrivilege(new PrivilegeDictionary());

            // The factory is added first; its key is what GetInterfaceX checks to decide whether
            // this build has already run.
            AddInterfaceX(LoggerInterfaces.LOGGING_PERSISTER_FACTORY.ToString(), new LoggingPersisterFactory(this));
            AddInterfaceX(LoggerInterfaces.LOGGER_SUBSCRIPTION.ToString(), new LoggerSubscription(this));
            AddInterfaceX(LoggerInterfaces.PARTITION_LOGGER.ToString(), new PartitionLogger(this));
            AddInterfaceX(LoggerInterfaces.LOGGER.ToString(), new Logger(this));
        }

        private void CreatePrivilegeHelper()
        {
            // The guard keeps the helper from being added again when it is requested repeatedly.
            if (!_interfaceDict.ContainsKey(PrivilegeHelperInterfaces.PRIVILEGE_HELPER.ToString()))
                AddInterfaceX(PrivilegeHelperInterfaces.PRIVILEGE_HELPER.ToString(),
                              PrivilegeHelper.GetPrivilegeHelper());
        }

        #region IPrivilege

        /// <summary>
        /// gets the privileges for the LogicTrunk
        /// </summary>
        /// <returns> The Privileges for the trunk.  This dictionary will contain dictionaries for each panel that
        /// has privileges associated with it. </returns>
        public IPrivilegeDictionary GetPrivilege()
        {
            // Builds both tables on the first call. The dictionary returned is the trunk's own
            // field, not a new table.
            MakeUserPrivilege();
            return _userPrivilege;
        }

        public void GetPrivilege(ref IPrivilegeDictionary privileges)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Creates the Default Application Privileges
        /// </summary>
        private void MakeAppPrivilege()
        {
            // Built only once. Each key names a panel and maps to a dictionary of that panel's
            // flags; LOGGING_PRIVILEGE has none, and both image ribbon-bar keys map to a
            // dictionary with BEAM_MIC false.
            if (_appPrivilege == null)
            {
                _appPrivilege = new PrivilegeDictionary();

                var logging = new PrivilegeDictionary();
                _appPrivilege["LOGGING_PRIVILEGE"] = logging;

                var image2D = new PrivilegeDictionary();
                image2D["BEAM_MIC"] = false;
                _appPrivilege["LOGGER_2DIMAGE_RIBBONBAR_PRIVILEGE"] = image2D;

                var image3D = new PrivilegeDictionary();
                image3D["BEAM_MIC"] = false;
                _appPrivilege["LOGGER_3DIMAGE_RIBBONBAR_PRIVILEGE"] = image2D;
            }
        }

        /// <summary>
        /// Create the local Privileges based on the current applications privileges.
        /// </summary>
        private void MakeUserPrivilege()
        {
            MakeAppPrivilege();
            // The user table mirrors the keys of the application table with empty dictionaries, so
            // every panel key has an entry for IsAuthorized even before any privileges are set.
            if (_userPrivilege == null)
            {
                _userPrivilege = new PrivilegeDictionary();
                foreach (string key in _appPrivilege.Keys)
                {
                    _userPrivilege[key] = new PrivilegeDictionary();
                }
            }
        }

        /// <summary>
        /// Sets the privileges for the LogicTrunk
        /// </summary>
        /// <param name="privilege"> This is a PrivilegeDictionary whose keys correspond to the interfaceX-es of the
        /// panel whose privileges are to be set. </param>
        public void SetPrivilege(IPrivilegeDictionary privilege)
        {
            // Ensures both tables exist, since the loops below index _userPrivilege by every
            // application key.
            MakeUserPrivilege();

            if (privilege != null)
            {
                // Only keys known to the application table are taken. For example, a dictionary
                // holding LOGGING_PRIVILEGE and an unknown key replaces only the LOGGING_PRIVILEGE
                // entry. A null argument copies nothing but still recomputes authorization below.
                foreach (string key in _appPrivilege.Keys)
                {
                    if (privilege.ContainsKey(key))
                    {
                        try
                        {
                            _userPrivilege.Remove(key);
                        }
                        catch
                        {
                            // Ignore errors, if is wasn't there previously 
                        }
                        _userPrivilege[key] = privilege[key];
                    }
                }
            }
            // Asking for the helper by name also creates it on first use, through GetInterfaceX.
            var authChecker = GetInterfaceX(PrivilegeHelperInterfaces.PRIVILEGE_HELPER.ToString()) as IPrivilegeHelper;
            foreach (string key in _appPrivilege.Keys)
            {
                // Without a helper, every panel counts as authorized.
                var authorized = true;
                if (authChecker != null)
                {
                    var cur = this.GetInterface<IApplicationInfo>(ApplicationInterfaces.APPLICATION_INFO.ToString());
                    authorized = authChecker.IsAuthorized(cur.ApplicationType, _appPrivilege[key] as IPrivilegeDictionary,
                                                          _userPrivilege[key] as IPrivilegeDictionary);
                }
                // Each panel key is stored as a bool interface under its own name, which is what
                // GetEnabled reads back.
                AddInterfaceX(key, authorized);
            }
        }

        public bool GetEnabled(string panel)
        {
            try
            {
                // The lookup falls back to the main trunk, so a panel name not held here can still
                // resolve there; only a bool result decides the answer.
                var threadPrivilege = GetInterfaceX(panel);
                if (threadPrivilege is bool)
                {
                    return (bool)threadPrivilege;
                }
            }
            catch
            {
                //Ignore the error if the panel is not defined.
            }
            // An unknown panel, a non-bool value or a failing lookup leaves the panel enabled.
            return true;
        }

        public bool GetEnabled(ApplicationTypes applicationType, String panel)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
