/*
 * Declares eight notifications about beam maker settings, each taking only the sender and each
 * marked [OneWay], so under .NET Remoting the caller returns at once, gets no result and does not
 * see exceptions the receiver throws.
 */
namespace Fenreria.Interfaces.BeamMaker
{
    using Fenreria.TreePattern.Interfaces;
    using System.Runtime.Remoting.Messaging;

    public interface IBeamMakerAccessChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void ModeGeneratorOnChanged(object sender);

        [OneWay]
        void BeamSizeOnChanged(object sender);

        [OneWay]
        void FrameSizeOnChanged(object sender);

        [OneWay]
        void FrameRateOnChanged(object sender);

        [OneWay]
        void NoiseOnChanged(object sender);

        [OneWay]
        void BeamLocationOnChanged(object sender);

        [OneWay]
        void BeamArrayOnChanged(object sender);

        [OneWay]
        void AutoZeroIntensityChanged(object sender);
    }
}
