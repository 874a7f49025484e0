using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using EvsaLix.Configuration;
using EvsaLix.Results.Translation;
using Fenreria.Interfaces.Privilege;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.PowerMeter
{
    /// <summary>
    /// These strings are compared by value when a power meter is selected, so changing them breaks
    /// that match.
    /// </summary>
    public static class ReservedPowerMeterNames
    {
        //these are tested when selecting power meters in the PowerMeterSelect for UI translation.
        public const string FAUX = "FauxPower";
        public const string EA1 = "EA-1";
    }

    public enum FilterStates
    {
        IN,
        OUT
    }

    public enum PowerMeterConfigurationState
    {
        RANGE,
        WAVELENGTH
    }

    public enum PowerMeterInterfaces
    {
        POWERMETER_TRUNK,
        POWERMETER_ENUMERATOR,
        POWERMETER_SELECT_CONNECT,
        POWERMETER,
        POWERMETER_PARENT,
        POWERMETER_CONFIG,

        // The names under which the data server's trunk (033) keeps the power meters' trunk and
        // hands on to it the recorders and devices.
        POWERMETER_SETTINGS,
        IAPP_RECORDERS,
        IPERSISTENT_RECORDERS,
        GET_RECORDERS_BADGED_CALLBACK,
        IAPP_DEVICES,

        // The names that the Pyrocam III's trunk (111) asks its power meters' trunk for.
        IPowerMeterFactor,
        IPowerMeterCoefficient,
        IPowerMeterPmAtten,
        IPowerMeterUserdata,
    }

    public enum PowerMeterSelectConnectState
    {
        POWER_METER
    }

    /// <summary>
    /// The trunk of a power meter driver library: the power meter trunk loads one per library and
    /// hands out its services by name. It is disposed with the trunk that holds it, which releases
    /// what the driver holds.
    /// </summary>
    public interface IPowerMeterCoreLogicTrunk : ICoreLogicTrunk, IDisposable
    {
    }

    public interface IPowerMeterEnumerator
    {
        IList<IPMInfo> EnumeratePowerMeters();
    }

    /// <summary>
    /// Adds the result of the last enumeration as a read-only list, so callers can read it without
    /// enumerating again.
    /// </summary>
    public interface IPowerMeterEnumerator2 : IPowerMeterEnumerator, ISupportServerChange
    {
        IReadOnlyList<IPMInfo> LastEnumeratedPowerMeters { get; }

    }

    /// <summary>
    /// When WavelengthsAreDiscrete is true, WaveLength must be one of AvailableWaveLengths.
    /// Otherwise it must fall between MinWavelength and MaxWavelength.
    /// </summary>
    public interface IPowerMeterConfig
    {
        string[] AvailableRanges { get; }
        string Range { get; set; }
        string[] AvailableWaveLengths { get; }
        string WaveLength { get; set; }

        /// <summary>
        /// determines if power meter's wavelengths are discrete or continuous.
        /// </summary>
        bool WavelengthsAreDiscrete { get; }
        /// <summary>
        /// default values used for MaxWaveLength and MinWavelength are 1700/400 but may be overriden..
        /// THZ is 300,000/1,600,000 and BEAMSQUARED IS 190/2254
        /// </summary>
        int MinWavelength { get; }
        /// <summary>
        /// default values used for MaxWaveLength and MinWavelength are 1700/400 but may be overriden..
        /// /// THZ is 300,000/1,600,000 and BEAMSQUARED IS 190/2254
        /// </summary>
        int MaxWavelength { get; }

    }

    public interface IPowerMeter : ISupportServerChange
    {
        IPMInfo PowerMeterInfo { get; }
        Int16 Channel { get; set; }
        bool Trigger { get; set; }
        /// <summary>
        /// The reading for the given time, in the unit given by PowerMeterUnitBase and
        /// PowerMeterUnitQuantifier.
        /// </summary>
        double PowerMeterReading(DateTime time);
        EnergyUnitBase PowerMeterUnitBase { get; }
        EnergyUnitQuantifier PowerMeterUnitQuantifier { get; }
        double Scale { get; set; }
        /// <summary>
        /// Returns the allowed limits and step size for Scale.
        /// </summary>
        void GetScaleRange(out double max, out double min, out double incr);
        void GetData();
    }

    /// <summary>
    /// Combines persistence, change notification and privilege checks for selecting and connecting
    /// a meter.
    /// </summary>
    public interface IPowerMeterSelectConnect : EvsaLix.Configuration.IPersistent, ISupportServerChange, Fenreria.Interfaces.Privilege.IPrivilege
    {
        ICoreLogicTrunk PowerMeterCoreLogicTrunk { get; }
        // Select a power meter that is already in the IPowerMeterSelectConnect class creation.
        void SelectPowerMeter(IPMInfo pmInfo);
        void Disconnect();
        IPowerMeter SelectedPowerMeter { get; }
        IPMInfo SelectedPowerMeterInfo { get; }
    }


    /// <summary>
    /// Each notification below is OneWay, so the caller does not wait for it to finish, and
    /// exceptions thrown by the receiver do not reach the caller.
    /// </summary>
    public interface IPowerMeterChannelChange : IServerChange, IUniqueKey
    {
        /// <summary>
        /// sender passed in will be null if called via AMA, in which case channel can only be updated to a single
        /// channel and not all connected channels.
        /// this removes channels that are not selected for an automatic power meter.
        /// </summary>
        /// <param name="sender"></param>
        [OneWay]
        void PowerMeterChannelChanged(Object sender);
    }
    //notification that scale has changed 
    public interface IPowerMeterScaleChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void PowerMeterScaleChanged(Object sender);
    }

    /// <summary>
    /// PowerMeterChanging is raised before a change and PowerMeterChanged after it, so listeners
    /// can release the old meter first.
    /// </summary>
    public interface IPowerMeterChange : IServerChange, IUniqueKey
    {
        /// <summary>
        /// Signaled immediately before power is changed
        /// </summary>
        /// <param name="sender"></param>
        [OneWay]
        void PowerMeterChanging(Object sender);

        /// <summary>
        /// Signaled immediately after power is changed
        /// </summary>
        /// <param name="sender"></param>
        [OneWay]
        void PowerMeterChanged(Object sender);

        /// <summary>
        /// Signaled immediately after range is changed
        /// </summary>
        /// <param name="sender"></param>
        [OneWay]
        void RangeChange(Object sender);

        /// <summary>
        /// Signaled immediately after wavelength is changed
        /// 
        /// </summary>
        /// <param name="sender"></param>
        [OneWay]
        void WavelengthChange(Object sender);
    }

    public interface IUnplugArrived : IServerChange, IUniqueKey
    {
        /// <summary>
        /// Is set when USB port is disconnected
        /// sender passed in will be null if called via AMA
        /// </summary>
        /// <param name="sender"></param>
        [OneWay]
        void UnplugArrived(Object sender);
    }

    public interface IMeasureArrived : IServerChange, IUniqueKey
    {
        /// <summary>
        /// This will be called when running on completion of processing if more than one results trunk
        /// </summary>
        /// <param name="args"></param>
        [OneWay]
        void MeasureArrived(object args);
    }
    public interface IPowerMeterEnumeratorChange : IServerChange, IUniqueKey
    {
        /// <summary>
        /// Is set when power meter enumeration complete
        /// sender passed in will be null if called via AMA
        /// </summary>
        /// <param name="sender"></param>
        [OneWay]
        void NotifyPowerMetersEnumerated(object sender);
    }

    public interface IPowerMeterWavelengthChange : IServerChange, IUniqueKey
    {
        /// <summary>
        /// sender passed in will be null if called via AMA, in which case channel can only be updated to a single
        /// channel and not all connected channels.
        /// this removes channels that are not selected for an automatic power meter.
        /// </summary>
        /// <param name="sender"></param>
        [OneWay]
        void PowerMeterWavelengthChanged(Object sender);
    }

    public interface IPowerMeterTriggerChange : IServerChange, IUniqueKey
    {
        /// <summary>
        /// sender passed in will be null if called via AMA, in which case channel can only be updated to a single
        /// channel and not all connected channels.
        /// this removes channels that are not selected for an automatic power meter.
        /// </summary>
        /// <param name="sender"></param>
        [OneWay]
        void PowerMeterTriggerChanged(Object sender);
    }

}
