/*
 * Holds caption and message text for display and notifies registered IServerMessageChange
 * callbacks whenever ShowMessage is assigned. EventRefresh pushes the current state to a single
 * callback.
 */
using Fenreria.TreePattern;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern.Interfaces;
using System.Threading.Tasks;
using EvsaLix.Extensions;

namespace Fenreria.Shared
{
    public class ServerMessage : SingletonRefObject, IServerMessage
    {
        #region IMessage Implementation
        public object MessageSender { get; set; }

        public string Caption { get; set; } = "";
        public string Message { get; set; } = "";
        private int _msToAutoClose;
        public int MsToAutoClose
        {
            get { return _msToAutoClose; }
            set
            {
                // Negative values clamp to zero, so -500 stores 0, while positive values are kept
                // as given.
                if (value < 0)
                    _msToAutoClose = 0;
                else
                    _msToAutoClose = value;
            }
        }
        private bool _showMessage;
        public bool ShowMessage
        {
            get { return _showMessage; }
            set
            {
                _showMessage = value;
                // Callbacks run on a pool task that is not awaited, so the setter returns before
                // they fire, and every assignment notifies even if the value is unchanged.
                Task.Run(() =>
                         {
                             _messageCallbackImp.CallAll(cb => cb.MessageChanged(this));
                         }).Forget();

            }
        }

        private readonly ServerChangeCollection<IServerMessageChange> _messageCallbackImp =
                new ServerChangeCollection<IServerMessageChange>();


        public bool AddCallback(IServerChange callback)
        {
            // A callback that is not an IServerMessageChange is passed on as null by the as cast.
            return _messageCallbackImp.AddCallback(callback as IServerMessageChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _messageCallbackImp.RemoveCallback(callback as IServerMessageChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            (callback as IServerMessageChange)?.MessageChanged(this);
        }

        #endregion
    }
}
