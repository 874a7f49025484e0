/*
 * A predicate that tells whether one data source description matches.
 */
using Fenreria.Interfaces.DataSource;

namespace Fenreria.Interfaces.DataSource
{
    public interface IDataSourceMatcher
    {
        bool IsMatch(IDSInfo dsInfo);
    }
}
