using System;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Setup;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Automation
{
	/// <summary>
	/// Save file manager that gives users the ability to save and load .bgd files
	/// </summary>
	public class AutomationSaveLoadData : SingletonRefObject, IASaveLoadData
	{
		private readonly ICoreLogicTrunk _coreTrunk;
		private IDataManager _coreDataManager;

		public AutomationSaveLoadData(ICoreLogicTrunk trunk)
		{
			this._coreTrunk = trunk;
		}

		/// <summary>
		/// Saves the entire buffer source with no offset.
		/// </summary>
		public ASaveLoadStatus SaveData(string fileName, bool compressedFormat = true)
		{
			// A start of 0 and a count of 0 save the whole buffer, since a count of 0 means
			// through to the end.
			return this.SaveData(fileName, 0, 0, compressedFormat);
		}

		/// <summary>
		/// Start saves at an offset of the current buffer source.
		/// </summary>
		/// <param name="start">Beginning buffer index at which to start the save.</param>
		/// <param name="count">Number of frames to save. If count == 0, save through to the end.</param>
		/// <param name="fileName"></param>
		/// <param name="compressedFormat">Indicates if the file should be in a compressed format.</param>
		public ASaveLoadStatus SaveData(string fileName, ulong start, ulong count, bool compressedFormat = true)
		{
			// The format is set before SetRange and Save so that this save uses the requested
			// format and not one left over from an earlier call.
			this.CoreDataManager.DataType = compressedFormat ? FrameDataType.Tiff : FrameDataType.IntegerArray;
			// The third argument is the start index cast to int. A start above int.MaxValue does
			// not fit in that cast.
			this.CoreDataManager.SetRange(start, count, (int)start);
			this.CoreDataManager.Save(fileName);
			// The status reflects the manager's state after Save, so a failed save is reported
			// here and not thrown.
			return this.Status;
		}

		/// <summary>
		/// LoadDataFromFile automation interface for loading data from file.
		/// </summary>
		public ASaveLoadStatus LoadData(string fileName, bool loadSettings = true)
		{
			// A start of 0 and a count of 0 load every frame in the file.
			return this.LoadData(fileName, 0, 0, loadSettings);
		}

		/// <summary>
		/// Start loads the buffer source at an offset.
		/// </summary>
		/// <param name="start">Beginning buffer index at which to start loading.</param>
		/// <param name="count">Number of frames to load. If count == 0, load through to the end.</param>
		public ASaveLoadStatus LoadData(string fileName, ulong start, ulong count, bool loadSettings = true)
		{
			// This is set before Load so the flag applies to this file.
			this.CoreDataManager.LoadSettings = loadSettings;
			// Unlike SaveData, the third argument here is always 1.
			this.CoreDataManager.SetRange(start, count, 1);
			this.CoreDataManager.Load(fileName);
			return this.Status;
		}

		private ASaveLoadStatus Status
		{
			get
			{
				// Two failure statuses collapse into PERSISTENCE_ERROR, and both read-only
				// statuses collapse into READ_ONLY. Any status not listed here throws.
				switch (this.CoreDataManager.Status)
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
						throw new InvalidOperationException(string.Format("Unexpected status from SetupManager: {0}", this.CoreDataManager.Status));
				}
			}
		}

		private IDataManager CoreDataManager
		{
			get
			{
				// The manager is fetched once and cached. If the trunk does not provide it, every
				// call throws until it does.
				if (this._coreDataManager == null)
				{
					this._coreDataManager = (IDataManager)((ISupportGetInterfaceX)this._coreTrunk).GetInterfaceX("DATA_MANAGER");
					if (this._coreDataManager == null)
					{
						throw new AutomationCoreCorruptionException("DATA_MANAGER");
					}
				}

				return this._coreDataManager;
			}
		}
	}
}
