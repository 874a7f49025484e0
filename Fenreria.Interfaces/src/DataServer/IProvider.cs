/*
 * Describes a data provider: every connect, disconnect, start and stop call names its consumer, so
 * one provider can be driven separately for each consumer, with subscribers listed as strings.
 */
namespace Fenreria.Interfaces.DataServer
{
  using Fenreria.Interfaces.DataSource;
  using Fenreria.TreePattern.Interfaces;
  using System.Collections.Generic;

  public interface IProvider
  {
    void Connect( IConsumer consumer, IDSInfo info );

    /// <summary>
    /// The flag chooses whether disconnecting also stops sending to that consumer.
    /// </summary>
    void Disconnect( IConsumer consumer, bool stopSendingToConsumer );

    void StartSending( IConsumer consumer );

    void StopSending( IConsumer consumer );

    List<string> SubscribersList { get; }

    IDataServer DataServer { get; set; }

    ICoreLogicTrunk RawDataSourceTrunk { get; }

    IDSInfo DataSourceInfo { get; }

    void ShutDown();

    string UniqueKey{ get; set; }
  }
}
