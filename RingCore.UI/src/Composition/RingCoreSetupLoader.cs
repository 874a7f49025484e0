namespace RingCoreProfiler.UI.Composition
{
  using System;
  using EvsaLix.Application;
  using EvsaLix.UI.Configuration;
  using Fenreria.Interfaces.DataSource;
  using Fenreria.Shared;
  using Fenreria.UI.Client.Controllers;
  using Fenreria.UI.Shell.Composition;

  /// <summary>
  /// Loader for RingCore setup files.
  /// </summary>
  public sealed class RingCoreSetupLoader : IStartupSetupLoader
  {
    private readonly IApplicationInfo _applicationInfo;
    private readonly IDataSourceController _dataSourceController;

    /// <summary>
    /// Initializes a new instance of the <see cref="RingCoreSetupLoader"/> class.
    /// </summary>
    /// <param name="applicationInfo">The application info.</param>
    /// <param name="dataSourceController">The data source controller.</param>
    public RingCoreSetupLoader(IApplicationInfo applicationInfo,
        IDataSourceController dataSourceController)
    {
      // The data source controller is not null-checked, unlike the application info.
      this._applicationInfo = applicationInfo ?? throw new ArgumentNullException(nameof(applicationInfo));
      this._dataSourceController = dataSourceController;
    }

    /// <summary>
    /// Tell the app which data source to use based on the setup data.
    /// </summary>
    /// <param name="dSInfo">Setup data about the DS.</param>
    public void Connect(IDSInfo dSInfo)
    {
      this._dataSourceController.ConnectToDataSource(dSInfo);
    }

    /// <summary>
    /// Gets the type of the persistence.
    /// </summary>
    /// <param name="extension">The extension.</param>
    /// <returns>
    /// The predicted type, or null if unknown.
    /// </returns>
    public PersistenceType? GetPersistenceType(string extension)
    {
      // The setup extension is tested first, so if both file kinds share one extension it is
      // treated as a setup file. Matching ignores case.
      if (string.Equals(extension, this._applicationInfo.SetupFileInfo.PrimaryExtension, StringComparison.OrdinalIgnoreCase))
      {
        return PersistenceType.Setup;
      }

      if (string.Equals(extension, this._applicationInfo.DataFileInfo.PrimaryExtension, StringComparison.OrdinalIgnoreCase))
      {
        return PersistenceType.Data;
      }

      // Null means the extension is unknown, including a null extension when neither primary
      // extension is null.
      return null;
    }

    /// <summary>
    /// Prepare the data source or other things required to load the given files.
    /// </summary>
    public void PrepareForFileLoad()
    {
      // Files are loaded through the file console source, so the controller switches to it before
      // any file load.
      this._dataSourceController.ConnectToDataSource(KnownDataSources.FileConsole);
    }
  }
}
