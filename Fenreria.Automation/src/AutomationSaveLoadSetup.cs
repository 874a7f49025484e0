using System;
using Fenreria.Interfaces.Setup;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Automation
{
	/// <summary>
	/// Save file manager that gives users the ability to save and load .bgs files
	/// </summary>
	public class AutomationSaveLoadSetup : SingletonRefObject, IASaveLoadSetup
	{
		private ICoreLogicTrunk _coreTrunk;
		private ISetupManager _setupManager;

		public AutomationSaveLoadSetup(ICoreLogicTrunk Trunk)
		{
			this._coreTrunk = Trunk;
		}

		/// <summary>
		/// SaveSetupToFile automation interface for saving the current setup to file.  This does NOT save the data.
		/// </summary>
		public ASaveLoadStatus SaveSetup(string fileName)
		{
			this.CoreSetupManager.Save(fileName);
			return this.Status;
		}

		/// <summary>
		/// LoadSetupFromFile automation interface for loading setup from file.  This does NOT load the data.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public ASaveLoadStatus LoadSetup(string fileName)
		{
			// The second argument to Load is always false here.
			this.CoreSetupManager.Load(fileName, false);
			return this.Status;
		}

		private ASaveLoadStatus Status
		{
			get
			{
				// The status is read after the last Save or Load and mapped the same way as
				// AutomationSaveLoadData.Status.
				FileManagerStatus status = this.CoreSetupManager.Status;
				switch (status)
				{
					case FileManagerStatus.SUCCESS:
						return ASaveLoadStatus.SUCCESS;
					case FileManagerStatus.DOESNT_EXIST:
						return ASaveLoadStatus.DOESNT_EXIST;
					case FileManagerStatus.UnspecifiedFailure:
					case FileManagerStatus.PERSISTENCE_ERROR:
						return ASaveLoadStatus.PERSISTENCE_ERROR;
					case FileManagerStatus.READ_ONLY:
					case FileManagerStatus.WRITE_PROTECTED:
						return ASaveLoadStatus.READ_ONLY;
					case FileManagerStatus.FILETYPE_ERROR:
						return ASaveLoadStatus.FILETYPE_ERROR;
					default:
						throw new InvalidOperationException("Unexpected status from SetupManager: " + this.CoreSetupManager.Status.ToString());
				}
			}
		}

		private ISetupManager CoreSetupManager
		{
			get
			{
				// The manager is resolved lazily and cached. A null result throws
				// AutomationCoreCorruptionException naming SETUP_MANAGER.
				if (this._setupManager == null)
				{
					this._setupManager = (ISetupManager)((ISupportGetInterfaceX)this._coreTrunk).GetInterfaceX(PersisterInterfaces.SETUP_MANAGER.ToString());
					if (this._setupManager == null)
					{
						throw new AutomationCoreCorruptionException(PersisterInterfaces.SETUP_MANAGER.ToString());
					}
				}

				return this._setupManager;
			}
		}
	}
}
