/*
 * Enumerates tree node kinds, numbered from zero upward in declaration order.
 */
namespace Fenreria.DataSource.UI
{
    public enum TreeViewNodeType
    {
        DataSource = 0,
        Computer,
        InactiveComputer,
        None
    };
}
