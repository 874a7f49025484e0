using System;
using System.IO;
using System.Runtime.Serialization;

namespace EvsaLix.Application
{
  /// <summary>
  /// Each folder is created on first read of its property, not in the constructor, so building this
  /// object touches no disk.
  /// </summary>
  [Serializable]
  public sealed class ApplicationDirectoryInfo
  {
    /// <summary>
    /// CTOR
    /// </summary>
    /// <param name="applicationData">Location of where the application program is stored</param>
    /// <param name="userSettings">Location where the data is stored.  For example Standard products store data in the My Documents folder.</param>
    /// <param name="userDocuments">Location of the user's own documents of the application, if it has one.</param>
    /// <param name="logs">Location where logs are stored. If not specified, defaults to $applicationData$/Logs</param>
    public ApplicationDirectoryInfo(string applicationData, string userSettings, string userDocuments = null, string logs = null)
    {
      _folders = new[] { applicationData, userSettings, userDocuments, logs };
      CreateFolders(applicationData, userSettings, userDocuments, logs);
    }

    /// <summary>
    /// Mono's Lazy can't be serialized: a copy sent over Remoting (the data server's description of
    /// the program) takes the folders' names and makes its own first reads.
    /// </summary>
    [OnDeserialized]
    private void OnDeserialized(StreamingContext context) => CreateFolders(_folders[0], _folders[1], _folders[2], _folders[3]);

    private void CreateFolders(string applicationData, string userSettings, string userDocuments, string logs)
    {
      // The lambda captures the argument; a null or invalid path fails only on the
      // first read of ApplicationData, and Lazy then caches that exception.
      _lazyApplicationData = new Lazy<string>(() =>
        {
          if (!Directory.Exists(applicationData))
          {
            Directory.CreateDirectory(applicationData);
          }

          return applicationData;
        });

      _lazyUserSettings = new Lazy<string>(() =>
        {
          if (!Directory.Exists(userSettings))
          {
            Directory.CreateDirectory(userSettings);
          }
          return userSettings;
        });

      _lazyUserDocuments = new Lazy<string>(() =>
      {
        if (!string.IsNullOrEmpty(userDocuments) && !Directory.Exists(userDocuments))
        {
          Directory.CreateDirectory(userDocuments);
        }
        return userDocuments;
      });

      _lazyLogs = new Lazy<string>(() =>
      {
        // When no logs folder is given, reading Logs first forces ApplicationData, so both folders
        // get created, e.g. "C:\App" yields "C:\App\Logs".
        var logsFolder = logs ?? Path.Combine(ApplicationData, "Logs");
        if (!Directory.Exists(logsFolder))
        {
          Directory.CreateDirectory(logsFolder);
        }

        return logsFolder;
      });
    }

    public string ApplicationData => _lazyApplicationData.Value;
    public string UserSettings => _lazyUserSettings.Value;
    public string UserDocuments => _lazyUserDocuments.Value;
    public string Logs => _lazyLogs.Value;

    private readonly string[] _folders;
    [NonSerialized] private Lazy<string> _lazyApplicationData;
    [NonSerialized] private Lazy<string> _lazyLogs;
    [NonSerialized] private Lazy<string> _lazyUserSettings;
    [NonSerialized] private Lazy<string> _lazyUserDocuments;
  }
}
