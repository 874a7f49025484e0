/*
 * State keys for the origin type and the origin point.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public enum OriginStateNames
    {
        ORIGIN_TYPE,
        ORIGIN_POINT
    }
}
