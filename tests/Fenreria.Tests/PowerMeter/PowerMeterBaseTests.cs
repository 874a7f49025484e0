/*
 * Checks PowerMeterBase in two ways. First, how the unit string of a reading becomes a base and a
 * prefix. Second, the selector and disposal paths of PulsarCoreLogicTrunk and UsbXCoreLogicTrunk,
 * both driven by the TwoMeters fake. TwoMeters records which device handle started streaming and
 * whether it was disposed. The tests read those fields after selecting a meter by serial, or after
 * disposing a DataServerCoreLogicTrunk that holds the driver trunk.
 */
using System;
using EvsaLix.Results.Translation;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.DataSource;
using Fenreria.PowerMeter;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using Mivelin.PowerMeter.Pulsar;
using Mivelin.PowerMeter.UsbX;
using Xunit;

namespace Fenreria.Tests.PowerMeter
{
    /// <summary>
    /// PowerMeterBase's units, which the drivers' readings carry (068 and 069 prefix them, "mJ", "kW"),
    /// and the device that 068's and 069's selectors, each a PowerMeterBase, stream from.
    /// </summary>
    public class PowerMeterBaseTests
    {
        /// <summary>
        /// Only the unit string varies; the other fields of the reading are fixed, so the unit
        /// properties depend on units alone.
        /// </summary>
        private static PowerMeterBase MeterReading(string units) =>
            new PowerMeterBase { Reading = new _MeasureArrivedStruct(0, 0, 0, 1, units, 0) };

        [Fact]
        public void TheUnitsOfAReading_GiveItsBaseAndPrefix_AndAnUnknownBaseIsRefused()
        {
            // "mJ" splits into the prefix m, giving Milli, and the base J, giving Energy.
            var prefixed = MeterReading("mJ");
            Assert.Equal(EnergyUnitBase.Energy, prefixed.PowerMeterUnitBase);
            Assert.Equal(EnergyUnitQuantifier.Milli, prefixed.PowerMeterUnitQuantifier);

            // With no prefix, "W" gives Power with the quantifier None.
            var bare = MeterReading("W");
            Assert.Equal(EnergyUnitBase.Power, bare.PowerMeterUnitBase);
            Assert.Equal(EnergyUnitQuantifier.None, bare.PowerMeterUnitQuantifier);

            // V is no base the property recognises, so reading the base throws instead of
            // returning a default.
            Assert.Throws<InvalidOperationException>(() => MeterReading("mV").PowerMeterUnitBase);
        }

        /// <summary>
        /// The Pulsar (068) or USB (069) control with two meters: device 0, serial 11, has no head,
        /// so the enumerator leaves it out; device 1, serial 22, has a head on channel 0.
        /// </summary>
        private sealed class TwoMeters : IMivelinFastX, IMivelinUsbX
        {
            /// <summary>
            /// Stays -1 until StartCS records a handle, so -1 means no device was streamed.
            /// </summary>
            public short StreamedDevice = -1;
            public int OpenUSB(ref int warning) { warning = 0; return 0; }
            public int RefreshAllDevices() => 0;
            public int CloseUSB() => 0;
            public int GetNumberOfDevices(ref short numberOfDevices) { numberOfDevices = 2; return 0; }
            /// <summary>
            /// Handles equal indexes, so device 1 streams as handle 1.
            /// </summary>
            public int GetDeviceHandle(short deviceIndex, ref short deviceHandle) { deviceHandle = deviceIndex; return 0; }
            public int GetDeviceInfo(short deviceHandle, ref int serialNumber, ref object nameString)
            {
                // Handle 0 reports serial 11 and every other handle reports serial 22.
                serialNumber = deviceHandle == 0 ? 11 : 22;
                nameString = "Pulsar";
                return 0;
            }
            public int GetChannelInfo(short deviceHandle, short channel, ref int serialNumber, ref object idString, ref object nameString)
            {
                // Device 0, and any channel but 0, answer with a nonzero failing code: this is how
                // the fake has no head.
                if (deviceHandle == 0 || channel != 0)
                    return unchecked((int)0x80040212);
                idString = "PE";
                nameString = "Head";
                return 0;
            }
            public int GetMeasurementMode(short deviceHandle, short channel, ref short mode) => 0;
            public int GetRanges(short deviceHandle, short channel, ref short rangeIndex, ref object rangeStrings) => 0;
            public int SetExtTrigOnOff(short deviceHandle, short channel, short extTrigOnOff) => 0;
            public int StartCS(short deviceHandle) { StreamedDevice = deviceHandle; return 0; }
            public int StopCS(short deviceHandle) => 0;
            public int StopAllCS() => 0;
            public int EnableDisableChannelForCS(short deviceHandle, short channel, short enable) => 0;
            public int GetData() => 0;
            /// <summary>
            /// Callbacks are accepted but not kept; no test here needs change notices.
            /// </summary>
            public bool AddCallback(IServerChange callback) => true;
            public bool RemoveCallback(IServerChange callback) => true;
            public void EventRefresh(IServerChange callback) { }
            /// <summary>
            /// Set by Dispose and read by the disposal test to see that the control was released.
            /// </summary>
            public bool Disposed;
            public void Dispose() { Disposed = true; }
        }

