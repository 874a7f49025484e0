namespace Fenreria.Interfaces.Applications
{
  public interface IApplicationInfo
  {
    ApplicationTypes ApplicationType { get; }   
    CompanyInfo CompanyInfo { get; }
    string DisplayName { get; }
    string Prefix { get; }
    ApplicationVersionInfo VersionInfo { get; }
    string Copyright { get; }
    ApplicationFileInfo DataFileInfo { get; }
    ApplicationFileInfo SetupFileInfo { get; }
    ApplicationUserGuideInfo UserGuideInfo { get; }
    /// <summary>
    /// Folders are created lazily on first access to each of its properties.
    /// </summary>
    ApplicationDirectoryInfo DirectoryInfo { get; }
    ApplicationGraphicsInfo GraphicsInfo { get; }
  }
}
