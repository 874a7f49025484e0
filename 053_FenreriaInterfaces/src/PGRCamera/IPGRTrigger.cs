using EvsaLix.Configuration;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.PGRCamera;

/// <summary>
/// Trigger settings that are persisted.
/// </summary>
public interface IPGRTrigger : ITrigger, IPersistent, ISupportServerChange
{
    bool PreTrigger { get; set; }
    bool PhotodiodeAccessory { get; set; }
}
