/*
 * Keeps the partitions, their names and generated ids, and the active partition, and notifies
 * listeners of count, name and active changes. _partitionToName is the authoritative membership
 * and name map. After each change to it, SyncronizeDictionaries rebuilds the name index and prunes
 * the id index under _partitionGate. A full-frame partition is created by the constructor, and
 * renames and removals refuse it. Notifications are raised outside the lock and are skipped while
 * _suspendCallback is set. GetState and SetState persist partitions by name and recreate them so
 * that saved names of the form P<n> receive matching ids.
 */
using System;
using System.Collections.Generic;
using EvsaLix.Configuration;
using EvsaLix.Diagnostics;
using EvsaLix.Results;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.Setup;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.ResultEngine
{
    /// <summary> Manages all the partitions on the result engine.  </summary>
    public class PartitionManager : SingletonRefObject, IPartitionManager, IPersistent
    {
        #region Fields

        /// <summary>
        /// Guards the three maps and the active partition; Monitor locks are reentrant, so members
        /// that call each other under it, such as IDOf calling NameOf, do not deadlock.
        /// </summary>
        private readonly object _partitionGate = new Object();


        private readonly ISupportGetInterfaceX _resultEngine;
        private readonly ServerChangeCollection<IPartitionsChange> _callbacks
            = new ServerChangeCollection<IPartitionsChange>();

        private IPartition _activePartition;
        /// <summary>
        /// Id to partition; ids are "P&lt;n&gt;" or the full-frame id, and SyncronizeDictionaries
        /// prunes entries whose partition has left _partitionToName.
        /// </summary>
        private Dictionary<string, IPartition> _idToPartition = new Dictionary<string, IPartition>();
        /// <summary>
        /// Name index, rebuilt from _partitionToName on every synchronization and never edited
        /// directly.
        /// </summary>
        private Dictionary<string, IPartition> _nameToPartition = new Dictionary<string, IPartition>();
        /// <summary>
        /// A partition counts as registered exactly when it is a key here.
        /// </summary>
        private readonly Dictionary<IPartition, string> _partitionToName = new Dictionary<IPartition, string>();
        /// <summary>
        /// While set, creation, rename, removal and activation changes raise no callbacks; creation
        /// paths set it temporarily so several steps produce one notification.
        /// </summary>
        private bool _suspendCallback;

        #endregion

        public PartitionManager(ISupportGetInterfaceX resultEngine)
        {
            _resultEngine = resultEngine;
            if (_resultEngine == null)
                throw new InvalidOperationException("Need to pass the result engine to the Partition Manager");

            // The full-frame partition is created first and made active; no listener can be
            // registered yet, so nobody is notified.
            _activePartition = NewPartition("Full Frame");
        }


        /// <summary>
        /// Lowest n from 1 whose "P&lt;n&gt;" is used neither as an id nor as a name, so a
        /// generated id never equals another partition's name. Example: ids P1 and P3 plus a
        /// partition named "P2" give "P4".
        /// </summary>
        private string FindNextId
        {
            get
            {
                lock (_partitionGate)
                {
                    int n = 1;
                    while (_idToPartition.ContainsKey("P" + n.ToString()) || _nameToPartition.ContainsKey("P" + n.ToString())) n++;

                    return "P" + n.ToString();
                }
            }
        }


        #region IPartitionManager Members


        /// <summary>Gets the name of the specified partition.</summary>
        /// <param name="p">The partition whose name is returned.</param>
        public string NameOf(IPartition p)
        {
            // Throws KeyNotFoundException for a partition that is not registered.
            lock (_partitionGate)
            {
                return _partitionToName[p];
            }
        }


        /// <summary>
        /// Goes through the name, so an unregistered partition throws from NameOf instead of
        /// yielding an empty id.
        /// </summary>
        public string IDOf(IPartition p)
        {
            lock (_partitionGate)
            {
                return NameToID(NameOf(p));
            }
        }


        /// <summary>
        /// Counts every registered partition, the full frame included.
        /// </summary>
        public int NumPartitions
        {
            get
            {
                lock(_partitionGate)
                {
                    return _partitionToName.Count;
                }
            }
        }


        /// <summary>Renames the specified partition.</summary>
        /// <param name="p">The partition to rename.</param>
        /// <param name="newName">The new partition name.</param>
        public void RenamePartition(IPartition p, string newName)
        {
            // Rejections are silent: the name is already taken (so renaming to the current name
            // does nothing), the partition is the full frame, or the name is another partition's
            // id. Renaming to the partition's own id is allowed. The notification is skipped while
            // suspended and is otherwise raised outside the lock.
            lock (_partitionGate)
            {
                if (this._nameToPartition.ContainsKey(newName) ||
                    NameOf(p) == @"Full Frame")
                    return;

                // If it collides with an id that isn't renamed to that id, return!
                if (_idToPartition.ContainsKey(newName) && p != _idToPartition[newName])
                    return;

                _partitionToName[p] = newName;
                SyncronizeDictionaries();

                if (_suspendCallback)
                    return;
            }
            _callbacks.CallAll(cb => cb.PartitionNameChanged(this));
        }

        /// <summary>
        /// A name match wins over an id match; an unknown key throws ArgumentException, unlike the
        /// silent rejections of the other overload.
        /// </summary>
        public void RenamePartition(string oldNameOrId, string newName)
        {
            IPartition p = null;
            lock (_partitionGate)
            {
                if (_nameToPartition.ContainsKey(oldNameOrId))
                {
                    p = _nameToPartition[oldNameOrId];
                }
                else if(_idToPartition.ContainsKey(oldNameOrId))
                {
                    p = _idToPartition[oldNameOrId];
                }
            }
            if (p == null)
                throw new ArgumentException("The partition was not found.");

            RenamePartition(p, newName);
        }

        /// <summary>
        /// A partition found by id or name is returned as it is, and the geometry arguments are
        /// ignored.
        /// </summary>
        public IPartition GetOrCreatePartition(string name, int frameWidth, int frameHeight,
                                                    double width, double height, double offsetX, double offsetY)
        {
            IPartition p;
            lock (this._partitionGate)
            {
                if (!String.IsNullOrWhiteSpace(name))
                {
                    p = GetPartition(name);
                    if (p != null)
                        return p;
                }
                // Creation and rename run suspended so listeners get one count change; the saved
                // flag is restored, so a caller's own suspension survives and then no notification
                // is sent.
                bool wasSuspended = _suspendCallback;
                _suspendCallback = true;
                p = NewPartition(frameWidth, frameHeight, width, height, offsetX, offsetY);
                if (!String.IsNullOrWhiteSpace(name))
                    RenamePartition(p, name);
                _suspendCallback = wasSuspended;
            }
            if (!_suspendCallback)
                _callbacks.CallAll(cb => cb.NumPartitionsChanged(this));
            return p;
        }

        /// <summary>
        /// Blank names are passed on as null, so the new partition is named after its id.
        /// </summary>
        public IPartition GetOrCreatePartition(string name)
        {
            IPartition p;
            lock (this._partitionGate)
            {
                if (!String.IsNullOrWhiteSpace(name))
                {
                    p = GetPartition(name);
                    if (p != null)
                        return p;
                }
                bool wasSuspended = _suspendCallback;
                _suspendCallback = true;
                p = NewPartition(String.IsNullOrWhiteSpace(name) ? null : name);
                _suspendCallback = wasSuspended;
            }
            if (!_suspendCallback)
                _callbacks.CallAll(cb => cb.NumPartitionsChanged(this));
            return p;
        }

        /// <summary>Gets a partition by its id or name.</summary>
        /// <param name="nameOrId">The partition's id or name.</param>
        public IPartition GetPartition(string nameOrId)
        {
            // Ids take precedence over names, and null is returned when neither matches; a null
            // key makes the dictionary lookup throw ArgumentNullException.
            lock(this._partitionGate)
            {
                return _idToPartition.ContainsKey(nameOrId) ? _idToPartition[nameOrId] : 
                       _nameToPartition.ContainsKey(nameOrId) ? _nameToPartition[nameOrId] : null;
            }
        }


        /// <summary>Creates a new partition.</summary>
        /// <param name="name">(optional) create it with a name</param>
        public IPartition NewPartition(string name = null)
        {
            IPartition p;
            // The literal name "Full Frame" selects the fixed full-frame id; any other partition
            // gets the next free P<n> and, without a name, is named after that id.
            bool isFullFrame = name == @"Full Frame";
            lock (_partitionGate)
            {
                p = new Partition(this, isFullFrame);
                // The id is computed before the new name is stored, so a requested name such as
                // "P2" can receive the id P2 as well.
                string id = isFullFrame ? MasterFrameName.FULL_FRAME.ToString() : FindNextId;
                var pName = isFullFrame ? @"Full Frame" : name ?? id;
                _partitionToName[p] = pName;
                _idToPartition[id] = p;

                // Rebuilds the name index so the new name is visible to lookups and to later
                // FindNextId calls.
                SyncronizeDictionaries();
            }

            if (!_suspendCallback)
                _callbacks.CallAll(cb => cb.NumPartitionsChanged(this));
            return p;
        }

        /// <summary>
        /// NewPartition(null) and the frame format run suspended, so the one count notification at
        /// the end reports the finished partition, unless the caller had suspended callbacks.
        /// </summary>
        public IPartition NewPartition(int frameWidth, int frameHeight,
                                             double width, double height, double offsetX, double offsetY)
        {
            bool restoreDelay = _suspendCallback;
            _suspendCallback = true;
            IPartition p = NewPartition(null);
            p.SetFrameFormat(frameWidth, frameHeight);
            _suspendCallback = restoreDelay;

            p.Width = width;
            p.Height = height;
            p.OffsetX = offsetX;
            p.OffsetY = offsetY;


            if (!_suspendCallback)
                _callbacks.CallAll(cb => cb.NumPartitionsChanged(this));
            return p;
        }

        /// <summary>
        /// Returns a copy that callers can enumerate outside the lock while the maps change.
        /// </summary>
        public IList<string> GetPartitionNames()
        {
            lock (_partitionGate)
            {
                return new List<string>(_nameToPartition.Keys);
            }
        }

        /// <summary>
        /// A copy of the ids, the full-frame id included.
        /// </summary>
        public IList<string> PartitionIDs
        {
            get
            { 
                lock(_partitionGate)
                {
                    return new List<string>(_idToPartition.Keys);
                }
            }
        }

        /// <summary>Removes the partition.</summary>
        /// <param name="nameOrId">The name or id.</param>
        public void RemovePartition(string nameOrId)
        {
            // The literal full-frame name is refused here, while the full-frame id passes this
            // check and is refused by RemovePartition(IPartition). When the key is both a name and
            // an id, the id is checked second and wins: with one partition named "P2" and another
            // whose id is P2, the second is removed. An unknown key does nothing.
            IPartition p = null;
            lock(_partitionGate)
            {
                if (nameOrId == @"Full Frame")
                    return;

                if (_nameToPartition.ContainsKey(nameOrId))
                {
                    p = _nameToPartition[nameOrId];
                }
                if (_idToPartition.ContainsKey(nameOrId))
                {
                    p = _idToPartition[nameOrId];
                } 
            }
            if (p != null)
                RemovePartition(p);    
        }

        /// <summary>Removes the partition.</summary>
        /// <param name="p">The p.</param>
        public void RemovePartition(IPartition p)
        {
            // Removal drops only the name entry; synchronization then prunes the id, because ids
            // are kept only for partitions that still have a name.
            lock (_partitionGate)
            {
                if (!_partitionToName.ContainsKey(p) ||
                    NameOf(p) == @"Full Frame")
                    return;

                _partitionToName.Remove(p);
                SyncronizeDictionaries();
            }
            // Removing the active partition falls back to the full frame through the setter, which
            // raises its own ActivePartitionChanged unless suspended.
            if (_activePartition == p)
                ActivePartition = @"Full Frame";

            if (_suspendCallback)
                return;

            _callbacks.CallAll(cb => cb.NumPartitionsChanged(this));
        }


        ///<summary>The name of the active partition/controller.</summary>
        public string ActivePartition
        {
            // Returns the active partition's name, not its id.
            get
            {
                lock (_partitionGate)
                {
                    return _partitionToName[_activePartition];
                }
            }
            // Accepts a name or an id, names first; an unknown value or the already active
            // partition changes nothing and notifies no one.
            set
            {
                lock (_partitionGate)
                {
                    IPartition newActivePartition = null;
                    if (_nameToPartition.ContainsKey(value))
                    {
                        newActivePartition = _nameToPartition[value];
                    }
                    else if (_idToPartition.ContainsKey(value))
                    {
                        newActivePartition = _idToPartition[value];
                    }
                    if (newActivePartition == null || _activePartition == newActivePartition)
                        return;

                    _activePartition = newActivePartition;
                }
                if (_suspendCallback)
                    return;

                _callbacks.CallAll(cb => cb.ActivePartitionChanged(this));
            }
        }


        #endregion

        #region ISupportServerChange


        /// <inheritdoc/>
        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IPartitionsChange);
        }

        /// <inheritdoc/>
        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IPartitionsChange);
        }

        /// <inheritdoc/>
        public void EventRefresh(IServerChange callback)
        {
            // Replays count, name and active changes to this one listener, whatever the suspension
            // flag, so a new listener can load the current state.
            var cb = callback as IPartitionsChange;
            if (cb == null)
                return;

            cb.NumPartitionsChanged(this);
            cb.PartitionNameChanged(this);
            cb.ActivePartitionChanged(this);
        }

        #endregion

        /// <summary> Convenience function for id/name conversion.</summary>
        public string NameToID(string name)
        {
            // Finds the id by scanning for the id entry holding the same partition object; an
            // unknown name gives an empty string.
            lock(_partitionGate)
            {
                if (_nameToPartition.ContainsKey(name))
                {
                    foreach (string key in _idToPartition.Keys)
                    {
                        if (_idToPartition[key] == _nameToPartition[name])
                            return key;
                    }
                }

                return String.Empty;
            }
        }

        public string ActiveID
        {
            get
            {
                lock (_partitionGate)
                {
                    return NameToID(ActivePartition);
                }
            }
        }

        /// <summary>
        /// Recreates the partitions in an order that gives saved names of the form P&lt;n&gt; the
        /// id P&lt;n&gt;. After Clear only the full frame exists, and FindNextId hands the i-th new
        /// partition id P&lt;i&gt;, so slot i goes to the saved name "P&lt;i&gt;" when there is one
        /// and otherwise to the next other name. Example: saved "P2" and "Left" create "Left" as
        /// P1, then "P2" as P2.
        /// </summary>
        public void SetState(IPersistentStateDictionary nodes)
        {
            Clear();
            var keys = new List<string>();
            var possibleIds = new Dictionary<int, string>();
            foreach (string n in nodes.Keys)
            {
                // The active-partition entry is no partition, and the full frame survives Clear,
                // so its saved state is not applied.
                if (n.Equals(PartitionManagerStateNames.ACTIVE_PARTITION.ToString()) ||
                    n.Equals(@"Full Frame"))
                    continue;

                var k = IsPossibleID(n);
                if (k != 0)
                    possibleIds[k] = n;

                keys.Add(n);
            }

            var removeIds = new List<int>();
            foreach (var id in possibleIds.Keys)
            {
                // A number above the partition count can never match a slot, so such a name stays
                // in keys and is treated as an ordinary name.
                if(id > keys.Count)
                    removeIds.Add(id);
            }

            foreach (var id in removeIds)
            {
                possibleIds.Remove(id);
            }

            var possibleIdsSorted = new List<int>();
            foreach (var id in possibleIds.Keys)
                possibleIdsSorted.Add(id);

            possibleIdsSorted.Sort();
            // The count is taken before the P<n> names leave keys, so the loop covers every
            // partition to restore.
            var numParts = keys.Count;
            foreach (var id in possibleIdsSorted)
                keys.Remove(@"P" + id);

            for (int i = 1; i <= numParts; i++)
            {
                if (possibleIdsSorted.Count > 0 && i == possibleIdsSorted[0])
                {
                    // The partition is created under its saved name, which is also the key of its
                    // state in nodes.
                    SetStateForNewPartition(possibleIds[i], (IPersistentStateDictionary)nodes[possibleIds[i]]);
                    keys.Remove(possibleIds[i]);
                    possibleIdsSorted.RemoveAt(0);

                }
                else
                {
                    SetStateForNewPartition(keys[0], (IPersistentStateDictionary)nodes[keys[0]]);
                    keys.RemoveAt(0);
                }
            }

            // A saved active name that no longer resolves leaves the full frame active, since
            // Clear made it active and the setter ignores unknown values.
            ActivePartition = nodes.ContainsKey(PartitionManagerStateNames.ACTIVE_PARTITION.ToString()) ? (string)nodes[PartitionManagerStateNames.ACTIVE_PARTITION.ToString()] : @"Full Frame";
            // This notification is raised even while callbacks are suspended.
            _callbacks.CallAll(cb => cb.NumPartitionsChanged(this));
        }

        /// <summary>
        /// Keeps the full-frame partition object, found by name, and drops every other name, after
        /// which synchronization prunes their ids; it notifies even while suspended.
        /// </summary>
        private void Clear()
        {
            lock(_partitionGate)
            {
                _activePartition = _nameToPartition[@"Full Frame"];
                _partitionToName.Clear();
                _partitionToName[_activePartition] = @"Full Frame";
                SyncronizeDictionaries();
            }
            _callbacks.CallAll(cb => cb.NumPartitionsChanged(this));
        }

        /// <summary>
        /// Saves each partition's own state under its name, the full frame included, plus the
        /// active partition's name under the ACTIVE_PARTITION key.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            lock(_partitionGate)
            {
                IPersistentStateDictionary nodes = new PersistentStateDictionary();
                foreach (string n in _nameToPartition.Keys)
                {
                    nodes[n] = (_nameToPartition[n] as IPersistent).GetState();
                }
                nodes[PartitionManagerStateNames.ACTIVE_PARTITION.ToString()] = ActivePartition;
                return nodes;
            }
        }

        #region ISupportPersistentDelay

        /// <summary>
        /// When true, make no Callback for creation, name change, or removing partitions.
        /// When set back to false, do the callbacks. If needed, the Callback will be Namechange, number of partition changes,
        /// and active partition change delayed.
        /// </summary>
        public bool SuspendNotifications
        {
            // Setting the current value does nothing; clearing the flag sends one notification of
            // each kind, whether or not anything changed while suspended.
            set
            {
                if (_suspendCallback == value)
                    return;

                _suspendCallback = value;
                if (_suspendCallback)
                    return;

                _callbacks.CallAll(cb => cb.NumPartitionsChanged(this));
                _callbacks.CallAll(cb => cb.PartitionNameChanged(this));
                _callbacks.CallAll(cb => cb.ActivePartitionChanged(this));
            }
        }

        #endregion

        /// <summary>
        /// Returns the number after a leading "P", or 0 when it is absent or does not parse: "P12"
        /// gives 12, while "Px" and "Left" give 0. Zero thus marks a non-id, so "P0" counts as an
        /// ordinary name.
        /// </summary>
        private int IsPossibleID(string pName)
        {
            if (!pName.StartsWith(@"P"))
                return 0;

            int i;
            try
            {
                i = int.Parse(pName.Substring(1));
            }
            catch
            {
                return 0;
            }

            return i;
        }

        /// <summary>
        /// Failures in the partition's own SetState are swallowed, and the partition stays created
        /// with whatever state it reached.
        /// </summary>
        private void SetStateForNewPartition(string name, IPersistentStateDictionary nodes)
        {
            IPersistent p = (IPersistent)NewPartition(name);
            try
            {
                p.SetState(nodes);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Must run under _partitionGate after any change to _partitionToName. Both indexes are
        /// replaced by new dictionaries: names come straight from _partitionToName, and ids are
        /// kept only for partitions still present there, which is how removal and Clear drop ids.
        /// </summary>
        private void SyncronizeDictionaries()
        {
            _nameToPartition = new Dictionary<string, IPartition>();
            foreach(IPartition p in _partitionToName.Keys)
            {
                _nameToPartition[NameOf(p)] = p;
            }

            var partitionToId = new Dictionary<IPartition, string>();
            foreach (string id in _idToPartition.Keys)
            {
                partitionToId[_idToPartition[id]] = id;
            }
            _idToPartition = new Dictionary<string, IPartition>();
            foreach(IPartition p in partitionToId.Keys)
            {
                if(_partitionToName.ContainsKey(p))
                    _idToPartition[partitionToId[p]] = p;
            }
        }
    }
}
