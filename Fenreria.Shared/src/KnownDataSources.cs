/*
 * Builds DataSourceInfo descriptors for known sources. Two fixed descriptors are created lazily on
 * the local machine and compared against by name elsewhere. The model-specific methods pass a
 * fixed model name to per-driver creators. The creators differ in the DLL file name they set and
 * in whether the machine field holds the local machine name, an IP address or a camera id.
 */
using System;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Quabevel;

namespace Fenreria.Shared
{
    public static class KnownDataSources
    {
        /// <summary>
        /// Lazy builds the descriptor once on first access, capturing the machine name at that
        /// moment; later reads return the same instance.
        /// </summary>
        private static readonly System.Lazy<DataSourceInfo> LazyBeamMaker =
            new System.Lazy<DataSourceInfo>(() => new DataSourceInfo(Environment.MachineName, "BeamMaker", "", "Fenreria.Source.BeamMaker.dll", "BeamMaker"));

        public static IDSInfo BeamMaker
        {
            get { return LazyBeamMaker.Value; }
        }

        static readonly System.Lazy<DataSourceInfo> LazyFileConsole =
            new System.Lazy<DataSourceInfo>(() => new DataSourceInfo(Environment.MachineName, "FileConsole", "", "Fenreria.Source.FileConsole.dll", "FileConsole"));

        public static IDSInfo FileConsole
        {
            get { return LazyFileConsole.Value; }
        }

        /// <summary>
        /// The model name becomes the data source name and sensorInfo becomes the model number,
        /// with the local machine as host.
        /// </summary>
        public static IDSInfo SP907(string sensorInfo, string serialNumber)
        {
            return CreatePGR2DataSource("SP907", sensorInfo, serialNumber);
        }

        public static IDSInfo SP928(string sensorInfo, string serialNumber)
        {
            return CreatePGR2DataSource("SP928", sensorInfo, serialNumber);
        }

        public static IDSInfo SP932(string sensorInfo, string serialNumber)
        {
            return CreatePGR2DataSource("SP932", sensorInfo, serialNumber);
        }

        /// <summary>
        /// Goes through the four-argument Vimba overload, which puts cameraId in the machine field.
        /// </summary>
        public static IDSInfo SP932A(string cameraModel, string serialNumber, string cameraId)
        {
            return CreateVimbaDataSource("SP932A", cameraModel, serialNumber, cameraId);
        }

        public static IDSInfo SP204S(string cameraModel, string serialNumber, string cameraId)
        {
            return CreateVimbaDataSource("SP204S", cameraModel, serialNumber, cameraId);
        }

        /// <summary>
        /// The data source name and model number both come from the enum value's name.
        /// </summary>
        public static IDSInfo SP402S(string serialNumber, string cameraId)
        {
            return CreateQuabevelDataSource(LucamModel.SP402S, serialNumber);
        }

        public static IDSInfo SP504S(string cameraModel, string serialNumber, string cameraId)
        {
            return CreateVimbaDataSource("SP504S", cameraModel, serialNumber, cameraId);
        }

        public static IDSInfo SP4096G(string cameraModel, string serialNumber, string cameraId)
        {
            return CreateVimbaDataSource("SP4096G", cameraModel, serialNumber, cameraId);
        }

        public static IDSInfo SP920(string sensorInfo, string serialNumber)
        {
            return CreatePGR2DataSource("SP920", sensorInfo, serialNumber);
        }

        public static IDSInfo SP920s(string sensorInfo, string serialNumber)
        {
            return CreatePGR2DataSource("SP920s", sensorInfo, serialNumber);
        }

        public static IDSInfo SP920g(string sensorInfo, string serialNumber)
        {
            return CreatePGR2DataSource("SP920g", sensorInfo, serialNumber);
        }

        public static IDSInfo SP300(string sensorInfo, string serialNumber)
        {
            return CreatePGR2DataSource("SP300", sensorInfo, serialNumber);
        }

        /// <summary>
        /// Builds a Swir descriptor named "SP301Q", with sensorInfo passed into the camera id slot
        /// and so stored as the machine.
        /// </summary>
        public static IDSInfo SP304L(string sensorInfo, string serialNumber)
        {
            return CreateSwirDataSource("SP301Q", sensorInfo, serialNumber);
        }

        public static IDSInfo CreatePGR2DataSource(string modelName, string sensorInfo, string serialNumber)
        {
            return new DataSourceInfo(Environment.MachineName, modelName, serialNumber, "Fenreria.Source.PGR2.dll", sensorInfo);
        }

        public static IDSInfo CreateQuabevelDataSource(LucamModel model, string serialNumber)
        {
            var sensorInfo = model.ToString();

            return new DataSourceInfo(Environment.MachineName, sensorInfo, serialNumber, "Fenreria.Source.QuabevelCamera.dll", sensorInfo);
        }

        /// <summary>
        /// Network-camera creators store the IP address in the machine field and reuse the model
        /// name as the model number.
        /// </summary>
        public static IDSInfo CreateAlliedVisionDataSource(string modelName, string ipAddress, string serialNumber)
        {
            return new DataSourceInfo(ipAddress, modelName, serialNumber, "Fenreria.Source.AlliedVision.dll", modelName);
        }

        public static IDSInfo CreateElrenoDataSource(string modelName, string ipAddress, string serialNumber)
        {
            return new DataSourceInfo(ipAddress, modelName, serialNumber, "Fenreria.Source.Elreno.dll", modelName);
        }

        public static IDSInfo CreateSwirDataSource(string modelName, string cameraId, string serialNumber)
        {
            return new DataSourceInfo(cameraId, modelName, serialNumber, "Fenreria.Source.Swir.dll", modelName);
        }

        public static IDSInfo CreateBaslerDataSource(string modelName, string ipAddress, string serialNumber)
        {
            return new DataSourceInfo(ipAddress, modelName, serialNumber, "Fenreria.Source.Basler.dll", modelName);
        }

        public static IDSInfo CreatePyrocamIVDataSource(string modelName, string ipAddress, string serialNumber)
        {
            return new DataSourceInfo(ipAddress, modelName, serialNumber, "Fenreria.Source.Pyrocam.IV.dll", modelName);
        }

        /// <summary>
        /// This three-argument overload sets a different DLL file name from the four-argument
        /// overload below.
        /// </summary>
        public static IDSInfo CreateVimbaDataSource(string modelName, string ipAddress, string serialNumber)
        {
            return new DataSourceInfo(ipAddress, modelName, serialNumber, "Fenreria.Source.AlliedVision.dll", modelName);
        }

        /// <summary>
        /// The model doubles as data source name and model number, and cameraId is stored as the
        /// machine.
        /// </summary>
        public static IDSInfo CreateVimbaDataSource(string model, string cameraModel, string serialNumber, string cameraId)
        {
            return new DataSourceInfo(cameraId, model, serialNumber, "Fenreria.Source.Vimba.dll", model);
        }

    }
}
