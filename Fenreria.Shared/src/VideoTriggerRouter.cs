using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared
{
    /// <summary>
    /// Relays video trigger level changes of a raw data source or of the data source's video
    /// trigger, and carries the client name given to the constructor.
    /// </summary>
    public class VideoTriggerRouter : SingletonRefObject, IVideoTriggerChange, IServerChange, IUniqueKey, IRouterChange
    {
        public event Void_Object VideoTriggerChange;

        private readonly string _callbackKey;

        public VideoTriggerRouter(string name)
        {
            ClientName = name;
            _callbackKey = Guid.NewGuid().ToString();
        }

        public void VideoTriggerChanged(object sender)
        {
            VideoTriggerChange?.Invoke(sender);
        }

        public string UniqueKey => _callbackKey;

        public string ClientName { get; }
    }
}
