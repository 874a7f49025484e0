/*
 * Bundles a camera's serial number, model, sensor text and sensor size into one value; the
 * constructor sets every field at once.
 */
namespace Fenreria.Source.PGR2.API
{
    public struct PGRCameraInfo
    {
        public PGRCameraInfo(uint serialNumber, string modelName, string sensorInfo, uint sensorWidth, uint sensorHeight)
        {
            this.serialNumber = serialNumber;
            this.modelName = modelName;
            this.sensorInfo = sensorInfo;
            this.sensorWidth = sensorWidth;
            this.sensorHeight = sensorHeight;
        }
        public uint serialNumber;
        public string modelName;
        public string sensorInfo;
        /// <summary>
        /// Unsigned, so sensor sizes can't go negative.
        /// </summary>
        public uint sensorWidth;
        public uint sensorHeight;
    }
}
