/*
 * Extends the Pleora raw data source for this camera: after a successful base connect it looks up
 * a serial port in the core logic trunk, fixes the frame geometry and pixel encoding, sets several
 * camera enum parameters, and switches on the temperature controller over that port. The port
 * lives in one field that every serial helper checks first. When that field is null, commands
 * yield a zero-filled reply and GetTemperature yields null. The TemperatureSelection hook points
 * the camera's bulk serial channel at the controller before enabling it. Disconnect releases the
 * port before the base disconnect, so the next Connect opens a fresh one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.Swir;
using Fenreria.Shared;
using Fenreria.Source.Pleora;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Swir
{
    public class SwirRawDataSource : PleoraRawDataSource, ISwirRawCapture
    {
        #region Private Variables

        /// <summary>
        /// Frame format returned by CurrentFrameFormat, rebuilt by UpdateCurrentFormat with a pixel
        /// scale of 15 on both axes.
        /// </summary>
        protected IRawFrame _currentFrameFormat;
        private IBitsPerPixel _bpp;
        /// <summary>
        /// Trunk used by ConfigureCamera to look up the serial port; the constructor rejects null.
        /// </summary>
        private readonly ICoreLogicTrunk _swirCoreLogicTrunk;
        /// <summary>
        /// Null until ConfigureCamera opens a port, and set back to null by a failed Open or by
        /// CloseSerialPort.
        /// </summary>
        private IPleoraSerialPort _serialPort;
        /// <summary>
        /// SendSerialCommand splits each command code into a low and a high byte; each *_GET code
        /// is its *_SET code plus 0x100.
        /// </summary>
        private const uint THERMISTOR_TEMP = 0x105;
        private const uint TEC_TEMP_GET = 0x104;
        private const uint TEC_TEMP_SET = 0x04;
        private const uint CONTROLER_STATE_GET = 0x107;
        private const uint CONTROLER_STATE_SET = 0x07;
        /// <summary>
        /// Offset of the data byte in a reply, read by GetTemperature and EnableTemperatureControl.
        /// </summary>
        private const uint RESPONSE_INDEX = 0x03;
        /// <summary>
        /// Target written with TEC_TEMP_SET whenever the value read back differs.
        /// </summary>
        private const int DEFAULT_TEMP = 30;

        #endregion

        #region Constructors

        public SwirRawDataSource(ICoreLogicTrunk swirCoreLogicTrunk): base(swirCoreLogicTrunk)
        {
            _swirCoreLogicTrunk = swirCoreLogicTrunk ?? throw new ArgumentNullException("SwirRawDataSource is unable to retrieve the an instance of ICoreLogicTrunk");
           
        }

        #endregion

        

        #region Public Members

        public override bool CalibrateCamera()
        {
            return true;
        }

        /// <summary>
        /// Camera setup runs only after the base connect succeeds; on failure the current
        /// IsConnected state is returned unchanged.
        /// </summary>
        public override bool Connect(IDSInfo dsInfo)
        {
            if (!base.Connect(dsInfo))
            {
                return IsConnected;
            }
            ConfigureCamera();
            return IsConnected;
        }

        public override bool Connect(string dsSerial)
        {
            if (!base.Connect(dsSerial))
            {
                return IsConnected;
            }

            ConfigureCamera();
            return IsConnected;
        }

        /// <summary>
        /// The port is closed while the base connection is still up, because CloseSerialPort calls
        /// Close only when IsOnline is true.
        /// </summary>
        public override void Disconnect()
        {
            CloseSerialPort();
            base.Disconnect();
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Close errors are swallowed and the field is cleared in finally in every case, so a later
        /// ConfigureCamera looks up and opens the port again.
        /// </summary>
        private void CloseSerialPort()
        {
            if (_serialPort == null)
            {
                return;
            }
            try
            {
                if (IsOnline)
                {
                    _serialPort.Close();
                }
            }
            catch
            {
            }
            finally
            {
                _serialPort = null;
            }
        }

        /// <summary>
        /// Returns at once if a port is already held, so a repeated connect does not reapply any
        /// settings. A port that fails to open is dropped, and the temperature steps below then get
        /// zero-filled replies. Enum values are chosen by their position in PossibleValues, so the
        /// result depends on the order in which the device lists them.
        /// </summary>
        private void ConfigureCamera()
        {
            if (_serialPort != null)
            {
                return;
            }
            _serialPort = (IPleoraSerialPort)_swirCoreLogicTrunk.GetInterfaceX("SERIAL_PORT");
            if (_serialPort != null && !_serialPort.Open(PleoraDeviceSerial.DEV_INTERNAL_CAMERA))
            {
                _serialPort = null;
            }

            UpdateCurrentFormat();

            this.UseEnumParameter("DnucEnable", p => p.Value = p.PossibleValues[0].ValueInt);
            this.UseEnumParameter("RoicGain", p => p.Value = p.PossibleValues[0].ValueInt);
            this.UseEnumParameter("DnucEnable", p => p.Value = p.PossibleValues[3].ValueInt);
            this.UseEnumParameter("BadPixelReplacement", p => p.Value = p.PossibleValues[1].ValueInt);
            this.UseEnumParameter("Mirror", p => p.Value = p.PossibleValues[3].ValueInt);

            EnableTemperatureControl();
        }

        protected override void TemperatureSelection()
        {
            ConfigureTempMonitoring();
        }

        /// <summary>
        /// Needs a reply of exactly 7 bytes; the zero-filled 8-byte fallback from SendSerialCommand
        /// fails that test, so a failed exchange gives null. The data byte is scaled as a 10-bit
        /// reading of 3.3 V and put through a thermistor formula less 273. Example: byte 233 gives
        /// 0.7509 V, ratio 0.7509/0.7491 ≈ 1.0024, log ≈ 0.0023, 1/0.0033546 ≈ 298.1, so about
        /// 25.1. Byte 0 makes Math.Log return negative infinity, so the result is -273. Exceptions
        /// also give null.
        /// </summary>
        protected override double? GetTemperature()
        {
            if (_serialPort == null)
            {
                return null;
            }
            double? result = null;
            try
            {
                var response = this.SendSerialCommand(THERMISTOR_TEMP, 0x00);
                if (response == null || response.Length != 7)
                {
                    return null;
                }
                var rcvTempRaw = (int)response[RESPONSE_INDEX];
                var thermVoltage = (3.3 * rcvTempRaw) / 1024.0;
                result = 1.0 / (0.003354 + 0.000257 * Math.Log(thermVoltage / (1.5 - thermVoltage))) - 273.0;
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Builds an 8-byte frame: 0x02, 0x01, 0x00, the command's low byte, its high byte, the
        /// value truncated to one byte, then two zeros. THERMISTOR_TEMP goes out with 0x05, 0x01,
        /// and TEC_TEMP_SET with 30 goes out with 0x04, 0x00, 0x1E. No path returns null or a short
        /// array: a missing port, a failed write, an exception or a short reply all give eight zero
        /// bytes, so callers can index RESPONSE_INDEX directly.
        /// </summary>
        private byte[] SendSerialCommand(uint command, uint value)
        {
            if (_serialPort == null)
            {
                return new byte[8];
            }

            var result = new byte[8];
            try
            {
                var commandArray = new List<byte>()
                {
                    0x02,
                    0x01,
                    0x00,
                    (byte) (command & 0xff),
                    (byte) ((command >> 8) & 0xff),
                    (byte) value, 0x00, 0x00
                };
                var written = _serialPort.Write(commandArray.ToArray());
                if (!written)
                {
                    return new byte[8];
                }
                result = _serialPort.Read(5000);
            }
            catch
            {
                return new byte[8];
            }

            // A null reply, or one too short to hold RESPONSE_INDEX, is turned into zeros.
            return result == null || result.Length <= RESPONSE_INDEX ? new byte[8] : result;
        }

        /// <summary>
        /// Turns the controller on when its state byte reads 0, then writes DEFAULT_TEMP when the
        /// target read back differs. A failed exchange also reads as 0, so with a dead link both
        /// set commands are still sent, and their replies are ignored.
        /// </summary>
        private void EnableTemperatureControl()
        {
            var resp = SendSerialCommand(CONTROLER_STATE_GET, 0x00);
            if (resp[RESPONSE_INDEX] == 0)
            {
                SendSerialCommand(CONTROLER_STATE_SET, 1);
            }

            resp = SendSerialCommand(TEC_TEMP_GET, 0x00);
            if (resp[RESPONSE_INDEX] != DEFAULT_TEMP)
            {
                SendSerialCommand(TEC_TEMP_SET, DEFAULT_TEMP);
            }
        }

        /// <summary>
        /// Does nothing when not connected. Width and Height are pushed to their maximums, and the
        /// returned values become the frame size. The bit depth starts from the trunk's
        /// IBitsPerPixel and is replaced by the PixelFormat value when that read does not throw.
        /// </summary>
        protected override void UpdateCurrentFormat()
        {
            if (!IsConnected)
            {
                return;
            }
            //SWIR setting offset's to 0. There was an issue with the Expert Algo/Attenuation. The algo used the offset attribute
            //to determine what area applicable to use for the calculation.
            this.UseIntegerParameter("OffsetX", p => p.Value = 0);
            this.UseIntegerParameter("OffsetY", p => p.Value = 0);

            var width = (int)this.UseIntegerParameter("Width", p => p.Value = p.Max);
            var height = (int)this.UseIntegerParameter("Height", p => p.Value = p.Max);
            _bpp = _dsTrunk.GetInterfaceX(nameof(SwirCoreLogicTrunkState.BITSPERPIXEL)) as IBitsPerPixel;

            var bpp = _bpp.BitsPerPixel;
            try
            {
                bpp = this.UseEnumParameter("PixelFormat", p => p.Value);
            }
            catch { }

            // The base _currentFormat and _currentFrameFormat get separate RawFrame objects with
            // the same size and encoding; only the latter gets pixel scales.
            var encoding = TranslateBitEncoding(bpp);
            _currentFormat = new RawFrame(width, height, encoding);

            _currentFrameFormat = new RawFrame(width, height, encoding);

            // Sets the shared _xScale and _yScale to 15 along with both pixel scales of the frame.
            _currentFrameFormat.PixelScaleYum = _xScale= _yScale = 15d;
            _currentFrameFormat.PixelScaleXum = _xScale = _yScale = 15d;
        }

        #endregion

        #region Public Properties

        public override IDSInfo DataSourceInfo { get => _currentDSInfo; }

        public override IRawFrameFormat CurrentFrameFormat { get => _currentFrameFormat; }

        /// <summary>
        /// Exposes the base _running flag through ISwirRawCapture; SwirTrigger checks Running
        /// before it accepts a delay change.
        /// </summary>
        public bool Running
        {
            get
            {
                return _running;
            }
        }

        #endregion

        /// <summary>
        /// Selects Bulk2 first, so the Bulk* settings written next address that entry, then enables
        /// the controller over the configured channel. If an option is missing, the parameter
        /// lambda throws InvalidOperationException.
        /// </summary>
        private void ConfigureTempMonitoring()
        {
            this.UseEnumParameter("BulkSelector", p =>
            {
                var option = p.PossibleValues.FirstOrDefault(x => x.ValueString == "Bulk2");
                if (option == null)
                {
                    throw new InvalidOperationException("Unable to find option for BulkSelector");
                }
                return p.Value = option.ValueInt;
            });
            
            ConfigureBulkParameters();

            EnableTemperatureControl();
        }

        /// <summary>
        /// Sets 115200 baud, UART, one stop bit and no parity. Each option is found by its
        /// ValueString rather than by position, and a missing name throws instead of leaving the
        /// old setting.
        /// </summary>
        private void ConfigureBulkParameters()
        {
            this.UseEnumParameter("BulkBaudRate", p =>
            {
                // 115200
                var baud = p.PossibleValues.FirstOrDefault(x => x.ValueString == "Baud115200");
                if(baud != null)
                {
                    return p.Value = baud.ValueInt;
                }
                throw new InvalidOperationException("Unable to find option for BulkBaudRate");
            });

            this.UseEnumParameter("BulkMode", p =>
            {
                // UART
                var mode = p.PossibleValues.FirstOrDefault(x => x.ValueString == "UART");
                if (mode != null)
                {
                    return p.Value = mode.ValueInt;
                }
                throw new InvalidOperationException("Unable to find option for BulkMode");
            });

            this.UseEnumParameter("BulkNumOfStopBits", p =>
            {
                var option = p.PossibleValues.FirstOrDefault(x => x.ValueString == "One");
                if (option != null)
                {
                    return p.Value = option.ValueInt;
                }
                throw new InvalidOperationException("Unable to find option for BulkNumOfStopBits");
            });

            this.UseEnumParameter("BulkParity", p =>
            {
                var option = p.PossibleValues.FirstOrDefault(x => x.ValueString == "None");
                if (option != null)
                {
                    return p.Value = option.ValueInt;
                }
                throw new InvalidOperationException("Unable to find option for BulkParity");
            });
        }
    }
}
