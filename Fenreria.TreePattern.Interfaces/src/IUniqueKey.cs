/*
 * Gives an implementing object one read-only string key through UniqueKey.
 */
namespace Fenreria.TreePattern.Interfaces
{
    public interface IUniqueKey
    {
        string UniqueKey { get; }
    }
}
