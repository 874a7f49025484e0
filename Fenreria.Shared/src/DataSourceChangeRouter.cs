/*
 * Broadcasts the stages of a data source switch (changing, changed or change failed) and
 * on/offline changes. The router keeps no record of which stage was sent last, and handlers get
 * only the sender.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.DataSource;
using System;

using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared
{
    public class DataSourceChangeRouter : SingletonRefObject, IDataSourceChange, IServerChange, IUniqueKey
    {
        public void DataSourceChanging(object sender)
        {
            // Nothing here ties this call to a later DataSourceChanged or DataSourceChangeFailed.
            // A subscriber that tracks the switch has to handle either one arriving, or neither.
            DSChanging?.Invoke(sender);
        }

        public void DataSourceChanged(object sender)
        {
            DSChanged?.Invoke(sender);
        }

        public void DataSourceChangeFailed(object sender)
        {
            DSChangeFailed?.Invoke(sender);
        }

        public void DataSourceOnOfflineChanged(object sender)
        {
            DSOnOffLine?.Invoke(sender);
        }

        public event Void_Object DSChanging;

        public event Void_Object DSChanged;  
        
        public event Void_Object DSChangeFailed;  

        public event Void_Object DSOnOffLine;

        public string UniqueKey { get; } = Guid.NewGuid().ToString();
    }
}
