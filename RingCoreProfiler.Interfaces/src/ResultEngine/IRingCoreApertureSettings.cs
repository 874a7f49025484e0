/*
 * Declares automatic aperture settings: an on/off flag and a mode, either minima or curvature,
 * plus a listener with one callback for each setting.
 */
using Fenreria.TreePattern.Interfaces;

namespace RingCoreProfiler.Interfaces.ResultEngine
{
    public enum AutoApertureMode
    {
        Minima,
        Curvature
    }

    public interface IRingCoreApertureSettingChange : IServerChange, IUniqueKey
    {
        void AutoEnabledChanged( object sender );
        void ModeChanged( object sender );
    }

    public interface IRingCoreApertureSettings : ISupportServerChange
    {
        bool AutoEnabled { get; set; }
        AutoApertureMode Mode { get; set; }
    }
}
