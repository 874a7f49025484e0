/*
 * Declares fifteen one-way notifications for caustic simulator settings, each passing the sender;
 * a remote caller returns at once without a result or the receiver's exceptions.
 */
namespace Fenreria.Interfaces.CausticSimulator
{
    using Fenreria.TreePattern.Interfaces;
    using System.Runtime.Remoting.Messaging;

    public interface ICausticSimulatorChange: IServerChange, IUniqueKey
    {
        /// <summary>
        /// These names do not follow ICausticSimulator's property names one-to-one (there is no
        /// ThetaXChanged or Z0Changed), so the property behind each notification cannot be read off
        /// its name.
        /// </summary>
        [OneWay]
        void DivergenceChanged(object sender);

        [OneWay]
        void WaistLocationChanged(object sender);

        [OneWay]
        void WaistSizeChanged(object sender);

        [OneWay]
        void ZLocChanged(object sender);

        [OneWay]
        void XLocChanged(object sender);

        [OneWay]
        void YLocChanged(object sender);

        [OneWay]
        void IntensityChanged(object sender);

        [OneWay]
        void AstigmatismChanged(object sender);

        [OneWay]
        void BeamPowerChanged(object sender);

        [OneWay]
        void RotationChanged(object sender);

        [OneWay]
        void TwistRateChanged(object sender);

        [OneWay]
        void EllipticityChanged(object sender);

        [OneWay]
        void AlignmentXChanged(object sender);

        [OneWay]
        void AlignmentYChanged(object sender);

        [OneWay]
        void PixelScaleChanged(object sender);
    }
}
