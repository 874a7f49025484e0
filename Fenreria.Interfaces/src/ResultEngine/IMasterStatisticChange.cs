using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// We need this so that we can get callbacks for Copy operations that change the settings directly.
    /// </summary>
    public interface IMasterStatisticChange : IServerChange
    {
        /// <summary>
        /// Each callback matches one IMasterStatistic setting, so copying settings directly still
        /// notifies listeners.
        /// </summary>
        void ResetChanged( object sender );
        void EnableChanged( object sender );
        void FrameCountChanged( object sender );
        void CapacityChanged( object sender );
        void TimeChanged( object sender );
        void ElapsedTimeChanged( object sender );
        void ModeChanged( object sender );
        void ResetOnStartChanged( object sender );
    }
}
