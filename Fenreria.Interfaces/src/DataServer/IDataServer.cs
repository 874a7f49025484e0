/*
 * Declares data server entry points: listing data source infos from a file, finding an existing
 * provider by text, requesting a provider for a consumer, and a one-way shut down.
 */
using EvsaLix.Extensions;
namespace Fenreria.Interfaces.DataServer
{
  using Fenreria.Interfaces.DataSource;
  using System.IO;
  using System.Collections.Generic;
  using System.Runtime.Remoting.Messaging;


  public interface IDataServer
  {
    IList<IDSInfo> EnumerateParentDll( FileInfo fi );
    /// <summary>
    /// Returns whether a provider was found and hands it back through the out parameter.
    /// </summary>
    bool ProviderExists( string dsInfoString, out IProvider provider );
    bool RequestProvider( IConsumer consumer, IDSInfo info );
        
    [OneWay]
    void ShutDown();
  }
}
