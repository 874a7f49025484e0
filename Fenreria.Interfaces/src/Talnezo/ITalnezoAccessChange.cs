/*
 * Lets a listener learn from which method is called which camera control group flag changed; the
 * first five method names are the same as those in IVimbaAccessChange.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.Talnezo
{
    /// <summary>
    /// Remoting callbacks, one for each ITalnezoAccess flag; OneWay calls do not block the sender.
    /// </summary>
    public interface ITalnezoAccessChange : IServerChange, IUniqueKey
    {
        /// <summary>
        /// Gets only the sender and no flag value, so a listener that needs the new state has to
        /// read it elsewhere, such as from the matching ITalnezoAccess property.
        /// </summary>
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
        void TalnezoInfoOnChanged(object sender);

        [OneWay]
        void TalnezoFWInfoOnChanged(object sender);

        [OneWay]
        void TalnezoCoolingOnChanged(object sender);

        [OneWay]
        void TalnezoCorrectionOnChanged(object sender);

    }
}
