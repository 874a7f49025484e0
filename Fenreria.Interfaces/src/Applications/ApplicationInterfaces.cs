/*
 * Declares a three-member enum: MAIN_APPLICATION, GUI_MANAGER and APPLICATION_INFO.
 */
namespace Fenreria.Interfaces.Applications
{
	public enum ApplicationInterfaces
	{
		MAIN_APPLICATION,
		GUI_MANAGER,
		APPLICATION_INFO,
	}
}
