/*
 * Declares OneWay remoting callbacks that tell a listener which IVimbaAccess flag changed; each
 * passes only the sender, so the new value has to be read elsewhere, and the call returns without
 * waiting for the listener.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.Vimba
{
    public interface IVimbaAccessChange: IServerChange, IUniqueKey
    {
        [OneWay]
        void FrameFormatOnChanged(object sender);

        [OneWay]
        void FrameRateOnChanged(object sender);

        [OneWay]
        void EGBOnChanged(object sender);

        [OneWay]
        void TriggerOnChanged(object sender);

        [OneWay]
        void CaptureOnChanged(object sender);

        [OneWay]
        void VimbaCamInfoOnChanged(object sender);

        [OneWay]
        void VimbaFWInfoOnChanged(object sender);
        
    }
}
