/*
 * One-way notifications, one for each IBeamArray property; with OneWay, remoting callers neither
 * wait for a reply nor see handler exceptions.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.BeamMaker
{
  public interface IBeamArrayChange : IServerChange, IUniqueKey
  {
    [OneWay]
    void CentroidDeltaXChanged(object sender); 
    [OneWay]
    void CentroidDeltaYChanged(object sender); 
    [OneWay]
    void MRowsChanged(object sender); 
    [OneWay]
    void NColsChanged(object sender); 
    [OneWay]
    void OffsetXChanged(object sender); 
    [OneWay]
    void OffsetYChanged(object sender);
  }
}
