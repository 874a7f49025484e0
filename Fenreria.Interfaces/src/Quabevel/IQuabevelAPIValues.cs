/*
 * Reads and writes int or float camera values at an offset; reads return nullable results.
 */
namespace Fenreria.Interfaces.Quabevel
{
    public interface IQuabevelAPIValues
    {
        int? GetCameraIntValue(int offset);
        float? GetCameraFloatValue(int offset);
        void SetCameraValue(int offset, int value);
        void SetCameraValue(int offset, float value);

    }
}
