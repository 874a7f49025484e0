/*
 * Three one-way notifications, for shutter, fan and thermistor trip, each carrying only the
 * sender.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.BeamWatchAM
{
  public interface IBeamWatchAMRawDataSourceChange : IServerChange, IUniqueKey
  {
    [OneWay]
    void ShutterChanged(object sender);
    [OneWay]
    void FanChanged(object sender);
    [OneWay]
    void ThermistorIsTrippedChanged(object sender);   
  }
}
