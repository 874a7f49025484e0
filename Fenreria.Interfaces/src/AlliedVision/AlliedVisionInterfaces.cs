/*
 * Declares an enum whose only member is MODEL_NUMBER.
 */
namespace Fenreria.Interfaces.AlliedVision
{
	public enum AlliedVisionInterfaces
	{
		MODEL_NUMBER,
	}
}
