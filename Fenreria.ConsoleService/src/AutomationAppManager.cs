/*
 * Keeps a registry of objects keyed by string id and a list of callback clients, and tells each
 * client whenever an object is added. AddV5Instance stores the object under a lock on the
 * dictionary. It then copies the callback list under that list's own lock and calls InstanceAdded
 * outside both locks. Any client whose call throws is dropped through RemoveCallback. Deriving
 * from MarshalByRefObject with a null lease lets remote callers use one live instance for the
 * whole process lifetime.
 */
namespace Fenreria.ConsoleService
{
    using Fenreria.Interfaces.ConsoleService;
    using Fenreria.Remoting;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Remoting.Proxies;

    public class AutomationAppManager : MarshalByRefObject, IAutomationAppManager
    {
        private readonly Logger _logger;
        /// <summary>
        /// Maps an instance id to the object registered for it; ids are unique, and adding an id
        /// that is already present throws.
        /// </summary>
        private readonly IDictionary<string, object> _appInstanceDict = new Dictionary<string, object>();
        /// <summary>
        /// The same client can appear twice, because AddCallback does not check for duplicates, and
        /// each RemoveCallback call removes only one occurrence.
        /// </summary>
        private readonly IList<IAutomationClient> _automationClients = new List<IAutomationClient>();

        /// <summary>
        /// Every log call uses the null-conditional operator, so a null logger just turns logging
        /// off.
        /// </summary>
        public AutomationAppManager(Logger logger = null)
        {
            _logger = logger;
        }

        public object GetV5Instance(string id)
        {
            // An unknown id returns null, so a caller cannot tell an absent id from an id
            // registered with a null object.
            if (!_appInstanceDict.Keys.Contains(id))
            {
                return null;
            }
            return _appInstanceDict[id];
        }

        public void AddV5Instance(string id, object client)
        {
            lock (_appInstanceDict)
            {
                // The duplicate check and the insert share one lock, so two concurrent adds of the
                // same id cannot both succeed.
                if (_appInstanceDict.Keys.Contains(id))
                {
                    var error = $"Automation client with id {id} has already been added.";
                    _logger?.Error(error);
                    throw new V5AppServerException(error);
                }

                _logger?.Information($"Adding automation client with instance id {id}");
                _appInstanceDict[id] = client;
            }

            List<IAutomationClient> automationClients;
            lock (_automationClients)
            {
                // Notifying a snapshot keeps slow or remote callbacks from holding the lock and
                // lets RemoveCallback take that lock later.
                automationClients = _automationClients.ToList();
            }

            var removeList = new List<IAutomationClient>();
            foreach (var automationClient in automationClients)
            {
                try
                {
                    automationClient.InstanceAdded(id);
                }
                catch (Exception)
                {
                    // A failing client is only unsubscribed; the instance stays registered and the
                    // other clients are still notified.
                    removeList.Add(automationClient);
                }
            }

            foreach (var automationClient in removeList)
            {
                RemoveCallback(automationClient);
            }
        }

        public string[] GetV5Instances()
        {
            var count = 0;
            // The array is sized from Count and filled in the dictionary's enumeration order.
            var ids = new string[_appInstanceDict.Count];
            foreach (var id in _appInstanceDict.Keys)
            {
                ids[count++] = id;
            }
            return ids;
        }

        public void DeleteV5Instance(string id)
        {
            lock (_appInstanceDict)
            {
                // Deleting an unknown id does nothing, and no callback client is notified of a
                // delete.
                if (!_appInstanceDict.ContainsKey(id))
                {
                    return;
                }

                _logger?.Information($"Removing automation client with instance id {id}");

                _appInstanceDict.Remove(id);
            }
        }

        public void AddCallback(IAutomationClient client)
        {
            lock (_automationClients)
            {
                _automationClients.Add(client);
            }
        }

        public void RemoveCallback(IAutomationClient client)
        {
            lock (_automationClients)
            {
                if (_automationClients.Contains(client))
                {
                    _automationClients.Remove(client);
                }
            }
        }

        public override object InitializeLifetimeService()
        {
            // Setting the lifetime to null means to never return the lease.
            return null;
        }
    }
}
