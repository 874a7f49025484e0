/*
 * Declares fourteen notifications about beam settings, each passed only the sender and no new
 * value.
 */
namespace Fenreria.Interfaces.BeamMaker
{
    using Fenreria.TreePattern.Interfaces;

    public interface IBeamMakerChange : IServerChange, IUniqueKey
    {
        /// <summary>
        /// None of these methods is marked [OneWay], unlike those in IBeamMakerAccessChange, so if
        /// called through a Remoting proxy the caller waits for each to return and receives its
        /// exceptions.
        /// </summary>
        void BeamSelectedChanged(object sender);
        void BeamTypeChanged(object sender);
        void BeamAngleChanged(object sender);
        void BeamPhaseChanged(object sender);
        void BeamWidthXChanged(object sender);
        void BeamWidthYChanged(object sender);
        void PixelBitsChanged(object sender);
        void BeamToFrameScaleXChanged(object sender);
        void BeamToFrameScaleYChanged(object sender);
        void BeamIntensityScaleChanged(object sender);
        void PixelScaleXChanged(object sender);
        void PixelScaleYChanged(object sender);
        void BeamPowerChanged(object sender);
        void BeamMakerLocationChanged(object sender);
    }
}
