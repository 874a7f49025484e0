using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.Talnezo
{
    /// <summary>
    /// Provides access to the extended control commands
    /// </summary>
    public interface ITalnezoExControl
    {
        /// <summary>
        /// TRUE if the ADC is configured for low gain
        /// </summary>
        bool LowGain { get; }

        /// <summary>
        /// Select ADC low gain mode
        /// </summary>
        /// <param name="OnOff">TRUE selects low gain mode, FALSE selects high gain mode</param>
        void SetLowGain(bool OnOff);

        /// <summary>
        /// ADC Vin voltage
        /// The recommended value for best performance is 130
        /// </summary>
        int ADCVin { get; }

        /// <summary>
        /// Set ADC Vin voltage
        /// </summary>
        /// <param name="val">Voltage value</param>
        void SetADCVin(int val);

        /// <summary>
        /// ADC Vref voltatge
        /// The recommended value for best performance is 60
        /// </summary>
        int ADCVref { get; }

        /// <summary>
        /// Set ADC Vref voltage
        /// </summary>
        /// <param name="val">Voltage value</param>
        void SetADCVref(int val);

        /// <summary>
        /// VDETCOM bias voltage
        /// The recommended value for best performance is 200
        /// </summary>
        int VDETCOM { get; set; }

        /// <summary>
        /// Cooling set-point temperature value calculated in centidegrees Celsius
        /// with individual conversion rules per model
        /// </summary>
        int CoolingTemp { get; }

        /// <summary>
        /// Set the cooling set-point temperature value in centidegrees Celsius. The
        /// conversion from centidegrees Celsius to hardware commands depends
        /// on the hardware model.
        /// </summary>
        /// <param name="temp">Value to set the cooling set-point temperature in centidegrees Celsius</param>
        void SetCoolingTemp(int temp);
  		
        /// <summary>
        /// Temperature offset is used as a calibration value to translate raw
        /// temperature readings to degrees Centigrade. The recommended value for
        /// best performance is 525 (decimal).
        /// </summary>
        int TempOffset { get; set; }

        /// <summary>
        /// Temperature reading from the hardware converted to centidegrees Celsius
        /// </summary>
        int Temperature { get; }

        /// <summary>
        /// Continuous integration flag
        /// </summary>
        bool ContinuousIntegration { get; set; }

        /// <summary>
        /// Correction type
        /// </summary>
        CorrectionType Correction { get; }

        /// <summary>
        /// Select correction type
        /// </summary>
        /// <param name="correctionType">New correction type</param>
        void SetCorrection(CorrectionType correctionType);

        /// <summary>
        /// Load NUC correction data from a file
        /// </summary>
        void LoadNUCFile();

        /// <summary>
        /// NUC file name
        /// </summary>
        string NUCFileName { get; }

        /// <summary>
        /// Specify NUC file to use for calculations
        /// @param name Full file name
        /// </summary>
        /// <param name="name">Specify NUC file to use for calculations name Full file name</param>
        void SetNUCFileName(string name);

        /// <summary>
        /// Specifies whether ADC and Cooling settings are updated when a NUC file is loaded
        /// </summary>
        bool KeepSettingsOnNUCLoad { get; set; }

        /// <summary>
        /// List of recently loaded NUC files (names only)
        /// </summary>
        IList<string> NUCFileRecentList { get; set; }

        /// <summary>
        /// Get ADC vin range
        /// </summary>
        /// <param name="min">Lower limit of the range</param>
        /// <param name="max">Upper limit of the range</param>
        void GetADCVinRange(out int min, out int max);

        /// <summary>
        /// Get ADC vref range
        /// </summary>
        /// <param name="min">Lower limit of the range</param>
        /// <param name="max">Upper limit of the range</param>
        void GetADCVrefRange(out int min, out int max);

        /// <summary>
        /// Gets VDETCOM range
        /// </summary>
        /// <param name="min">Lower limit of the range</param>
        /// <param name="max">Upper limit of the range</param>
        void GetVDETCOMRange(out int min, out int max);

        /// <summary>
        /// Gets cooling temperature range in centidegrees Celsius
        /// </summary>
        /// <param name="min">Lower limit of the range in centidegrees Celsius</param>
        /// <param name="max">Upper limit of the range in centidegrees Celsius</param>
        void GetCoolingTempRange(out int min, out int max);

        /// <summary>
        /// Gets temperature offset range
        /// </summary>
        /// <param name="min">Lower limit of the range</param>
        /// <param name="max">Upper limit of the range</param>
        void GetTempOffsetRange(out int min, out int max);
    }

    /// <summary>
    /// Provides notifications about changes of the cooling and temperature values
    /// </summary>
    public interface ITalnezoExControlChange : IServerChange, IUniqueKey
    {
        /// <summary>
        /// Notifies about a change of the low nuc gain mode
        /// </summary>
        /// <param name="sender">Notification sender</param>
        [OneWay]
        void LowGainChanged(object sender);

        /// <summary>
        /// Notifies about a change of adc Vin voltage
        /// </summary>
        /// <param name="sender">Notification sender</param>
        [OneWay]
        void ADCVinChanged(object sender);

        /// <summary>
        /// Notifies about a change of adc Vref voltage
        /// </summary>
        /// <param name="sender">Notification sender</param>
        [OneWay]
        void ADCVrefChanged(object sender);

        /// <summary>
        /// Notifies about a change of VDETCOM bias voltage
        /// </summary>
        /// <param name="sender">Notification sender</param>
        [OneWay]
        void VDETCOMChanged(object sender);

        /// <summary>
        /// Notifies about a change of temperature offset value
        /// </summary>
        /// <param name="sender">Notification sender</param>
        [OneWay]
        void TempOffsetChanged(object sender);

        /// <summary>
        /// Notifies about a change of cooling set-point temperature value in centidegrees Celsius 
        /// </summary>
        /// <param name="sender">Notification sender</param>
        [OneWay]
        void CoolingTempChanged(object sender);

        /// <summary>
        /// Notifies about a change of a current temperature value in centidegrees Celsius
        /// </summary>
        /// <param name="sender">Notification sender</param>
        [OneWay]
        void TemperatureChanged(object sender);

        /// <summary>
        /// Notifies about a change of Horzizontal Invert option
        /// </summary>
        /// <param name="sender">Notification sender</param>
        [OneWay]
        void HorzInvertChanged(object sender);
        /// <summary>
        /// Notifies about a change of continuous integration option
        /// </summary>
        /// <param name="sender">Notification sender</param>
        [OneWay]
        void ContinuousIntegrationChanged(object sender);

        /// <summary>
        /// Notifies about correction type change
        /// </summary>
        /// <param name="sender">Notification sender</param>
        [OneWay]
        void CorrectionChanged(object sender);
        /// <summary>
        /// Notifies about NUC file name change
        /// </summary>
        /// <param name="sender">Notification sender</param>
        [OneWay]
        void NUCFileNameChanged(object sender);

        /// <summary>
        /// Notifies about recent NUC file list change
        /// </summary>
        /// <param name="sender">Notification sender</param>
        [OneWay]
        void NUCFileRecentListChanged(object sender);

        /// <summary>
        /// Notifies about NUC file being loaded
        /// </summary>
        /// <param name="sender">Notification sender</param>
        [OneWay]
        void NUCFileLoaded(object sender);
    }
}
