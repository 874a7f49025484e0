using EvsaLix.Configuration;
using Fenreria.Interfaces.Privilege;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.PGRCamera;

/// <summary>
/// Exposure, gain and black level of a PGR camera (102, 105), persisted with the trunk's state and
/// enabled by privilege.
/// </summary>
public interface IPGREGB : IEGB, IPersistent, IPrivilege, ISupportServerChange
{
}
