/*
 * Lets the application open and save RingCore setup files through the FileOperationHandler base. A
 * file is accepted when it exists and its extension matches one of the setup-file filters from the
 * application info. Unlike the data handler, neither preparation step configures anything: both
 * let the base operation continue unchanged.
 */
using EvsaLix.Application;
using EvsaLix.Configuration;
using EvsaLix.UI;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using Fenreria.UI.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RingCoreProfiler.UI;

public class RingCoreSetupFileOperationHandler : FileOperationHandler
{
    private readonly IApplicationInfo _applicationInfo;

    public RingCoreSetupFileOperationHandler(IUserInputProvider inputProvider, IAppSettings appSettings, IApplicationInfo applicationInfo) 
        : base(inputProvider, appSettings)
    {
        _applicationInfo = applicationInfo;
    }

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
        return _applicationInfo.GetAllSetupFileFilters();
    }

    protected override IReadOnlyList<FileFilter> GetSaveFilters()
    {
        return _applicationInfo.GetPrimarySetupFileFilters();
    }

    /// <summary>
    /// Both preparation steps return Continue without touching the proxy, so the base class
    /// controls the whole open and save flow.
    /// </summary>
    protected override FileOperationHandlerPreparation PrepareForOpening(IFileProxy proxy, string path, IProgressUpdater progressUpdater)
    {
        return FileOperationHandlerPreparation.Continue;
    }

    protected override FileOperationHandlerPreparation PrepareForSaving(IFileProxy proxy, string path, IProgressUpdater progressUpdater)
    {
        return FileOperationHandlerPreparation.Continue;
    }

    /// <summary>
    /// The extension is taken without its dot, for example "rcSetup" from "a.rcSetup". It is
    /// matched against the setup filters, not the data filters, so a data file fails here even when
    /// it exists.
    /// </summary>
    private bool CanOpenFile(IFileSystem fileSystem, string path)
    {
        if (!fileSystem.File.Exists(path))
        {
            return false;
        }

        var extension = fileSystem.Path.GetExtension(path).Replace(".", string.Empty);
        extension = extension.Replace(".", string.Empty);

        return _applicationInfo.GetAllSetupFileFilters().Any(f => f.Matches(extension));
    }
}
