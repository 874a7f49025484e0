/*
 * Declares beam profile notifications in three shapes: OnAxisChanged and the four Show...Changed
 * methods carry the new flag, three methods carry nothing, and five pass only the sender.
 */
namespace Fenreria.Interfaces.BeamProfile
{
    using Fenreria.TreePattern.Interfaces;

    public interface IBeamProfileChange: IServerChange, IUniqueKey
    {
        /// <summary>
        /// None are marked [OneWay], so a remote caller waits for each to return.
        /// </summary>
        void OnAxisChanged( bool onAxis );
        void ShowBeamWidthChanged( bool showBeamWidth );
        void ShowGaussFitChanged( bool showGauss );
        void ShowTophatChanged(bool showTophat);
        void ShowCaliperChanged(bool showCaliper);
        void ProfileChanged();
        void GaussChanged();
        void TopHatChanged();
        void RangeChanged(object sender);
        void VisibleRangeChanged(object sender);
        void PowerStateChanged(object sender);
        void LengthStateChanged(object sender);
        void BeamWidthChanged(object sender);
    }
}
