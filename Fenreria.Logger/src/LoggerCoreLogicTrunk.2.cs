/*
 * Creates the logger's services on demand and turns privilege settings into per-privilege enabled
 * flags. A request for any of the four logger interfaces builds all four together through
 * CreateLogger, and requests this trunk cannot answer go to the main trunk passed in at
 * construction. Privileges come in two layers: fixed application-level dictionaries built once,
 * and user-level dictionaries merged in by SetPrivilege. SetPrivilege then asks the privilege
 * helper, when one can be resolved, whether each privilege is authorized, and stores the answer as
 * a bool entry under the privilege's name. GetEnabled reads those entries back.
 */
using EvsaLix.Application;
using EvsaLix.Diagnostics.Logger;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Editor;
using Fenreria.Interfaces.Localizer;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.Privilege;
using Fenreria.Logger.Properties;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using Fenreria.Privileges;
using Fenreria.Interfaces.DataSourceManager;

namespace Fenreria.Logger
{
    public class LoggerCoreLogicTrunk :
        CoreLogicTrunk,
        IPrivilege
    {
        /// <summary>
        /// Fallback lookup for any interface name that neither this trunk nor its base resolves.
        /// </summary>
        readonly ISupportGetInterfaceX _mainTrunk;
        /// <summary>
        /// User-level privilege dictionaries, one per application-level key; built lazily by
        /// MakeUserPrivilege.
        /// </summary>
        IPrivilegeDictionary _userPrivilege;
        /// <summary>
        /// Fixed application-level privilege dictionaries, built once by MakeAppPrivilege; their
        /// keys decide which privileges SetPrivilege handles.
        /// </summary>
        IPrivilegeDictionary _appPrivilege;

        public LoggerCoreLogicTrunk(ISupportGetInterfaceX mainTrunk)
        {
            _mainTrunk = mainTrunk;
        }
        public override object GetInterfaceX(string interfaceX)
        {
            if (interfaceX == LoggerInterfaces.ILoggingPersisterFactory.ToString() ||
                interfaceX == LoggerInterfaces.ILoggerSubscription.ToString() ||
                interfaceX == LoggerInterfaces.IPartitionLogger.ToString() ||
                interfaceX == LoggerInterfaces.ILogger.ToString())
            {
                // Only the persister factory key is checked because CreateLogger adds all four
                // interfaces together, so its presence means the other three exist as well.
                if (!_interfaceDict.ContainsKey(LoggerInterfaces.ILoggingPersisterFactory.ToString()))
                {
                    CreateLogger();
                }
            }
            if (interfaceX == PrivilegeHelperInterfaces.IPrivilegeHelper.ToString())
            {
                CreatePrivilegeHelper();
            }
            if (interfaceX == PrivilegeInterfaces.IPrivilege.ToString()) return this;
            // Lookup order is this trunk's dictionary first, then the main trunk; a null from both
            // is returned to the caller.
            return base.GetInterfaceX(interfaceX) ??
                _mainTrunk.GetInterfaceX(interfaceX);
        }
        protected virtual void CreateLogger()
        {
            // Privileges are set first, so the bool entry for each privilege is stored before the
            // logger components are constructed with this trunk.
            SetPrivilege(new PrivilegeDictionary());
            AddInterfaceX(LoggerInterfaces.ILoggingPersisterFactory.ToString(), new LoggingPersisterFactory(this));
            AddInterfaceX(LoggerInterfaces.ILoggerSubscription.ToString(), new LoggerSubscription(this));
            AddInterfaceX(LoggerInterfaces.IPartitionLogger.ToString(), new PartitionLogger(this));
            AddInterfaceX(LoggerInterfaces.ILogger.ToString(), new Logger(this));
        }
        /// <summary>
        /// Adds the helper only once; later requests for it return the stored instance from the
        /// base lookup.
        /// </summary>
        void CreatePrivilegeHelper()
        {
            if (!_interfaceDict.ContainsKey(PrivilegeHelperInterfaces.IPrivilegeHelper.ToString()))
            {
                AddInterfaceX(PrivilegeHelperInterfaces.IPrivilegeHelper.ToString(), PrivilegeHelper.GetPrivilegeHelper());
            }
        }
        #region IPrivilege       
        public IPrivilegeDictionary GetPrivilege()
        {
            MakeUserPrivilege();
            return _userPrivilege;
        }

        public void GetPrivilege(ref IPrivilegeDictionary privileges)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Runs once; later calls keep the existing dictionaries.
        /// </summary>
        void MakeAppPrivilege()
        {
            if (_appPrivilege == null)
            {
                _appPrivilege = new PrivilegeDictionary();

                IPrivilegeDictionary accessUserRights = new PrivilegeDictionary();
                accessUserRights[ApplicationTypes.PtrUserView.ToString()] = false;
                _appPrivilege[RibbonDockUIPrivilege.Access.ToString()] = accessUserRights;

                IPrivilegeDictionary appSpecPrivs = new PrivilegeDictionary();
                appSpecPrivs[ApplicationTypes.PtrInspector.ToString()] = false;
                appSpecPrivs[ApplicationTypes.PtrAnalyzer.ToString()] = false;
                _appPrivilege[LoggerPrivileges.LogFrameOnPartition.ToString()] = appSpecPrivs;

                // LogFrameOnPartition and LoggingSubscription share the same dictionary instance,
                // so a change through one key is seen under the other.
                _appPrivilege[LoggerPrivileges.LoggingSubscription.ToString()] = appSpecPrivs;               
            }
        }

        /// <summary>
        /// Gives each application-level key an empty user dictionary, so _userPrivilege[priv]
        /// exists for every key SetPrivilege iterates.
        /// </summary>
        void MakeUserPrivilege()
        {
            MakeAppPrivilege();
            if (_userPrivilege == null)
            {
                _userPrivilege = new PrivilegeDictionary();
                foreach (string priv in _appPrivilege.Keys)
                {
                    _userPrivilege[priv] = new PrivilegeDictionary();
                }
            }
        }

        /// <summary>
        /// A null argument leaves the user privileges as they are, and keys not in the
        /// application-level set are ignored. The enabled flags are recomputed on every call either
        /// way.
        /// </summary>
        public void SetPrivilege(IPrivilegeDictionary privilege)
        {
            MakeUserPrivilege();
            if (null != privilege)
            {
                foreach (string priv in _appPrivilege.Keys)
                {
                    if (privilege.ContainsKey(priv))
                    {
                        try
                        {
                            _userPrivilege.Remove(priv);
                        }
                        catch
                        {
                        }
                        _userPrivilege[priv] = privilege[priv];
                    }
                }
            }

            IPrivilegeHelper helper = GetInterfaceX(PrivilegeHelperInterfaces.IPrivilegeHelper.ToString()) as IPrivilegeHelper;
            foreach (string priv in _appPrivilege.Keys)
            {
                // With no privilege helper available, every privilege defaults to enabled.
                bool val = true;
                if (null != helper)
                {
                    val = helper.IsAuthorized(
                        this.GetInterface<IApplicationInfo>(ApplicationInterfaces.IApplicationInfo.ToString()).ApplicationType,
                        _appPrivilege[priv] as IPrivilegeDictionary,
                        _userPrivilege[priv] as IPrivilegeDictionary);
                }
                // Stores the result under the privilege name itself, so GetEnabled can read it
                // with an ordinary interface lookup.
                AddInterfaceX(priv, val);
            }
        }


        /// <summary>
        /// Returns true unless the lookup yields a bool. A name that was never stored, a non-bool
        /// result, or an exception during lookup all count as enabled.
        /// </summary>
        public bool GetEnabled(string panel)
        {
            try
            {
                object obj = GetInterfaceX(panel);
                if (obj is bool) return (bool)obj;
            }
            catch { }
            return true;
        }
        public bool GetEnabled(ApplicationTypes applicationType, String panel)
        {
            throw new NotImplementedException();
        }
        #endregion IPrivilege
    }
}
