/*
 * Relays gain correction notices (lock, on/off and gain frame written) to subscribers, each by
 * raising its own event with the caller's sender. The name and key are set once, in the
 * constructor.
 */
using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource;

using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared
{
    public class GainCorrectionRouter : SingletonRefObject, IGainCorrectionChange, IServerChange, IUniqueKey, IRouterChange
    {
        private readonly string _clientName;
        private readonly string _uniqueKey;

        public GainCorrectionRouter(string name)
        {
            _clientName = name;
            _uniqueKey = Guid.NewGuid().ToString();
        }

        public void LockChanged(object sender)
        {
            LockChange?.Invoke(sender);
        }

        public void OnOffChanged(object sender)
        {
            OnOffChange?.Invoke(sender);
        }

        public void GainFrameWritten(object sender)
        {
            // A written frame is reported through GainFrameWrite, and the sender is the only data
            // handed on.
            GainFrameWrite?.Invoke(sender);
        }

        public string UniqueKey => _uniqueKey;
        public string ClientName => _clientName;


        public event Void_Object OnOffChange;
        public event Void_Object LockChange;
        public event Void_Object GainFrameWrite;

        

   

    }
}
