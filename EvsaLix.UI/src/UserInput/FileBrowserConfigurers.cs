using System.IO;
using EvsaLix.Configuration;
using EvsaLix.UI.Configuration;

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// Asks before a file that exists is written over.
    /// </summary>
    public class PromptToOverwriteConfigurer : IFileBrowserConfigurer
    {
        public void Configure(FileBrowserOptions options) => options.PromptToOverwrite = true;
    }

    /// <summary>
    /// Opens the prompt in the folder last chosen for the same purpose (kept in the settings under the path) and
    /// remembers the folder of the file chosen.
    /// </summary>
    public class FileBrowserSettings : IFileBrowserConfigurer
    {
        public const string LastDirectoryKey = "LastDirectory";

        public FileBrowserSettings(IAppSettings appSettings, IFileSystem fileSystem, SettingPath path)
        {
            AppSettings = appSettings;
            FileSystem = fileSystem;
            Path = path;
        }

        protected IAppSettings AppSettings { get; }

        protected IFileSystem FileSystem { get; }

        protected SettingPath Path { get; }

        public virtual void Configure(FileBrowserOptions options)
        {
            if (AppSettings != null && AppSettings.TryGetValue(Path, LastDirectoryKey, out string directory))
            {
                options.InitialDirectory = directory;
            }

            var chosen = options.Chosen;
            options.Chosen = file =>
            {
                chosen?.Invoke(file);
                AppSettings?.SetValue(Path, LastDirectoryKey, System.IO.Path.GetDirectoryName(file));
            };
        }
    }

    /// <summary>
    /// As FileBrowserSettings, and proposes the file name given.
    /// </summary>
    public class SimplePrefixFileBrowserSettings : FileBrowserSettings
    {
        private readonly string _fileName;

        public SimplePrefixFileBrowserSettings(IAppSettings appSettings, IFileSystem fileSystem, SettingPath path, string fileName)
            : base(appSettings, fileSystem, path)
        {
            _fileName = fileName;
        }

        public override void Configure(FileBrowserOptions options)
        {
            base.Configure(options);
            options.FileName = _fileName;
        }
    }

    /// <summary>
    /// Offers TIFF images.
    /// </summary>
    public class TiffFileBrowserConfigurer : IFileBrowserConfigurer
    {
        public void Configure(FileBrowserOptions options) => options.Filters.Add(new FileFilter("TIFF image", "tif", "tiff"));
    }
}
