/*
 * Handles opening and saving RingCore data files by plugging into the FileOperationHandler base.
 * Before a data file opens, the handler switches the data source to the file console. It checks
 * that the file exists, reads how many frames it holds and queues a load configuration on the
 * proxy's persistence manager. After the open, it dispatches frame 1. Saving queues a
 * configuration sized to the current frame buffer and applies the export save format when that
 * setting exists. Open and save dialogs list filters taken from the application info.
 */
using EvsaLix.Application;
using EvsaLix.Configuration;
using EvsaLix.UI;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.UI.Client;
using Fenreria.UI.Client.Configuration;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RingCoreProfiler.UI;

public class RingCoreDataFileOperationHandler : FileOperationHandler
{
    private readonly IApplicationInfo _applicationInfo;
    private readonly IDataSourceController _dataSourceController;
    private readonly IFrameCaptureController _frameCaptureController;

    public RingCoreDataFileOperationHandler(IUserInputProvider userInputProvider,
                                     IAppSettings appSettings,
                                     IFrameCaptureController frameCaptureController,
                                     IApplicationInfo applicationInfo,
                                     IDataSourceController dataSourceController)
        : base(userInputProvider, appSettings)
    {
        _applicationInfo = applicationInfo ?? throw new ArgumentNullException(nameof(applicationInfo));
        _dataSourceController = dataSourceController;
        _frameCaptureController = frameCaptureController ?? throw new ArgumentNullException(nameof(frameCaptureController));
    }

    /// <summary>
    /// Both public CanOpenFile overloads funnel into the private one and differ only in which file
    /// system they check: the proxy's own or the default.
    /// </summary>
    public override bool CanOpenFile(IFileProxy fileProxy, string path)
    {
        return CanOpenFile(fileProxy.FileSystem, path);
    }

    public override bool CanOpenFile(string path)
    {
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

    protected override void PostProcessOpen(FileOperationHandlerPreparation preparation, IProgressUpdater progressUpdater)
    {
        // Frame 1 is the first frame the load configuration from PrepareForOpening reads, so the
        // view is shown that frame once loading ends.
        _frameCaptureController.DispatchFrame(1);
    }

    protected override FileOperationHandlerPreparation PrepareForOpening(IFileProxy proxy, string path, IProgressUpdater progressUpdater)
    {
        // Capture is disabled before the controller switches to the first available file-console
        // source. A source that is already a file console is left as it is.
        if (_dataSourceController.CurrentDataSource == null || !_dataSourceController.CurrentDataSource.IsFileConsole())
        {
            _dataSourceController.DisableCapture();

            progressUpdater.ProgressMessage = SPResource.EnablingFilePlayback;

            // Select file console as data source
            var fileConsole = _dataSourceController.AvailableDataSources.FirstOrDefault(ds => ds.IsFileConsole());
            _dataSourceController.ConnectToDataSource(fileConsole);
        }

        // A proxy that is neither a persistence manager nor a tracker wrapping one cancels the
        // open. The file is not read in that case.
        var persistenceManager = GetPersistenceManager(proxy);
        if (persistenceManager == null)
        {
            return FileOperationHandlerPreparation.Cancelled;
        }

        // Existence is checked through the persistence manager's own file system, not the default
        // one, so proxied or virtual files are judged where they will be read.
        if (!persistenceManager.FileSystem.File.Exists(path))
        {
            InputProvider.MainDialogHost.MessageBox.Show(SPResource.FileNotFound);
            return FileOperationHandlerPreparation.Cancelled;
        }

        var details = persistenceManager.GetDataFileDetails(path);

        // The load starts at frame 1 and spans every frame the file reports, so a file with 40
        // frames loads frames 1 to 40.
        var loadConfiguration = DataPersistenceConfiguration.ForLoad(1, details.NumberOfFrames, 1, true, false);
        // This is evaluated after the switch above, so it reflects whichever source the controller
        // holds now. Disconnecting and stopping happen only when that source exists and is not a
        // file console.
        loadConfiguration.DisconnectCurrentSource = _dataSourceController.CurrentDataSource != null && !_dataSourceController.CurrentDataSource.IsFileConsole();
        loadConfiguration.StopCurrentSource = loadConfiguration.DisconnectCurrentSource;

        persistenceManager.ConfigureNextLoad(loadConfiguration);

        progressUpdater.ProgressMessage = SPResource.Loading;

        return new FileOperationHandlerPreparation(false, path);
    }

    protected override FileOperationHandlerPreparation PrepareForSaving(IFileProxy proxy, string path, IProgressUpdater progressUpdater)
    {
        var dataPersistenceManager = GetPersistenceManager(proxy);
        if (dataPersistenceManager == null)
        {
            return FileOperationHandlerPreparation.Cancelled;
        }

        // Save all settings...
        var saveConfiguration = DataPersistenceConfiguration.ForSave(_frameCaptureController.FrameBufferSize, 1, true, true);

        // ...and save the current frame as the active frame in all exports
        FrameDataType saveFormat;
        // When no export format is stored in the settings, the format set by ForSave stays in
        // effect.
        if (AppSettings.TryGetValue(FrameExportOptionsViewModel.FrameExportPath, FrameExportOptionsViewModel.SaveFormatKey, out saveFormat))
        {
            saveConfiguration.FrameSaveFormat = saveFormat;
        }

        // The save configuration is queued through the same ConfigureNextLoad call that the open
        // path uses.
        dataPersistenceManager.ConfigureNextLoad(saveConfiguration);

        return FileOperationHandlerPreparation.Continue;
    }

    /// <summary>
    /// The file must exist before its extension is tested. The extension is compared without its
    /// dot, so "run.rcData" yields "rcData", which is then matched against every data-file filter.
    /// </summary>
    private bool CanOpenFile(IFileSystem fileSystem, string path)
    {
        if (!fileSystem.File.Exists(path))
        {
            return false;
        }

        var extension = fileSystem.Path.GetExtension(path).Replace(".", string.Empty);
        extension = extension.Replace(".", string.Empty);

        return _applicationInfo.GetAllDataFileFilters().Any(f => f.Matches(extension));
    }

    /// <summary>
    /// A file tracker wraps the real proxy, so its TrackingProxy is tested instead. A null result
    /// makes both prepare methods cancel.
    /// </summary>
    private IDataPersistenceManager GetPersistenceManager(IFileProxy proxy)
    {
        // Unwrap file tracker if necessary
        if (proxy is IFileTracker tracker)
        {
            return tracker.TrackingProxy as IDataPersistenceManager;
        }
        return proxy as IDataPersistenceManager;
    }
}
