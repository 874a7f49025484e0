using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Pyrocam.III;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Pyrocam.III
{
	/// <summary>
	/// Reports each attached Pyrocam III camera as a data source and registers itself with the
	/// trunk as the raw data source enumerator.
	/// </summary>
	public class PyrocamIIIRawDataSourceEnumerator : SingletonRefObject, IRawDataSourceEnumerator
	{
		private ICoreLogicTrunk _pIIITrunk;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="trunk"> Core Logic Trunk </param>
		public PyrocamIIIRawDataSourceEnumerator(ICoreLogicTrunk trunk)
		{
			this._pIIITrunk = trunk;

			// The key is the enum member's name, so lookups must pass the same
			// IRawDataSourceEnumerator name as a string, as the data server does.
			this._pIIITrunk.AddInterfaceX(Fenreria.Interfaces.RawDataSource.RawDataSourceInterfaces.IRawDataSourceEnumerator.ToString(), this);
		}


		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern SafeFileHandle CreateFile(
			string lpFileName, uint dwDesiredAccess, uint dwShareMode,
			nint pSecurityAttributes, uint dwCreationDisposition,
			uint dwFlagsAndAttributes, nint hTemplateFile);
		private const uint CREATE_NEW = 1;
		private const uint CREATE_ALWAYS = 2;
		private const uint OPEN_EXISTING = 3;
		private const uint OPEN_ALWAYS = 4;
		private const uint TRUNCATE_EXISTING = 5;
		//************************************************************************
		/// <summary>
		/// Enumerate data sources.
		/// </summary>
		/// <returns> List of data sources. </returns>
		public IList<IDSInfo> EnumerateDataSources()
		{
			// The camera API is resolved from the same trunk by its PyrocamIIIAPI interface name.
			IPyrocamIIIAPI pIIIAPI = _pIIITrunk.GetInterfaceX(PyrocamIIIInterfaces.PYROCAM_III_API.ToString()) as IPyrocamIIIAPI;
			IList<IPyrocamFactory> cameras = pIIIAPI.EnumerateCameras();

			IList<IDSInfo> dataSources = new List<IDSInfo>();

			// Each camera yields one entry, so no cameras gives an empty list rather than null.
			foreach (IPyrocamFactory camera in cameras)
			{
				// Entries differ only by serial number; the machine name, model text, assembly
				// file and source key are the same for every camera: the model's name that the
				// program's lists hold.
				Fenreria.Shared.DataSourceInfo dataSourceInfo = new Fenreria.Shared.DataSourceInfo(
					System.Environment.MachineName, Fenreria.Shared.ReservedDataSourceNames.PYROCAM_IIIHR_MODEL_NAME, camera.SerialNumber.ToString(),
					"Fenreria.Source.Pyrocam.III.dll", Fenreria.Shared.ReservedDataSourceNames.PYROCAM_IIIHR_MODEL_NAME);
				dataSources.Add(dataSourceInfo);
			}
			
			return dataSources;
		}
	}
}
