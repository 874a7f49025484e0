namespace Fenreria.Interfaces.Applications
{
	/// <summary>
	/// MAIN_APPLICATION is 0, so an unset field of this type reads as MAIN_APPLICATION.
	/// </summary>
	public enum ApplicationInterfaces
	{
		MAIN_APPLICATION,
		GUI_MANAGER,
		APPLICATION_INFO,
		// The name under which the data server (014) hands a source's trunk the application's description.
		ApplicationInfo,

		// The names that the logger (052) and its manager (035) use.
		Application = MAIN_APPLICATION,
		IAPPLICATION = MAIN_APPLICATION,
		SA = MAIN_APPLICATION,
		IAPPLICATIONINFO = APPLICATION_INFO,
	}
}
