/*
 * Describes a camera-type application to ApplicationInfoBase through protected overrides. They
 * supply data and setup folders under the user's Personal folder, shared and per-user
 * application-data directories, packed icon and image URIs, a user guide path, and version
 * details. There is no read-me, so that info is null. A fixed file version, 1.0, is passed along
 * with the application version.
 */
namespace Fenreria.Application
{
#region Using Directives
using System;
using System.IO;

using EvsaLix.Application;
#endregion

[Serializable()]
public class ModeCheckApplicationInfo : ApplicationInfoBase
{
#region Constants
   /// <summary>
   /// Appended to both the common and the per-user application-data folders, so the two directories
   /// share this subfolder layout.
   /// </summary>
   private const String APPLICATION_RELATIVE_PATH = @"Fenreria\ModeCheck";
   /// <summary>
   /// Used both as the file-type name and as the folder name under Personal.
   /// </summary>
   private const String FILE_TYPE_DISPLAY_NAME = @"ModeCheck";
#endregion

#region Properties
   public override ApplicationTypes ApplicationType
   {
      get { return ApplicationTypes.Camera; }
   }

   public override String DisplayName
   {
      get { return @"ModeCheck™"; }
   }

   public override String Prefix
   {
      get { return @"MC"; }
   }
#endregion

#region Methods
   protected override ApplicationFileInfo BuildDataFileInfo()
   {
      // For example, this yields Personal\ModeCheck\Data, with "mcData" as the only listed
      // extension.
      String filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), FILE_TYPE_DISPLAY_NAME, @"Data");
      return new ApplicationFileInfo(FILE_TYPE_DISPLAY_NAME, filePath, new String[] { @"mcData" });
   }

   protected override ApplicationDirectoryInfo BuildDirectoryInfo()
   {
      String commonPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), APPLICATION_RELATIVE_PATH);
      String userPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), APPLICATION_RELATIVE_PATH);
      // The common path is shared by all users of the machine, while the user path is under the
      // current user's ApplicationData.
      return new ApplicationDirectoryInfo(commonPath, userPath, null);
   }
   
   protected override ApplicationGraphicsInfo BuildGraphicsInfo()
   {
      Uri iconUri = new Uri(@"pack://application:,,,/Fenreria.Version5;component/Resources/ModeCheck.ico");
      Uri splashUri = new Uri(@"pack://application:,,,/Fenreria.Version5;component/Resources/Images/ModeCheck_splash.png");
      // The About image reuses the splash image.
      Uri aboutUri = new Uri(@"pack://application:,,,/Fenreria.Version5;component/Resources/Images/ModeCheck_splash.png");
      Uri imageUri = new Uri(@"pack://application:,,,/Fenreria.Version5;component/Resources/Images/ModeCheck_check_32.png");
      return new ApplicationGraphicsInfo(iconUri, splashUri, aboutUri, imageUri);
   }
   
   protected override ApplicationFileInfo BuildSetupFileInfo()
   {
      String filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), FILE_TYPE_DISPLAY_NAME, @"Setups");
      return new ApplicationFileInfo(FILE_TYPE_DISPLAY_NAME, filePath, new String[] { @"mcSetup" });
   }

   protected override ApplicationUserGuideInfo BuildUserGuideInfo()
   {
      // The Uri constructor throws UriFormatException if the combined path is not absolute.
      Uri userGuideUri = new Uri(CombinePathWithRunningDirectory(@"ModeCheck User Guide.pdf"));
      return new ApplicationUserGuideInfo(userGuideUri, null, null);
   }

   protected override String BuildReadMeInfo()
   {
      return null;
   }

   protected override ApplicationVersionInfo BuildVersionInfo(Version applicationVersion, String informationalVersion)
   {
      // The file version is kept separate from the assembly version.
      return new ApplicationVersionInfo(applicationVersion, informationalVersion, FileVersion);
   }
#endregion

#region Data
   private static readonly Version FileVersion = new Version(1,0);
#endregion
}
}
