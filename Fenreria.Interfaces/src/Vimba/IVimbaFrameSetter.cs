/*
 * Exposes the current raw frame format and a call that sets size, offset and binning together in
 * one step, returning a bool.
 */
namespace Fenreria.Interfaces.Vimba
{
    public interface IVimbaFrameSetter
    {
        IRawFrameFormat FrameFormat
        {
            get;
        }

        bool SetFrameFormat(int width, int height, int offsetX, int offsetY, int binningX, int binningY);
    }

}
