/*
 * Names the pulse settings, with RATE as 0 and WIDTH as 1.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public enum PulseSettings
    {
        RATE,
        WIDTH
    }
}
