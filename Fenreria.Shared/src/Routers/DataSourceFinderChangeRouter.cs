/*
 * NotifyDataSourcesEnumerated raises DataSourcesEnumerated with the caller's sender, and does
 * nothing when no handler is attached. The key is a GUID set in the constructor.
 */
using System;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared.Routers
{
   public class DataSourceFinderChangeRouter : SingletonRefObject, IDataSourceFinderChange, IServerChange, IUniqueKey
   {

      public DataSourceFinderChangeRouter()
      {
         UniqueKey = Guid.NewGuid().ToString();
      }

      public string UniqueKey { get; }

      public void NotifyDataSourcesEnumerated(object sender)
      {
         DataSourcesEnumerated?.Invoke(sender);
      }

      public event Void_Object DataSourcesEnumerated;
   }
}
