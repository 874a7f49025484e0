/*
 * Serves automation interfaces by key, building each one on first request around the wrapped core
 * trunk and caching it in _interfaceDict, so later requests get the same object. A lookup checks
 * the cache first and then runs through the key comparisons; at most one branch matches because
 * the keys are distinct strings. Keys such as AUTOMATION_LOGGER, AUTOMATION_TRUNK and the
 * AUTOMATION_RESULTS_ keys other than PRIORITY have no branch here, so this method returns null
 * for them.
 */
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;

namespace Fenreria.Automation
{
    public class AutomationBaseCLT : CoreLogicTrunk, IAutomationCLT
    {
        private new const string AUTOMATION_CONFIGURER = "AUTOMATION_CONFIGURER";

        protected readonly ICoreLogicTrunk _v5Core;

        /// <summary>
        /// Stores the core trunk that every wrapper except AutomationInstance and
        /// AutomationDataSourceVideoTrigger receives directly.
        /// </summary>
        public AutomationBaseCLT(ICoreLogicTrunk v5Trunk)
        {
            _v5Core = v5Trunk;
        }

        public override Object GetInterfaceX(String interfaceX)
        {
            if (_interfaceDict.ContainsKey(interfaceX))
            {
                return _interfaceDict[interfaceX];
            }

            // Not cached: each request yields a new AutomationConfigurer. The AutomationInstance
            // it wraps is fetched through the cache and created there on the first call, so all
            // configurers share one instance.
            if (interfaceX == AUTOMATION_CONFIGURER) //PROTECTED
            {
                return new AutomationConfigurer(GetInterfaceX(AutomationBaseInterfaces.AUTOMATION_INSTANCE) as AutomationInstance);
            }


            if (interfaceX == AutomationBaseInterfaces.AUTOMATION_INSTANCE)
            {
                _interfaceDict[interfaceX] = new AutomationInstance();
            }

            if (interfaceX == AutomationBaseInterfaces.AUTOMATION_SAVELOAD_SETUP)
            {
                _interfaceDict[interfaceX] = new AutomationSaveLoadSetup(_v5Core);
            }

            if (interfaceX == AutomationBaseInterfaces.AUTOMATION_SAVELOAD_DATA)
            {
                _interfaceDict[interfaceX] = new AutomationSaveLoadData(_v5Core);
            }

            if (interfaceX == AutomationBaseInterfaces.AUTOMATION_DATA_SOURCE)
            {
                _interfaceDict[interfaceX] = new AutomationDataSource(_v5Core);
            }

            if (interfaceX == AutomationBaseInterfaces.AUTOMATION_CALIBRATION)
            {
                _interfaceDict[interfaceX] = new AutomationCalibration(_v5Core);
            }

            if (interfaceX == AutomationBaseInterfaces.AUTOMATION_PROCESSOR)
            {
                var settings = new AutomationProcessor(_v5Core);
                _interfaceDict[interfaceX] = settings;
            }

            if (interfaceX == AutomationBaseInterfaces.AUTOMATION_RESULTS_PRIORITY)
            {
                _interfaceDict[interfaceX] = new AutomationResultsCapture(_v5Core);
            }

            if (interfaceX == AutomationBaseInterfaces.AUTOMATION_AUTO_APERTURE)
            {
                _interfaceDict[interfaceX] = new AutomationAutoAperture(_v5Core);
            }

            // Both keys construct AutomationFrameBuffer, but each key is cached separately, so
            // requesting both yields two distinct objects.
            if ((interfaceX == AutomationBaseInterfaces.AUTOMATION_FRAME_BUFFER)
            || (interfaceX == AutomationBaseInterfaces.AUTOMATION_COMMENTING))
            {
                _interfaceDict[interfaceX] = new AutomationFrameBuffer(_v5Core);
            }

            if (interfaceX == AutomationBaseInterfaces.AUTOMATION_DATA_SOURCE_EGB)
            {
                _interfaceDict[interfaceX] = new AutomationDataSourceEGB(_v5Core);
            }

            if (interfaceX == AutomationBaseInterfaces.AUTOMATION_POWER_ENERGY)
            {
                _interfaceDict[interfaceX] = new AutomationPowerEnergy(_v5Core);
            }

            if (interfaceX == AutomationBaseInterfaces.AUTOMATION_DATA_SOURCE_EXTERNAL_TRIGGER)
            {
                _interfaceDict[interfaceX] = new AutomationDataSourceExternalTrigger(_v5Core);
            }

            if (interfaceX == AutomationBaseInterfaces.AUTOMATION_DATA_SOURCE_VIDEO_TRIGGER)
            {
                // Throws AutomationCoreCorruptionException when the core has no data source trunk.
                // The VIDEO_TRIGGER lookup is passed through an as cast, so a missing or
                // different-typed trigger arrives as null.
                var dataSourceTrunk = _v5Core.GetInterfaceX("DATA_SOURCE_TRUNK") as ICoreLogicTrunk;
                if (dataSourceTrunk == null) //REQUIRED
                {
                    throw new AutomationCoreCorruptionException("DATA_SOURCE_TRUNK");
                }
                _interfaceDict[interfaceX] = new AutomationDataSourceVideoTrigger(dataSourceTrunk.GetInterfaceX("VIDEO_TRIGGER") as IVideoTrigger);
            }

            if (interfaceX == AutomationBaseInterfaces.AUTOMATION_MANUAL_APERTURE)
            {
                _interfaceDict[interfaceX] = new AutomationManualAperture(_v5Core);
            }

            if (interfaceX == AutomationBaseInterfaces.AUTOMATION_OPTICAL_SCALE)
            {
                _interfaceDict[interfaceX] = new AutomationOpticalScale(_v5Core);
            }

            if (interfaceX == AutomationBaseInterfaces.AUTOMATION_EXPORT)
            {
                _interfaceDict[interfaceX] = new AutomationExport(_v5Core);
            }

            if (interfaceX == AutomationBaseInterfaces.AUTOMATION_BLOOMING_CORRECTION)
            {
                _interfaceDict[interfaceX] = new AutomatedBloomingCorrection(_v5Core);
            }

            if (interfaceX == AutomationBaseInterfaces.AUTOMATION_BEAM_GAGE_TRUNK)
            {
                // Returns the wrapped core trunk itself rather than a wrapper around it.
                _interfaceDict[interfaceX] = _v5Core;
            }

            // Unmatched keys never enter the dictionary, so they yield null on every call rather
            // than being remembered.
            return _interfaceDict.ContainsKey(interfaceX) ? _interfaceDict[interfaceX] : null;
        }
    }
}
