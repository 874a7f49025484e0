/*
 * Defines three state values, numbered explicitly from zero to two.
 */
namespace Fenreria.Source.Pleora
{
    public enum PleoraRawDataSourceState
    {
        LENS = 0,
        GAMMA = 1,
        FORMAT = 2
    }
}
