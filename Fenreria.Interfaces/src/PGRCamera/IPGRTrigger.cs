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

    /// <summary>
    /// Whether the camera is an FX, whose trigger is set up through its own setup word (the PGR
    /// cameras' trigger panel, 107, reads it).
    /// </summary>
    bool IsFX { get; }
}
