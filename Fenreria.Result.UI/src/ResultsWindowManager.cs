/*
 * Builds the results panel's group and result UI objects, keeps them in step with the result
 * engine's active partition, and saves and restores their layout and display options. The
 * constructor makes one group object per name from the translator's enumerator, flattens every
 * result into a name-keyed dictionary, optionally ties enabling of all groups and results to a
 * privilege flag, and then subscribes to partition manager events. A partition switch takes all
 * results offline, gives each the new partition ID, brings visible results back online, and then
 * notifies listeners registered through AddCallback. The _fromCore flag is shared between the
 * partition event handlers and ChangePartition so that a change coming from the core is not
 * written back to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.Shared;

using TreePatternInterfaces = Fenreria.TreePattern.Interfaces;
using ResultsInterfaces = Fenreria.Interfaces.ResultEngine;
using ResultUIInterfaces = Fenreria.Result.UI.Interfaces;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Result.UI
{
	public class ResultsWindowManager : INotifyPropertyChanged, EvsaLix.Configuration.IPersistent
	{
		private TreePatternInterfaces.ISupportGetInterfaceX _resultEngine;
		//gets card resultTranslator
		private ResultsInterfaces.IResultTranslator _translator;

		private ObservableCollection<ResultGroupUI> _groups;
		// All the results in a single dictonary
		private Dictionary<String, ResultUI> _allResultsDict = new Dictionary<string, ResultUI>();

		private ResultsInterfaces.IPartitionManager _partitionManager;
		private string _activePartitionName;
		private IList<string> _partitionNames;
		/// <summary>
		/// True only while a handler applies a partition change raised by the partition manager;
		/// ChangePartition checks it to skip writing the name back.
		/// </summary>
		private bool _fromCore = false;

		private PartitionsChangeRouter _partitionChangeRouter = new PartitionsChangeRouter();

		private ServerChangeCollection<ResultUIInterfaces.IResultWindowManagerChange> _callbacks = new ServerChangeCollection<ResultUIInterfaces.IResultWindowManagerChange>();
		private BeamGageRouter _privChangeRouter = new BeamGageRouter("ResultsWindowManager");
		public ResultsWindowManager(ISupportGetInterfaceX resultEngine, ResultsInterfaces.IResultTranslator translator, ISupportGetInterfaceX bgTrunk = null)
		{
			_resultEngine = resultEngine;
			_translator = translator;

			// Groups must exist before flattening, because createFlatResults reads _groups.
			createGroups();

			createFlatResults();
			if (bgTrunk != null)
			{
				// When ProtectUserInterface is true, every group and every result in it is
				// disabled; when false, all are enabled.
				_privChangeRouter.ProtectUserInterfaceChange += delegate (object sender)
				{
					IBeamGage s = sender as IBeamGage;
					if (s == null)
					{
						throw new InvalidOperationException("Expecting a IBeamGage here");
					}

					bool enabled = (!s.ProtectUserInterface);

					foreach (ResultGroupUI g in _groups)
					{
						g.IsEnabled = enabled;
						foreach (ResultUI r in g.Results)
						{
							r.Enabled = enabled;
						}
					}
				};
				// nameof yields the plain member name, so the branch is requested by the string
				// "MAIN_APPLICATION".
				ISupportServerChange privLevelBranch = bgTrunk.GetInterfaceX(nameof(ApplicationInterfaces.MAIN_APPLICATION)) as ISupportServerChange;

				if (privLevelBranch == null)
				{
					throw new InvalidOperationException("ResultsWindowManager is unable to find the BeamGage object");
				}
				if (!privLevelBranch.AddCallback(_privChangeRouter))
				{
					throw new InvalidOperationException("ResultsWindowManager is unable to register for privilege change events");
				}
				// Called only after the router has been added, so the router is registered before
				// this refresh request.
				privLevelBranch.EventRefresh(_privChangeRouter);
			}
			_partitionManager = resultEngine.GetInterfaceX(ResultEngineInterfaces.PARTITION_MANAGER.ToString()) as ResultsInterfaces.IPartitionManager;
			if(_partitionManager == null)
			{
				throw new System.InvalidOperationException("ResultsWindowManager is unable to find the PartitionManager");
			}

			// The flag is raised around the await so ChangePartition applies the new partition
			// locally without setting ActivePartition on the manager again.
			_partitionChangeRouter.ActivePartitionChange += (async delegate (object sender)
			{
				IPartitionManager pm = sender as IPartitionManager;
				if(pm == null)
				{
					throw new InvalidOperationException("Expecting a PartitionManager");
				}
				_fromCore = true;
				await ChangePartition(pm.ActivePartition).ConfigureAwait(false);
				_fromCore = false;

			});

			
			// A change in the partition count only refreshes the cached names and tells listeners;
			// the active partition is left alone.
			_partitionChangeRouter.NumPartitionsChange += delegate (object sender)
			{
				IPartitionManager pm = sender as IPartitionManager;
				if (pm == null)
				{
					throw new InvalidOperationException("Expecting a PartitionManager");
				}
				_partitionNames = pm.GetPartitionNames();
				_callbacks.CallAll(delegate (ResultUIInterfaces.IResultWindowManagerChange cb)
				{
					cb.PartitionListChange(this);
				});
			};
			// After a rename the list is refreshed first, then the active partition is re-applied;
			// if its name is unchanged, ChangePartition returns at its first check.
			_partitionChangeRouter.PartitionNameChange += (async delegate (object sender)
			{
				IPartitionManager pm = sender as IPartitionManager;
				if(pm == null)
				{
					throw new InvalidOperationException("Expecting a PartitionManager");
				}
				_partitionNames = pm.GetPartitionNames();
				_callbacks.CallAll(delegate (ResultUIInterfaces.IResultWindowManagerChange cb)
				{
					cb.PartitionListChange(this);
				});
				_fromCore = true;
				await ChangePartition(pm.ActivePartition).ConfigureAwait(false);
				_fromCore = false;

			});
			// Registration failure is fatal here, and EventRefresh is only requested once
			// registration has succeeded.
			if (!_partitionManager.AddCallback(_partitionChangeRouter))
			{
				throw new System.InvalidOperationException("Failed to add partitionChangeRouter as Callback to partitionManager");
			}
			_partitionManager.EventRefresh(_partitionChangeRouter);
		}

		public string PartitionName
		{
			get { return _activePartitionName; }
		}
		/// <summary>
		/// Order matters: results go offline before their PartitionID changes, then only visible
		/// ones come back online. For example, switching from "A" to "B" sets PartitionID to
		/// NameToID("B") on every result. If setting ActivePartition makes the manager raise
		/// ActivePartitionChange, the call that follows returns at the first check, because
		/// _activePartitionName already holds "B".
		/// </summary>
		public async Task ChangePartition(string partitionName)
		{
			if (_activePartitionName == partitionName)
			{
				return; //no change
			}
			_activePartitionName = partitionName;
			await TakeAllResultsOffline().ConfigureAwait(true);
			SetAllResultsPartition(_partitionManager.NameToID(_activePartitionName));
			await SetVisibleResultsOnline().ConfigureAwait(true);
			if(!_fromCore)
			{
				// Runs the ActivePartition setter through Task.Run, and only when the switch did
				// not come from the core.
				await Task.Run(() => _partitionManager.ActivePartition = _activePartitionName).ConfigureAwait(true);
			}

			_callbacks.CallAll(delegate (ResultUIInterfaces.IResultWindowManagerChange cb)
			{
				cb.PartitionNameChange(this);
			});
		}

		/// <summary>
		/// Returns the list cached by the last partition event; it stays null until one arrives.
		/// </summary>
		public IList<string> GetPartitionNames()
		{
			return _partitionNames;
		}
		/// <summary>
		/// One ResultGroupUI per enumerated group name, added in the enumerator's order; the
		/// translator must expose the ENUMERATOR interface or the cast fails.
		/// </summary>
		private void createGroups()
		{
			IEnumerateResultNames resultNames = (IEnumerateResultNames)_translator.
				GetInterfaceX(ResultTranslatorInterfaces.ENUMERATOR.ToString());
			// adds tree, but tree might be null or empty
			IList<string> groupNames = resultNames.EnumerateGroups;

			_groups = new ObservableCollection<ResultGroupUI>();

			// grab each tree and intilize GroupUI with a list of the results in that tree
			foreach (string groupName in groupNames)
			{
				// each GroupUI has a collections of resultns
				ResultGroupUI groupUI = new ResultGroupUI(groupName, _resultEngine, _translator, resultNames);
				_groups.Add(groupUI);
			}
		}

		private void createFlatResults()
		{
			// build a all flat dictonary
			foreach (var group in _groups)
			{
				foreach (var result in group.Results)
				{
					AllResultsDict.Add(result.ResultName, result);
				}
			}
		}

		void GroupUI_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// we pass along out change
			PropertyChanged(sender, e);
		}

		public ObservableCollection<ResultGroupUI> Groups
		{
			get { return _groups; }
			set { _groups = value; OnPropertyChanged("Groups"); }
		}

		public Dictionary<string, ResultUI> AllResultsDict
		{
			get { return _allResultsDict; }
			set { _allResultsDict = value; }
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		/// <summary>
		/// A name that is not found is ignored; otherwise the parent group is expanded, the result
		/// goes online and is marked visible.
		/// </summary>
		private async Task Monitor(string resultName)
		{
			ResultUI resultUI = GetResult(resultName);
			if (resultUI != null)
			{
				resultUI.ParentGroup.Expanded = true;
				await resultUI.GoOnline();
				resultUI.Visible = true;
			}
		}

		/// <summary>
		/// Returns null rather than throwing for an unknown name.
		/// </summary>
		public ResultUI GetResult(string resultName)
		{
			if (_allResultsDict.ContainsKey(resultName))
			{
				return _allResultsDict[resultName];
			}
			return null;

		}
		/// <summary>
		/// Stored entries are matched by the slash-free name from GetFixedName; items with no
		/// stored entry keep their current state. Any exception, such as a failed cast, ends the
		/// restore silently, leaving whatever was applied before it in place.
		/// </summary>
		public void SetState(EvsaLix.Configuration.IPersistentStateDictionary nodes)
		{
			try
			{
				EvsaLix.Configuration.IPersistentStateDictionary resultUis = (EvsaLix.Configuration.IPersistentStateDictionary)
					nodes[ResultsWindowManagerStateNames.RESULTS.ToString()];
				foreach (var result in _allResultsDict.Values)
				{
					var name = GetFixedName(result.ResultName);
					if (resultUis.ContainsKey(name))
					{
						result.SetState((EvsaLix.Configuration.IPersistentStateDictionary)resultUis[name]);
					}

				}

				EvsaLix.Configuration.IPersistentStateDictionary resultGroupUis = (EvsaLix.Configuration.IPersistentStateDictionary)nodes[ResultsWindowManagerStateNames.RESULTGROUPS.ToString()];
				foreach (var group in _groups)
				{
					var name = GetFixedName(group.GroupName);
					if (resultGroupUis.ContainsKey(name))
					{
						group.SetState((EvsaLix.Configuration.IPersistentStateDictionary)resultGroupUis[name]);
					}
				}
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// Results and groups whose GetState returns null are left out, but both the RESULTS and
		/// RESULTGROUPS sections are always added, even if empty.
		/// </summary>
		public EvsaLix.Configuration.IPersistentStateDictionary GetState()
		{

			EvsaLix.Configuration.IPersistentStateDictionary dict = new EvsaLix.Configuration.PersistentStateDictionary();
			EvsaLix.Configuration.IPersistentStateDictionary resultUis = new EvsaLix.Configuration.PersistentStateDictionary();
			foreach (var result in _allResultsDict.Values)
			{
				var state = result.GetState();
				if (state != null)
				{
					resultUis.Add(GetFixedName(result.ResultName), state);
				}
			}
			dict.Add(ResultsWindowManagerStateNames.RESULTS.ToString(), resultUis);

			EvsaLix.Configuration.IPersistentStateDictionary resultGroupUis = new EvsaLix.Configuration.PersistentStateDictionary();
			foreach (var group in _groups)
			{
				var state = group.GetState();
				if (state != null)
				{
					resultGroupUis.Add(GetFixedName(group.GroupName), state);
				}
			}
			dict.Add(ResultsWindowManagerStateNames.RESULTGROUPS.ToString(), resultGroupUis);
			return dict;
		}

		/// <summary>
		/// For example, "beam/width" becomes "beam_width"; SetState and GetState both use this so
		/// their keys match.
		/// </summary>
		private string GetFixedName(string name)
		{
			//we can't have the '/' as a tag in the xml so we replace them with '_'
			return name.Replace('/', '_');
		}

		/// <summary>
		/// Each name is monitored in turn, awaiting one before the next; names missing from the
		/// dictionary are skipped by Monitor.
		/// </summary>
		public async Task LoadDefaults()
		{
			await Monitor("powerEnergyTotal");
			await Monitor("powerEnergyPeak");
			await Monitor("powerEnergyMin");
			await Monitor("centroidX");
			await Monitor("centroidY");
			await Monitor("d4Sigma_XM_");
			await Monitor("d4Sigma_Ym_");
		}
		/// <summary>
		/// Results are taken offline one at a time, each awaited before the next.
		/// </summary>
		public async Task TakeAllResultsOffline()
		{
			foreach (var group in Groups)
			{
				foreach( var result in group.Results)
				{
					await result.GoOffline();
				}
			}
		}

		// called to prepare data to do calulcation
		public async Task SetVisibleResultsOnline()
		{
			// A result goes online only when it is visible and its group is expanded; results in
			// collapsed groups stay offline.
			foreach (var group in Groups)
			{
				if (group.Expanded)
				{
					foreach (var result in group.Results)
					{
						// If the result is visible - gooline
						if (result.Visible)
						{
							await result.GoOnline();
						}
					}
				}
			}
		}
		/// <summary>
		/// Every result in every group gets the same ID.
		/// </summary>
		private void SetAllResultsPartition(string partitionID)
		{
			foreach (var group in Groups)
			{
				foreach (var result in group.Results)
				{
					result.PartitionID = partitionID;
				}
			}
		}

		/// <summary>
		/// A callback that is not an IResultWindowManagerChange reaches the collection as null.
		/// </summary>
		public bool AddCallback(IServerChange callback)
		{
			return _callbacks.AddCallback(callback as ResultUIInterfaces.IResultWindowManagerChange);
		}

		public bool RemoveCallback(IServerChange callback)
		{
			return _callbacks.RemoveCallback(callback as ResultUIInterfaces.IResultWindowManagerChange);
		}

		/// <summary>
		/// Sends the current partition list and then the active name to one listener; the callback
		/// must implement IResultWindowManagerChange.
		/// </summary>
		public void EventRefresh(IServerChange callback)
		{
			(callback as 
				ResultUIInterfaces.IResultWindowManagerChange).PartitionListChange(this);
			
			(callback as 
				ResultUIInterfaces.IResultWindowManagerChange).PartitionNameChange(this);
		}

		/// <summary>
		/// Setting the format on the shared translator is the only step taken here.
		/// </summary>
		internal void SetDefaultFormat(string format)
		{
			// notifies resulttranslator that all resultUIs need to update
			_translator.DefaultFormat = format;
		}

		/// <summary>
		/// Names used as keys in the display options dictionary.
		/// </summary>
		enum ManagerDisplayOptionsStateNames
		{
			ResultUIs,
			Translator
		};

		/// <summary>
		/// Get the state of the ResultWindowManager, which include the ResultUIs and the
		/// ResultTranslator
		/// </summary>
		/// <returns></returns>
		internal EvsaLix.Configuration.IPersistentStateDictionary GetDisplayOptionsState()
		{
			// ResultUIs dictionary
			EvsaLix.Configuration.PersistentStateDictionary resultUIStates = new EvsaLix.Configuration.PersistentStateDictionary();
			// Keys here are the raw ResultName, not the slash-free name used by GetState; each
			// DisplayOptions must implement IPersistent.
			foreach(var result in AllResultsDict.Values)
			{
				resultUIStates.Add(result.ResultName, (result.DisplayOptions as EvsaLix.Configuration.IPersistent).GetState());
			}

			// The returned dictionary
			EvsaLix.Configuration.IPersistentStateDictionary dictionary = new EvsaLix.Configuration.PersistentStateDictionary();
			dictionary.Add(ManagerDisplayOptionsStateNames.ResultUIs.ToString(), resultUIStates);
			dictionary.Add(ManagerDisplayOptionsStateNames.Translator.ToString(), (_translator as EvsaLix.Configuration.IPersistent).GetState());


			return dictionary;
		}

		/// <summary>
		/// Set the state of Result Window Mananger, which include decendent 
		/// ResultUIs and the ResultTranslator
		/// </summary>
		/// <param name="dictionary"></param>
		internal void SetDisplayOptionsState(EvsaLix.Configuration.IPersistentStateDictionary dictionary)
		{
			// A missing section is skipped, and results with no stored entry keep their current
			// display options.
			if(dictionary.ContainsKey(ManagerDisplayOptionsStateNames.ResultUIs.ToString()))
			{
				var resultUIStates = dictionary[ManagerDisplayOptionsStateNames.ResultUIs.ToString()] as EvsaLix.Configuration.IPersistentStateDictionary;

				foreach (var result in AllResultsDict.Values)
				{
					if(resultUIStates != null && resultUIStates.ContainsKey(result.ResultName))
						(result.DisplayOptions as EvsaLix.Configuration.IPersistent).SetState(resultUIStates[result.ResultName] as EvsaLix.Configuration.IPersistentStateDictionary);
				}
			}
			
			if(dictionary.ContainsKey(ManagerDisplayOptionsStateNames.Translator.ToString()))
				(_translator as EvsaLix.Configuration.IPersistent).SetState(dictionary[ManagerDisplayOptionsStateNames.Translator.ToString()] as EvsaLix.Configuration.IPersistentStateDictionary);

		}
		

		/// <summary>
		/// Stops partition events from reaching this manager; the result of RemoveCallback is
		/// ignored.
		/// </summary>
		public void DetachFromPartitionManager()
		{
			_partitionManager.RemoveCallback(_partitionChangeRouter);
		}
		/// <summary>
		/// Only re-registers the router; unlike the constructor it does not call EventRefresh, and
		/// the result of AddCallback is ignored.
		/// </summary>
		public void AttachToPartitionManager()
		{
			_partitionManager.AddCallback(_partitionChangeRouter);
		}

	}
}
