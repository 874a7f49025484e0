/// <summary>
/// Enumerator providing how many power-meter DLLs there are in this folder
/// </summary>

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.TreePattern;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.PowerMeter
{
    public class PowerMeterEnumerator : SingletonRefObject, IPowerMeterEnumerator2
    {
        /// <summary>
        /// This trunk loads each plug-in DLL and returns that plug-in's own trunk, which supplies
        /// the per-DLL enumerator.
        /// </summary>
        private readonly ICoreLogicTrunk _powerMeterCoreLogicTrunk;
        private readonly ServerChangeCollection<IPowerMeterEnumeratorChange> _callbacks
            = new ServerChangeCollection<IPowerMeterEnumeratorChange>();
        public PowerMeterEnumerator(ICoreLogicTrunk trunk)
        {
            _powerMeterCoreLogicTrunk = trunk;
        }

        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IPowerMeterEnumeratorChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IPowerMeterEnumeratorChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            // Only the given callback is notified, and only if it implements
            // IPowerMeterEnumeratorChange.
            callback.TryAs<IPowerMeterEnumeratorChange>(cb => cb.NotifyPowerMetersEnumerated(this));
        }

        /// <summary>
        /// The folder searched is the one holding this assembly. It falls back to "./" only when
        /// that lookup throws NullReferenceException. Devices are appended in file order, DLL by
        /// DLL.
        /// </summary>
        public IList<IPMInfo> EnumeratePowerMeters()
        {
            var devices = new List<IPMInfo>();

            string deviceDllSearchPath = "./";
            try
            {
                deviceDllSearchPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
            catch (NullReferenceException) { }

            // Get all PowerMeter device assemblies
            DirectoryInfo dirInfo = new DirectoryInfo(deviceDllSearchPath);
            // When the folder is missing, an empty list is still recorded and callbacks still
            // fire.
            if (dirInfo.Exists)
            {
                FileInfo[] fileInfos = dirInfo.GetFiles("*.PowerMeter.*.dll", 
                    SearchOption.TopDirectoryOnly);
                foreach (FileInfo fileInfo in fileInfos)
                {
                    // Try to enumerate power meters of this assembly
                    foreach (var singleAvailablePowerMeter in EnumerateSingleDll(fileInfo))
                    {
                        devices.Add(singleAvailablePowerMeter);
                    }
                }
            }
            // Record the currently discovered devices. We do not have to re-enumerate all drivers
            // if we are searching for a single device.
            LastEnumeratedPowerMeters = devices;
            // The list is stored before callbacks run, so a callback that reads
            // LastEnumeratedPowerMeters sees the new result, which is the same list object that is
            // returned.
            _callbacks.CallAll(cb => cb.NotifyPowerMetersEnumerated(this));
            return devices;
        }

        /// <summary>
        /// This stays null until EnumeratePowerMeters first runs.
        /// </summary>
        public IReadOnlyList<IPMInfo> LastEnumeratedPowerMeters { get; private set; }

        private IList<IPMInfo> EnumerateSingleDll(FileInfo fileInfo)
        {
            var devices = new List<IPMInfo>();
            IPowerMeterEnumerator pmEnumerator = null;

            // Paths containing ".api.dll" or ".ui.dll", in any letter case, are skipped even
            // though they match the search pattern. An example is "A.PowerMeter.B.ui.dll".
            if (!fileInfo.FullName.ToLower().Contains(".api.dll") &&
                    !fileInfo.FullName.ToLower().Contains(".ui.dll"))
            {
                // Get the core logic of the dll
                var powerMeterCore = _powerMeterCoreLogicTrunk.GetInterfaceX(fileInfo.FullName) as ICoreLogicTrunk;

                if (powerMeterCore != null)
                {
                    // The plug-in's own trunk is asked for its enumerator under the same
                    // POWERMETER_ENUMERATOR name this trunk uses.
                    pmEnumerator = powerMeterCore.GetInterfaceX(PowerMeterInterfaces.POWERMETER_ENUMERATOR.ToString()) 
                        as IPowerMeterEnumerator;
                }

                // Let the Api do the work of enumerating the devices it knows about
                try
                {
                    // A missing enumerator yields a null list and no devices. Any exception from
                    // the plug-in is swallowed, so one failing DLL adds nothing but does not stop
                    // the others.
                    var powerMeterList = pmEnumerator?.EnumeratePowerMeters();
                    if (powerMeterList != null && powerMeterList.Count > 0)
                    {
                        foreach (var singleAvailablePowerMeter in powerMeterList)
                        {                            
                            devices.Add(singleAvailablePowerMeter);
                        }
                    }
                }
                catch
                {
                }
            }
            return devices;
        }

        
    }

}
