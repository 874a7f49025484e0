/*
 * Describes a frame consumer: frames arrive through ReceiveData and the NewFrame event, it holds
 * its provider, raw data source trunk and subscription rate, and it reports whether it is
 * receiving.
 */
namespace Fenreria.Interfaces.DataServer
{
    using System;
    using Fenreria.TreePattern.Interfaces;

    public interface IConsumer: IUniqueKey
    {
        event DataServerEvents._IRawFrame NewFrame;
        void ReceiveData( IRawFrame frame );

        IProvider Provider { get; set; }                
        ICoreLogicTrunk RawDataSourceTrunk { get; }
        ISubscriptionRate SubscriptionRate { get; set; }

        void Reset();

        /// <summary>
        /// Its signature matches DataServerEvents._CoreError, so the method can be passed where
        /// that delegate is expected.
        /// </summary>
        void CoreErrorHandler( Exception e );

        bool IsReceiving{ get; }
    }
}
