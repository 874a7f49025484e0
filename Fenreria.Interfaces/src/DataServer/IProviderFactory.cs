/*
 * Returns the IProvider for a given data source info.
 */
namespace Fenreria.Interfaces.DataServer
{
  using EvsaLix.Configuration;
  using Fenreria.Interfaces.DataSource;

  public interface IProviderFactory
  {
    IProvider GetProviderInterface( IDSInfo dsInfo );
  }
}
