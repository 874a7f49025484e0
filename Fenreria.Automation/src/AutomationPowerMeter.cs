/*
 * Lets automation callers list, select and configure the connected power meters by display name.
 * Every helper property walks the trunk chain again on each access: from the data source trunk,
 * through the raw data source trunk, to the power meter settings trunk. Only the data source trunk
 * and the last enumeration are kept between calls. Reading PowerMeterList refreshes _connectedPMs,
 * which the PowerMeter setter depends on. Wavelength access goes through the config of the
 * currently selected meter, found by that meter's file name.
 */
using System;
using System.Collections.Generic;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Automation
{
    public class AutomationPowerMeter : SingletonRefObject, IAPowerMeter
    {
        private ISupportGetInterfaceX _dsTrunk;

        /// <summary>
        /// Filled only as a side effect of reading PowerMeterList, and empty when no enumerator is
        /// available.
        /// </summary>
        private IList<IPMInfo> _connectedPMs;

        #region constructor

        public AutomationPowerMeter(ISupportGetInterfaceX trunk)
        {
            if(trunk == null)
                throw new ArgumentNullException("trunk");
            _dsTrunk = trunk.GetInterfaceX(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK)) as ISupportGetInterfaceX;
            if(_dsTrunk == null)
                throw new InvalidOperationException("AutomationPowerMeter cannot find the data source trunk");
        }

        #endregion

        #region IPwerMeter

        public string PowerMeter
        {
            get
            {
                return PowerMeterConnector?.SelectedPowerMeterInfo?.DisplayName ?? string.Empty;
            }
            set
            {
                // Read only to refresh _connectedPMs before the search below; the returned names
                // are not used.
                var list = PowerMeterList;

                // Only the first matching display name is selected, and a name matching no
                // connected meter leaves the selection unchanged.
                foreach(var pm in _connectedPMs)
                {
                    if(pm.DisplayName == value)
                    {
                        if(PowerMeter == value)
                            return; // it is already set
                        else
                        {
                            PowerMeterConnector?.SelectPowerMeter(pm);
                            break;
                        }
                    }
                }
            }
        }

        public string[] PowerMeterList
        {
            get
            {
                // These defaults mean a call without an enumerator returns an empty array and
                // leaves _connectedPMs empty rather than null.
                string[] list = new string[0];
                _connectedPMs = new List<IPMInfo>();
                var enumerator = PowerMeterEnumerator;
                if (enumerator != null)
                {
                    _connectedPMs = enumerator.EnumeratePowerMeters();
                    list = new string[_connectedPMs.Count];
                    int iter = 0;
                    foreach(var pm in _connectedPMs)
                    {
                        list[iter++] = pm.DisplayName;
                    }
                }
                return list;
            }
        }

        public string WaveLength
        {
            get
            {
                // Null when no meter is selected or its config cannot be found.
                return PowerMeterConfig?.WaveLength;
            }
            set
            {
                if(WaveLength == value)
                    return;

                // Values not offered by the selected meter are ignored without error.
                var wlList = AvailableWaveLengths;
                foreach(var wl in wlList)
                {
                    if(wl == value && PowerMeterConfig != null)
                    {
                        PowerMeterConfig.WaveLength = value;
                        return;
                    }
                }
            }
        }

        public string[] AvailableWaveLengths
        {
            get
            {
                if (PowerMeterConfig != null)
                {
                    // An empty config array is replaced by a new empty array; otherwise whatever
                    // the config returns is passed on.
                    if(PowerMeterConfig.AvailableWaveLengths.Length == 0)
                    {
                        return new string[0];
                    }
                    return PowerMeterConfig.AvailableWaveLengths;
                }
                return new string[0];
            }
        }

        #endregion

        #region private helpers

        private ISupportGetInterfaceX PowerMeterTrunk
        {
            get
            {
                // Returns null when either trunk in the chain is not found.
                var parentTrunk = _dsTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString()) as ISupportGetInterfaceX;
                if (parentTrunk != null)
                {
                    return parentTrunk.GetInterfaceX(PowerMeterInterfaces.POWERMETER_SETTINGS.ToString()) as ISupportGetInterfaceX;
                }
                return null;
            }
        }
        private IPowerMeterConfig PowerMeterConfig
        {
            get
            {
                var selectedPM = PowerMeterConnector?.SelectedPowerMeterInfo;
                if(selectedPM != null)
                {
                    // The selected meter's file name is the key of its sub-trunk under the
                    // settings trunk.
                    var subtrunk = PowerMeterTrunk.GetInterfaceX(selectedPM.FileName) as ISupportGetInterfaceX;
                    if(subtrunk != null)
                        return subtrunk.GetInterfaceX(PowerMeterInterfaces.POWERMETER_CONFIG.ToString()) as IPowerMeterConfig;
                    
                    return null;
                }
                return null;

            }
        }
        private IPowerMeterEnumerator PowerMeterEnumerator
        {
            get
            {
                // Null when the settings trunk cannot be resolved, which PowerMeterList treats as
                // no meters.
                return PowerMeterTrunk?.GetInterfaceX(PowerMeterInterfaces.POWERMETER_ENUMERATOR.ToString()) as IPowerMeterEnumerator;

            }
        }
        private IPowerMeterSelectConnect PowerMeterConnector
        {
            get
            {
                return PowerMeterTrunk?.GetInterfaceX(PowerMeterInterfaces.POWERMETER_SELECT_CONNECT.ToString()) as IPowerMeterSelectConnect;

            }
        }

        #endregion
    }
}
