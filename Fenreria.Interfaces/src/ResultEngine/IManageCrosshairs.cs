/*
 * Persistent source of crosshairs; if GetCrosshair is called without a name, null is passed.
 */
using EvsaLix.Configuration;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IManageCrosshairs : IPersistent
    {
        ICrosshair GetCrosshair(string name = null);
    }
}
