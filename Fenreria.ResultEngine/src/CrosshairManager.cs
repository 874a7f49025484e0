namespace Fenreria.ResultEngine
{
    using System.Collections.Generic;
    using Fenreria.Interfaces.ResultEngine;
    using Fenreria.Shared;
    using Fenreria.Shared.Routers.Result_Engine;
    using Fenreria.TreePattern.Interfaces;
    using System;
    using System.Linq;
    using EvsaLix.Configuration;

    /// <summary>
    /// Keeps one crosshair per partition, keyed by partition id, and always keeps the full-frame
    /// one. It forwards their moves as a single PartitionCrosshairChanged notification.
    /// </summary>
    public class CrosshairManager : IManageCrosshairs
    {
        #region Fields

        /// <summary>
        /// Our minter
        /// </summary>
        private readonly ISupportGetInterfaceX _engine;

        /// <summary>
        /// Special name to 'stamp' our providers with until we 
        /// get the partition name
        /// </summary>
        const string NEW_CROSSHAIR_KEY = ".UNASSIGNED";

        /// <summary>
        /// Our list of crosshairs
        /// </summary>
        private readonly Dictionary<string, ICrosshair> _crosshairs = new Dictionary<string, ICrosshair>();

		/// <summary>
		/// Callbacks that are notified when crosshair position/tracking changes
		/// </summary>
		private ServerChangeCollection<IPartitionCrosshairChange> _callbacks = new ServerChangeCollection<IPartitionCrosshairChange>();

        private readonly CrosshairChangeRouter _router = new CrosshairChangeRouter();
        #endregion


        #region Constructors/Initialization

        /// <summary>
        /// Construct a new CrosshairManager
        /// </summary>
        /// <param name="resultEngine"></param>
        public CrosshairManager(ISupportGetInterfaceX resultEngine)
        {
            _engine = resultEngine;
            // Every crosshair this manager creates is given _router, so a move in any partition
            // reaches this handler.
            _router.CrosshairPositionChange += CrosshairPositionChange;

            // There is no null check here, so construction fails if the partition manager or the
            // callback registration is missing.
            var manager = resultEngine.GetInterfaceX("PARTITION_MANAGER") as IPartitionManager;
            var router = new PartitionsChangeRouter();
            if (!manager.AddCallback(router))
            {
                throw new InvalidOperationException();
            }
            router.NumPartitionsChange += OnNumberPartitionsChange;
            // Refresh runs OnNumberPartitionsChange right away, creating crosshairs for the
            // partitions that already exist.
            manager.EventRefresh(router);


            // we always have the default one
            var c = _engine.GetInterfaceX("CROSSHAIR." + NEW_CROSSHAIR_KEY) as ICrosshair;
            c.AddCallback(_router);
            _crosshairs["FULL_FRAME"] = c;
        }

        /// <summary>
        /// When partitions change, we produce or remove crosshairs
        /// </summary>
        /// <param name="sender"></param>
        private void OnNumberPartitionsChange(object sender)
        {
            var pm = sender as IPartitionManager;
            if (pm == null) throw new InvalidOperationException("CrosshairManager expected partition change event from IPartitionManager");
            // find any partitions we don't know about
            var deadCrosshairs = _crosshairs.Keys.Where(id => id != MasterFrameName.FULL_FRAME.ToString() 
                && !pm.PartitionIDs.Contains(id)).ToList();
            var newCrosshairs = pm.PartitionIDs.Where(id => id != MasterFrameName.FULL_FRAME.ToString() 
                && !_crosshairs.Keys.Contains(id)).ToList();

            foreach(var key in deadCrosshairs)
            {
                RemoveCrosshair(key);
            }
            foreach (var partition in newCrosshairs)
            {
                CreateCrosshair(pm, partition);
            }
            // Notify only when the set of crosshairs actually changed.
            if (deadCrosshairs.Any() || newCrosshairs.Any())
            {
                _callbacks.CallAll(cb => cb.PartitionCrosshairChanged(this));
            }
        }

        /// <summary>
        /// Remove the crosshair for a given parition
        /// </summary>
        /// <param name="crosshairID"></param>
        private void RemoveCrosshair(string crosshairID)
        {
            var crosshair = _crosshairs[crosshairID];
            crosshair.RemoveCallback(_router);
            (crosshair as IDisposable)?.Dispose();
            _crosshairs.Remove(crosshairID);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Create a new crosshair for a new partition
        /// </summary>
        /// <param name="pm"></param>
        /// <param name="partitionId"></param>
        private void CreateCrosshair(IPartitionManager pm, string partitionId)
        {
            var crosshair = _engine.GetInterfaceX("CROSSHAIR." + NEW_CROSSHAIR_KEY) as ICrosshair;
            // A null crosshair from the engine would throw here. A refused callback aborts the
            // creation before the crosshair is stored.
            if (!crosshair.AddCallback(_router))
            {
                throw new InvalidOperationException("Failed to add callback, expected type ICrosshairChange");
            }
            IPartition partition = pm.GetPartition(partitionId);
            // An unknown partition leaves the crosshair on its default partition.
            if (partition != null)
            {
                crosshair.Partition = partition;
            }
            _crosshairs[partitionId] = crosshair;
        }

        /// <summary>
		/// Convey the info
		/// </summary>
		/// <param name="p">new crosshair center</param>
        private void CrosshairPositionChange(System.Windows.Point p)
		{
			_callbacks.CallAll(cb => cb.PartitionCrosshairChanged(this));
		}

		#endregion

		#region IManageCrosshairs Members

		/// <summary>
		/// Get the crosshair
		/// </summary>
		/// <param name="name">Name of crosshair or null for the default</param>
		/// <returns></returns>
		public ICrosshair GetCrosshair(string name = null)
        {
            name = name ?? MasterFrameName.FULL_FRAME.ToString();
            // An unknown name gives null instead of throwing.
            if (!_crosshairs.ContainsKey(name)) return null;
            return _crosshairs[name];
        }
        #endregion
        #region IServerChange Members

		/// <summary>
		/// Add a new callback for dynamic crosshair changes
		/// </summary>
		/// <param name="callback"></param>
		/// <returns></returns>
		public bool AddCallback(IServerChange callback)
		{
			return _callbacks.AddCallback(callback as IPartitionCrosshairChange);
		}

		/// <summary>
		/// Remove a callback
		/// </summary>
		/// <param name="callback"></param>
		/// <returns></returns>
		public bool RemoveCallback(IServerChange callback)
		{
			return _callbacks.RemoveCallback(callback as IPartitionCrosshairChange);
		}

		/// <summary>
		/// Send notification
		/// </summary>
		/// <param name="callback"></param>
		public void EventRefresh(IServerChange callback)
		{
			var cb = callback as IPartitionCrosshairChange;
			cb?.PartitionCrosshairChanged(this);
		}
		#endregion

		#region IPersistent Members

        public void SetState(IPersistentStateDictionary nodes)
        {
            // Only keys that match an existing crosshair are restored. Failures in one crosshair
            // are ignored, so the others are still restored.
            foreach (var key in nodes.Keys)
            {
                var crosshair = GetCrosshair(key);
                if (crosshair != null)
                {
                    try
                    {
                        (crosshair as IPersistent).SetState(nodes[key] as IPersistentStateDictionary);
                    }
                    catch { }
                }
            }
        }

        public IPersistentStateDictionary GetState()
        {
            var d = new PersistentStateDictionary();
            foreach (var key in _crosshairs.Keys)
            {
                // The state is keyed by partition id, so SetState can match entries back to
                // crosshairs.
                d[key] = (_crosshairs[key] as IPersistent).GetState();
            }
            return d;
        }
		#endregion
    }

}
