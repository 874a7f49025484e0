/*
 * Fills a read-only camera information panel once, when it is constructed. The consumer comes from
 * the given trunk, and both the Pleora raw data source and the camera info come from the
 * consumer's raw data source trunk. The firmware version, checksum, format, pixel pitch and
 * detector grade are shown as text, and errors while reading them go to the consumer's error
 * handler.
 */
using System;

using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.Pyrocam.IV;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Pyrocam.IV.UI
{
    public partial class PyrocamIVCameraInfoUI: IVisibilityPersistence
    {
        public PyrocamIVCameraInfoUI(ICoreLogicTrunk trunk)
        {
            InitializeComponent();

            // These lookups run before the try block, so a missing interface or a failed cast here
            // escapes the constructor instead of reaching the error handler.
            var consumer = trunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;

            var pleoraRDS = (IPleoraRawDataSource)consumer!.RawDataSourceTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString())!;
            var rdsCLT = consumer.RawDataSourceTrunk;
            var info = (IPyrocamIVInfo)rdsCLT.GetInterfaceX(PIVDataSourceInterfaces.CAMERA_INFO.ToString())!;

            try
            {
                _pleoraVersion.Text = pleoraRDS.FirmwareVersion;
                // The source is cast to the concrete PyrocamIVRawDataSource to read the internal
                // firmware version and FPGA checksum; any other type throws InvalidCastException,
                // which the catch reports.
                _fwVersion.Text = ((PyrocamIVRawDataSource) pleoraRDS).InternalFWVersion;
                _FPGAChecksum.Text = ((PyrocamIVRawDataSource)pleoraRDS).FPGAChecksum;
                _format.Text = info.Format;
                _pixelPitch.Text = info.PixelPitch.ToString();

                // A grade other than A, B or C leaves the grade text unchanged.
                switch (info.DetectorGrade)
                {
                    case PIVDetectorGrades.A:
                        _cameraGrade.Text = "A";
                        break;
                    case PIVDetectorGrades.B:
                        _cameraGrade.Text = "B";
                        break;
                    case PIVDetectorGrades.C:
                        _cameraGrade.Text = "C";
                        break;
                }
            }
            catch (Exception e)
            {
                consumer.CoreErrorHandler(e);
            }
        }

        public string VisibilityPersistenceString => "A String";

        public ICoreLogicTrunk? rdsCLT { get; set; }
    }
}
