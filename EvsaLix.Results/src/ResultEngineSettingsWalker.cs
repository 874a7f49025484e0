/*
 * Persists result-engine settings under the ResultEngine settings path and guards them with a
 * format version. Saving writes the current version into the file-info state before the base
 * settings. Loading reads that version first and refuses files from a newer version before the
 * base walker loads anything.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvsaLix.Configuration;

namespace EvsaLix.Results
{
	public class ResultEngineSettingsWalker : SettingsWalker
	{
		public static readonly string StateVersionKey = "ResultEngineStateVersion";

		public static readonly Version StateVersion = new Version(1, 0, 0, 0);

		public ResultEngineSettingsWalker(IReadOnlyList<IAsyncPersistent> asyncPersistents, IReadOnlyList<IPersistent> persistents)
			: base(ReservedPersisterPaths.Settings.Combine("ResultEngine"), asyncPersistents, persistents)
		{
		}

		protected override async Task BeforeLoadSettings(ISettingsReader settingsReader, SettingsLoadOptions options)
		{
			var state = await settingsReader.ReadState(ReservedSettingPaths.FileInfo).ConfigureAwait(false);
			var resultState = (IPersistentStateDictionary)state;
			
			var version = ((IDictionary<string, object>)resultState)[StateVersionKey] as Version;
			if (version > StateVersion)
				throw new PersistedFileVersionException("The specified file is for a newer version and cannot be opened");

			await base.BeforeLoadSettings(settingsReader, options).ConfigureAwait(false);
		}

		protected override async Task BeforePersistSettings(ISettingsWriter settingsWriter, SettingsSaveOptions options)
		{
			var state = new PersistentStateDictionary()
			{
				{ StateVersionKey, StateVersion }
			};

			await settingsWriter.PersistSettings(ReservedSettingPaths.FileInfo, state).ConfigureAwait(false);
			await base.BeforePersistSettings(settingsWriter, options).ConfigureAwait(false);
		}
	}
}
