/*
 * Declares six one-way hardware notifications covering shutter, fan, camera thermistor trip,
 * external power, and thermistor body availability and temperature; each passes the sender and a
 * remote caller neither waits for nor sees receiver errors.
 */
namespace Fenreria.Interfaces.BeamWatchAM
{
    using Fenreria.TreePattern.Interfaces;
    using System.Runtime.Remoting.Messaging;

    public interface IAMHardwareChange : IServerChange, IUniqueKey
    {

        [OneWay]
        void ShutterChanged(object sender);

        [OneWay]
        void FanChanged(object sender);


        [OneWay]
        void CameraThermistorTripped(object sender);


        [OneWay]
        void ExternalPowerChanged(object sender);

        [OneWay]
        void ThermistorBodyAvailableChanged( object sender );
        [OneWay]
        void ThermistorBodyTempChanged( object sender );
    }
}
