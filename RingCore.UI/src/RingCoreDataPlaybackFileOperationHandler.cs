/*
 * Opens data files for playback through a file-console data source and refuses every save.
 * CanOpenFile first requires a file-console source among the available ones, then checks that the
 * file exists and that its extension matches a data file filter. PrepareForOpening switches to the
 * file console if needed and gets the persistence manager from the proxy. It checks that the file
 * exists, reads the file's frame count and passes a load configuration to ConfigureNextLoad before
 * opening continues.
 */
using EvsaLix.Application;
using EvsaLix.Configuration;
using EvsaLix.UI;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using Fenreria.Interfaces.DataSource;
using Fenreria.UI.Client;
using Fenreria.UI.Client.Configuration;
using Fenreria.UI.Client.Controllers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RingCoreProfiler.UI;

/// <summary>
/// Plays back data files through the file console. It never saves, and it reads only the frames,
/// not the settings.
/// </summary>
public class RingCoreDataPlaybackFileOperationHandler : FileOperationHandler
{
    private readonly IApplicationInfo _applicationInfo;
    private readonly IDataSourceController _dataSourceController;

    public RingCoreDataPlaybackFileOperationHandler(IUserInputProvider inputProvider, IAppSettings appSettings, IDataSourceController dataSourceController, IApplicationInfo applicationInfo)
        : base(inputProvider, appSettings)
    {
        _dataSourceController = dataSourceController;
        // Only applicationInfo is checked for null here. The data source controller is stored as
        // given.
        _applicationInfo = applicationInfo ?? throw new ArgumentNullException(nameof(applicationInfo));
    }

    public override bool CanOpenFile(IFileProxy fileProxy, string path)
    {
        // Refuses to open when no available source is a file console, including when the list is
        // empty.
        if (!_dataSourceController.AvailableDataSources.Any(ds => ds.IsFileConsole()))
        {
            return false;
        }

        // Uses the proxy's own file system for the existence and extension checks, so proxies
        // backed by other file systems are checked against their own files.
        return CanOpenFile(fileProxy.FileSystem, path);
    }

    public override bool CanOpenFile(string path)
    {
        // With no proxy, the check falls back to the default file system.
        return CanOpenFile(FileSystem.Default, path);
    }

    protected override IReadOnlyList<FileFilter> GetOpenFilters()
    {
        return _applicationInfo.GetAllDataFileFilters();
    }

    protected override IReadOnlyList<FileFilter> GetSaveFilters()
    {
        return _applicationInfo.GetPrimaryDataFileFilters();
    }

    protected override FileOperationHandlerPreparation PrepareForOpening(IFileProxy proxy, string path, IProgressUpdater progressUpdater)
    {
        // The source is switched only when there is none or it is not a file console. An already
        // connected file console is left alone.
        if (_dataSourceController.CurrentDataSource == null || !_dataSourceController.CurrentDataSource.IsFileConsole())
        {
            // Unlike the data handler, capture is not disabled before switching to the file
            // console.
            progressUpdater.ProgressMessage = SPResource.EnablingFilePlayback;

            // Select file console as data source
            var fileConsole = _dataSourceController.AvailableDataSources.FirstOrDefault(ds => ds.IsFileConsole());
            _dataSourceController.ConnectToDataSource(fileConsole);
        }

        // Returns Cancelled when neither the proxy nor its tracked proxy is a persistence manager.
        var persistenceManager = GetPersistenceManager(proxy);
        if (persistenceManager == null)
        {
            return FileOperationHandlerPreparation.Cancelled;
        }

        if (!persistenceManager.FileSystem.File.Exists(path))
        {
            InputProvider.MainDialogHost.MessageBox.Show(SPResource.FileNotFound);
            return FileOperationHandlerPreparation.Cancelled;
        }

        var details = persistenceManager.GetDataFileDetails(path);

        // Identical to the data handler apart from the last flag.
        var loadConfiguration = DataPersistenceConfiguration.ForLoad(1, details.NumberOfFrames, 1, true, true);
        // This is evaluated after the switch above. It is true only if the current source is set
        // and is still not a file console, and stopping the source follows the same decision.
        loadConfiguration.DisconnectCurrentSource = _dataSourceController.CurrentDataSource != null && !_dataSourceController.CurrentDataSource.IsFileConsole();
        loadConfiguration.StopCurrentSource = loadConfiguration.DisconnectCurrentSource;

        persistenceManager.ConfigureNextLoad(loadConfiguration);

        progressUpdater.ProgressMessage = SPResource.Loading;

        return new FileOperationHandlerPreparation(false, path);
    }

    protected override FileOperationHandlerPreparation PrepareForSaving(IFileProxy proxy, string path, IProgressUpdater progressUpdater)
    {
        // Playback never saves files.
        return FileOperationHandlerPreparation.Cancelled;
    }

    private bool CanOpenFile(IFileSystem fileSystem, string path)
    {
        if (!fileSystem.File.Exists(path))
        {
            return false;
        }

        // GetExtension keeps the leading dot, so for example "run.rcData" gives ".rcData", which
        // becomes "rcData" before it is matched against the filters.
        var extension = fileSystem.Path.GetExtension(path).Replace(".", string.Empty);
        extension = extension.Replace(".", string.Empty);

        return _applicationInfo.GetAllDataFileFilters().Any(f => f.Matches(extension));
    }

    private IDataPersistenceManager GetPersistenceManager(IFileProxy proxy)
    {
        // Unwrap file tracker if necessary
        if (proxy is IFileTracker tracker)
        {
            // A tracker whose tracked proxy is not a persistence manager yields null rather than
            // falling back to the tracker itself.
            return tracker.TrackingProxy as IDataPersistenceManager;
        }
        return proxy as IDataPersistenceManager;
    }
}
