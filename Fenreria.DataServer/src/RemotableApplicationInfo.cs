namespace Fenreria.DataServer
{
	using System;
	using EvsaLix.Application;

	///
	/// <summary>This class holds different information about data/setup files</summary>
	/// this class should be extended to handle any number of files if ever necessary.
	/// The app should keep track of it's type, and if it has data, setup or both,
	/// Unexpected things may happen if the app were to have 2 files of the same type
	/// 
	///
	[Serializable]
	public sealed class RemotableApplicationInfo : IApplicationInfo
	{
		/// <summary>
		/// Copies every value into this object, so the serialized copy sent across remoting is
		/// complete without calling back to the original.
		/// </summary>
		public RemotableApplicationInfo(IApplicationInfo applicationInfo)
		{
			ApplicationType = applicationInfo.ApplicationType;
			CompanyInfo = applicationInfo.CompanyInfo;
			DisplayName = applicationInfo.DisplayName;
			Prefix = applicationInfo.Prefix;
			VersionInfo = applicationInfo.VersionInfo;
			Copyright = applicationInfo.Copyright;
			DataFileInfo = applicationInfo.DataFileInfo;
			SetupFileInfo = applicationInfo.SetupFileInfo;
			UserGuideInfo = applicationInfo.UserGuideInfo;
			ReadMeInfo = applicationInfo.ReadMeInfo;
			DirectoryInfo = applicationInfo.DirectoryInfo;
		}

		public ApplicationTypes ApplicationType { get; }

		public CompanyInfo CompanyInfo { get; }

		public string DisplayName { get; }

		public string Prefix { get; }

		public ApplicationVersionInfo VersionInfo { get; }

		public string Copyright { get; }

    	public ApplicationFileInfo DataFileInfo { get; }

		public ApplicationFileInfo SetupFileInfo { get; }

        public ApplicationUserGuideInfo UserGuideInfo { get; }

        public string ReadMeInfo { get; }

        public ApplicationDirectoryInfo DirectoryInfo { get; }

        /// <summary>
        /// GraphicsInfo is not copied in the constructor and is always null.
        /// </summary>
        public ApplicationGraphicsInfo GraphicsInfo { get; }
	}
}