        [Fact]
        public void SelectingAMeter_AfterOneWithNoHead_StreamsFromThatMeter()
        {
            var pulsarMeters = new TwoMeters();
            var pulsarTrunk = new PulsarCoreLogicTrunk();
            // The control goes on the trunk under the name the trunk looks it up by, before the
            // selector is first asked for.
            pulsarTrunk.AddInterfaceX(MivelinPowerMeterInterfaces.MIVELIN_FASTX.ToString(), pulsarMeters);
            var usbXMeters = new TwoMeters();
            var usbXTrunk = new UsbXCoreLogicTrunk();
            usbXTrunk.AddInterfaceX(MivelinPowerMeterInterfaces.MIVELIN_USBX.ToString(), usbXMeters);

            ((IPowerMeterSelectConnect)pulsarTrunk.GetInterfaceX(PowerMeterInterfaces.POWERMETER_SELECT_CONNECT.ToString()))
                .SelectPowerMeter(new PMInfo { SerialNumber = "22" });
            ((IPowerMeterSelectConnect)usbXTrunk.GetInterfaceX(PowerMeterInterfaces.POWERMETER_SELECT_CONNECT.ToString()))
                .SelectPowerMeter(new PMInfo { SerialNumber = "22" });

            Assert.Equal(1, pulsarMeters.StreamedDevice);
            Assert.Equal(1, usbXMeters.StreamedDevice);
        }

        /// <summary>
        /// A source's trunk, disposed as the data server drops the source, disposes its power meters'
        /// trunk and through it each driver's trunk, which releases its control.
        /// </summary>
        [Fact]
        public void DisposingTheSourceTrunk_ReleasesThePulsarControl()
        {
            var pulsarMeters = new TwoMeters();
            var pulsarTrunk = new PulsarCoreLogicTrunk();
            pulsarTrunk.AddInterfaceX(MivelinPowerMeterInterfaces.MIVELIN_FASTX.ToString(), pulsarMeters);
            // The source trunk provides the POWERMETER_SETTINGS trunk, and the driver trunk is
            // registered on it under its library's file name.
            var sourceTrunk = new DataServerCoreLogicTrunk();
            ((ICoreLogicTrunk)sourceTrunk.GetInterfaceX(PowerMeterInterfaces.POWERMETER_SETTINGS.ToString()))
                .AddInterfaceX("Mivelin.PowerMeter.Pulsar.dll", pulsarTrunk);

            sourceTrunk.Dispose();

            // Disposal reaches the control only by going from the source trunk, through the power
            // meters' trunk, to the driver trunk.
            Assert.True(pulsarMeters.Disposed);
        }
    }
}
