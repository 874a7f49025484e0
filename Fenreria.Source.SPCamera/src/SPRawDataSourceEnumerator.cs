/*
 * Lists the SP cameras on the capture bus as data source descriptors. It gets the camera API from
 * the trunk by name, asks it for the camera count, and then asks for the capture info of each
 * camera. It keeps only entries whose model string contains SPCAM. Each kept camera becomes a
 * DataSourceInfo holding the machine name, the second token of its model string, its serial number
 * and this assembly's file name.
 */
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.SP;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;

namespace Fenreria.Source.SPCamera
{
    public class SPRawDataSourceEnumerator : SingletonRefObject, IRawDataSourceEnumerator
    {
        private ICoreLogicTrunk _spTrunk;

        public SPRawDataSourceEnumerator(ICoreLogicTrunk trunk)
        {
            _spTrunk = trunk;
        }

        public IList<IDSInfo> EnumerateDataSources()
        {
            ISPAPI camAPI = _spTrunk.GetInterfaceX((SPCameraInterfaces.SP_CAMERA_API).ToString()) as ISPAPI;
            uint count = 0;
            camAPI.SPCaptureBusCameraCount(ref count);

            SPCaptureInfo[] infos = null;
            IList<IDSInfo> dsInfo = new List<IDSInfo>();

            //enumerate the available cameras
            camAPI.SPCaptureBusEnumerateCameras(ref infos, ref count);
            foreach (var info in infos)
            {
                if (new string(info.pszModelString).Contains("SPCAM"))
                {
                    char[] splitOptions = { ' ', '\0', '"' };
                    string modelString = new
                        string(info.pszModelString);
                    // Splitting on space, NUL and double quote gives empty tokens between adjacent
                    // separators; for a model string SPCAM X1 the tokens start SPCAM, X1, so
                    // mname[1] is X1 and serves as both model name and final argument.
                    string[] mname = modelString.Split(splitOptions);

                    string systemName = System.Environment.MachineName;
                    string modelName = mname[1];
                    string id = info.SerialNumber.ToString();
                    string dll = "Fenreria.Source.SPCamera.dll";

                    DataSourceInfo ds = new DataSourceInfo(systemName, modelName, id, dll, mname[1]);
                    dsInfo.Add(ds);
                }
            }

            return dsInfo;
        }
    }
}
