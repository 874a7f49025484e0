/*
 * Holds the shared frame pixel size, four bytes, in a static field.
 */
namespace Fenreria.Interfaces
{
		static public class FrameConstants
		{
			 static public int BytesPerPixel = 4;
		}
}
