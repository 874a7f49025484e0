namespace EvsaLix.Application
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
    /// Path of the read-me document, or null where the application has none.
    /// </summary>
    string ReadMeInfo { get; }
    /// <summary>
    /// Folders are created lazily on first access to each of its properties.
    /// </summary>
    ApplicationDirectoryInfo DirectoryInfo { get; }
    ApplicationGraphicsInfo GraphicsInfo { get; }
  }
}
