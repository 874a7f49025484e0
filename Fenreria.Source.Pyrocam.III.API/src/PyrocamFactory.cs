/*
 * Wraps two device records, a factory record and a console record, in classes that expose their
 * fields as typed properties. Each class's CommonConstructor copies the record, turns nonzero flag
 * bytes into booleans and passes numeric fields through Endian.bswap before storing them.
 * Assigning the FactoryStruct or ConsoleStruct property reruns that constructor and replaces every
 * derived value. The factory class fills in default gain tables and empty license arrays when the
 * record lacks them, and its Demo and Licenses setters write some changes back into the held
 * record. The remaining setters change only the wrapper's own fields, so the record returned by
 * FactoryStruct or ConsoleStruct does not reflect them.
 */
using System;
using System.Collections.Generic;
using Fenreria.Interfaces.Pyrocam.III;
using Fenreria.Interfaces.Pyrocam;

namespace Fenreria.Source.Pyrocam.III.API
{
	#region PyrocamFactory

	public class PyrocamFactory : IPyrocamFactory
	{
		#region private variables

		/// <summary>
		/// Held record. The Demo and Licenses setters write into it and the FactoryStruct getter
		/// returns it, so edits made through the other properties never reach it.
		/// </summary>
		private PyrocamFactoryStruct _factoryStruct;
		/// <summary>
		/// Zero unless the indexed constructor or the Index setter sets it. CommonConstructor
		/// leaves it alone, so reassigning FactoryStruct keeps the index.
		/// </summary>
		private int _index = 0;
		private string _serialNumber;
		private string _hwVersion;
		private bool _chopper;
		private bool _demo;
		private IList<GainTable> _pulseGainTable = new List<GainTable>();
		private IList<GainTable> _chopGainTable = new List<GainTable>();
		private PyrocamIIILicenses _licenses;

		#endregion
		#region Constructors

		public PyrocamFactory()
		{
			CommonConstructor(new PyrocamFactoryStruct());
		}

		/// <summary>
		/// The index is stored as given, without the non-negative check that the Index setter
		/// applies.
		/// </summary>
		public PyrocamFactory(int index, PyrocamFactoryStruct factoryStruct)
		{
			this._index = index;
			this.CommonConstructor(factoryStruct);
		}

		public PyrocamFactory(PyrocamFactoryStruct factoryStruct)
		{
			this.CommonConstructor(factoryStruct);
		}

		/// <summary>
		/// Derives every wrapper field from the record and makes sure the four tables and the
		/// Dongle and filler arrays exist. The Demo and Licenses setters rely on this when they
		/// index Dongle[5] and filler[0] to filler[2].
		/// </summary>
		private void CommonConstructor(PyrocamFactoryStruct factoryStruct)
		{
			this._factoryStruct = factoryStruct;
			// The serial number becomes the decimal text of the converted value, while the
			// hardware revision is turned into text as stored, without Endian.bswap.
			this._serialNumber = Endian.bswap(this._factoryStruct.SerialNumber).ToString();
			this._hwVersion = this._factoryStruct.HardwareRevision.ToString();
			this._chopper = this._factoryStruct.Chopper != 0;
			this._demo = this._factoryStruct.Demo != 0;

			// If even one of the four tables is missing, all four are replaced, and any that were
			// present are discarded.
			if (this._factoryStruct.PulseGainTable == null || this._factoryStruct.PulseOffsetTable == null
				|| this._factoryStruct.ChopGainTable == null || this._factoryStruct.ChopOffsetTable == null
				)
			{
				// Defaults are stored through Endian.bswap, in the record's form, because the
				// loops below apply Endian.bswap again when reading each entry.
				this._factoryStruct.PulseGainTable = new ushort[5];
				this._factoryStruct.PulseGainTable[0] = Endian.bswap((ushort)410);
				this._factoryStruct.PulseGainTable[1] = Endian.bswap((ushort)820);
				this._factoryStruct.PulseGainTable[2] = Endian.bswap((ushort)2048);
				this._factoryStruct.PulseGainTable[3] = Endian.bswap((ushort)3276);
				this._factoryStruct.PulseGainTable[4] = Endian.bswap((ushort)4095);
				// The offset tables and both chop tables stay as new five-entry arrays of zeros.
				this._factoryStruct.PulseOffsetTable = new ushort[5];
				this._factoryStruct.ChopGainTable = new ushort[5];
				this._factoryStruct.ChopOffsetTable = new ushort[5];
			}

			// Builds five gain and offset pairs from index-matched entries, so each of the four
			// tables must hold at least five entries.
			this._pulseGainTable = new List<GainTable>();
			for (int i = 0; i < 5; i++)
			{
				this._pulseGainTable.Add(new GainTable(Endian.bswap(this._factoryStruct.PulseGainTable[i])
														, Endian.bswap(this._factoryStruct.PulseOffsetTable[i]))
										);
			}

			this._chopGainTable = new List<GainTable>();
			for (int i = 0; i < 5; i++)
			{
				this._chopGainTable.Add(new GainTable(Endian.bswap(this._factoryStruct.ChopGainTable[i])
														, Endian.bswap(this._factoryStruct.ChopOffsetTable[i]))
										);
			}

			// A missing Dongle becomes seven null characters, so every license reads as '\0'.
			if (this._factoryStruct.Dongle == null)
			{
				this._factoryStruct.Dongle = new char[7];
			}

			// Dongle slots 0 to 5 map to the six licenses in order; slot 6 is never read.
			this._licenses.LBAPCLicense = this._factoryStruct.Dongle[0];
			this._licenses.LBABasicLicense = this._factoryStruct.Dongle[1];
			this._licenses.M2License = this._factoryStruct.Dongle[2];
			this._licenses.HWALicense = this._factoryStruct.Dongle[3];
			this._licenses.YAGMAXLicense = this._factoryStruct.Dongle[4];
			this._licenses.BeamGageLicense = this._factoryStruct.Dongle[5];

			// A missing filler becomes nine null characters. Only its first three slots are used,
			// holding the demo start month, start year and number of months.
			if (this._factoryStruct.filler == null)
			{
				this._factoryStruct.filler = new char[9];
			}

			this._licenses.DemoStartMonth = this._factoryStruct.filler[0];
			this._licenses.DemoStartYear = this._factoryStruct.filler[1];
			this._licenses.DemoMonths = this._factoryStruct.filler[2];
		}

		#endregion

		#region public Properties

		public int Index
		{
			get { return this._index; }
			// Negative values are ignored without error; for example, setting -1 leaves the
			// previous index in place.
			set { if (value >= 0) { this._index = value; }; }
		}

		public string SerialNumber
		{
			get { return this._serialNumber; }
			set { this._serialNumber = value; }
		}

		public string HWVersion
		{
			get { return this._hwVersion; }
			set { this._hwVersion = value; }
		}

		public bool Chopper
		{
			get { return this._chopper; }
			set { this._chopper = value; }
		}

		public bool Demo
		{
			get { return this._demo; }
			// Keeps the record's Demo byte in step with the flag. Turning demo off also clears
			// Dongle[5] and the three demo slots of filler, but the Licenses value held by the
			// wrapper is left unchanged.
			set
			{
				this._demo = value;
				if (this._demo)
				{
					this._factoryStruct.Demo = 1;
				}
				else
				{
					this._factoryStruct.Demo = 0;
					this._factoryStruct.Dongle[5] = '\0';
					this._factoryStruct.filler[0] = '\0';
					this._factoryStruct.filler[1] = '\0';
					this._factoryStruct.filler[2] = '\0';
				}
			}
		}

		public IList<GainTable> PulseGainTable
		{
			get { return this._pulseGainTable; }
			set { this._pulseGainTable = value; }
		}

		public IList<GainTable> ChopGainTable
		{
			get { return this._chopGainTable; }
			set { this._chopGainTable = value; }
		}

		public PyrocamIIILicenses Licenses
		{
			get { return this._licenses; }
			// Only BeamGageLicense and, when it is 'D', the three demo values are written into the
			// record; the other license fields live only in the wrapper. Any other BeamGage value
			// clears the demo slots, and the Demo flag is not touched.
			set
			{
				this._licenses = value;
				this._factoryStruct.Dongle[5] = this._licenses.BeamGageLicense;

				if (this._licenses.BeamGageLicense == 'D')
				{
					this._factoryStruct.filler[0] = this._licenses.DemoStartMonth;
					this._factoryStruct.filler[1] = this._licenses.DemoStartYear;
					this._factoryStruct.filler[2] = this._licenses.DemoMonths;
				}
				else
				{
					this._factoryStruct.filler[0] = '\0';
					this._factoryStruct.filler[1] = '\0';
					this._factoryStruct.filler[2] = '\0';
				}
			}
		}

		public PyrocamFactoryStruct FactoryStruct
		{
			get { return this._factoryStruct; }
			// Reruns CommonConstructor, so the serial number, flags, gain tables and licenses set
			// through properties are all replaced by values from the new record.
			set { this.CommonConstructor(value); }
		}
		#endregion
	}
	#endregion


	#region PyrocamConsole

	public class PyrocamConsole : IPyrocamConsole
	{
		#region Private variables

		/// <summary>
		/// Held as passed in; no property setter writes back into it.
		/// </summary>
		private PyrocamConsoleStruct _consoleStruct;
		private bool _acquire;
		private bool _calibrate;
		private uint _debug;
		private PyrocamConsoleStructStatusFlags _status;
		private PyrocamConsoleStructCaptureMode _mode;
		private PyrocamConsoleStructTriggerMethod _triggerMethod;
		private PyrocamConsoleStructChopRate _chopRate;
		private int _pulsePeriod;
		private int _skippedTriggers;
		private int _exposure;
		private bool _pulseLockin;
		private int _pulseLockinPeriod;
		private bool _videoTrigger;
		private int _videoTriggerThreshold;
		private int _dac_A;
		private int _dac_B;
		private int _gain;
		private int _offsetBias;
		private bool _badPixCorrection;
		private bool _gainCorrection;
		private int _skippedFrames;
		private int _calibrateAverage;
		private string _firmwareRevision;
		private int _visibleWaveLength;
		#endregion

		#region Constructor

		public PyrocamConsole()
		{
			this.CommonConstructor(new PyrocamConsoleStruct());
		}

		public PyrocamConsole(PyrocamConsoleStruct pyrocamConsoleStruct)
		{
			this.CommonConstructor(pyrocamConsoleStruct);
		}

		/// <summary>
		/// Flag bytes become true when nonzero. Each numeric field is passed through Endian.bswap
		/// and then cast to its enum or to int, except Debug, which stays uint.
		/// </summary>
		private void CommonConstructor(PyrocamConsoleStruct pyrocamConsoleStruct)
		{
			this._consoleStruct = pyrocamConsoleStruct;
			this._acquire = pyrocamConsoleStruct.Acquire != 0;
			this._calibrate = pyrocamConsoleStruct.Calibrate != 0;
			this._debug = Endian.bswap(pyrocamConsoleStruct.Debug);
			this._status = (PyrocamConsoleStructStatusFlags)Endian.bswap(pyrocamConsoleStruct.Status);
			this._mode = (PyrocamConsoleStructCaptureMode)Endian.bswap(pyrocamConsoleStruct.Mode);
			this._triggerMethod = (PyrocamConsoleStructTriggerMethod)Endian.bswap(pyrocamConsoleStruct.TriggerMethod);
			this._chopRate = (PyrocamConsoleStructChopRate)Endian.bswap(pyrocamConsoleStruct.ChopRate);
			this._pulsePeriod = (int)Endian.bswap(pyrocamConsoleStruct.PulsePeriod);
			this._skippedTriggers = (int)Endian.bswap(pyrocamConsoleStruct.SkippedTriggers);
			this._exposure = (int)Endian.bswap(pyrocamConsoleStruct.ExposureTime);
			this._pulseLockin = pyrocamConsoleStruct.PulseLockin != 0;
			this._pulseLockinPeriod = (int)Endian.bswap(pyrocamConsoleStruct.PulseLockinPeriod);
			this._videoTrigger = pyrocamConsoleStruct.VideoTrigger != 0;
			this._videoTriggerThreshold = (int)Endian.bswap(pyrocamConsoleStruct.VideoTriggerThreshold);
			this._dac_A = (int)Endian.bswap(pyrocamConsoleStruct.DAC_A);
			this._dac_B = (int)Endian.bswap(pyrocamConsoleStruct.DAC_B);
			this._gain = (int)Endian.bswap(pyrocamConsoleStruct.Gain);
			this._offsetBias = (int)Endian.bswap(pyrocamConsoleStruct.OffsetBias);
			this._badPixCorrection = pyrocamConsoleStruct.BadPixCorrection != 0;
			this._gainCorrection = pyrocamConsoleStruct.GainCorrection != 0;
			this._skippedFrames = (int)Endian.bswap(pyrocamConsoleStruct.SkippedFrames);
			this._calibrateAverage = (int)Endian.bswap(pyrocamConsoleStruct.CalibrateAverage);
			
			// Null characters in the firmware text are turned into spaces inside the record's own
			// array, so the Trim below can strip the padding; for example "V1.2\0\0" becomes
			// "V1.2". Nulls between other characters become spaces that remain in the string.
			if (pyrocamConsoleStruct.FirmwareRevision != null)
			{
				for (int i = 0; i < pyrocamConsoleStruct.FirmwareRevision.Length; i++)
				{
					if (pyrocamConsoleStruct.FirmwareRevision[i] == '\0')
					{
						pyrocamConsoleStruct.FirmwareRevision[i] = ' ';
					}
				}
			}
			// A null FirmwareRevision array gives an empty string here.
			this._firmwareRevision = new string(pyrocamConsoleStruct.FirmwareRevision).Trim();
			this._visibleWaveLength = (int)Endian.bswap(pyrocamConsoleStruct.VisibleWavelength);
		}

		#endregion

		#region public properties

		public bool Acquire { get { return this._acquire; } set { this._acquire = value; } }
		public bool Calibrate { get { return this._calibrate; } set { this._calibrate = value; } }
		public uint Debug { get { return this._debug; } set { this._debug = value; } }
		public PyrocamConsoleStructStatusFlags Status { get { return this._status; } set { this._status = value; } }
		public PyrocamConsoleStructCaptureMode Mode { get { return this._mode; } set { this._mode = value; } }
		public PyrocamConsoleStructTriggerMethod TriggerMethod { get { return this._triggerMethod; } set { this._triggerMethod = value; } }
		public PyrocamConsoleStructChopRate ChopRate { get { return this._chopRate; } set { this._chopRate = value; } }
		public int PulsePeriod { get { return this._pulsePeriod; } set { this._pulsePeriod = value; } }
		public int SkippedTriggers { get { return this._skippedTriggers; } set { this._skippedTriggers = value; } }
		public int ExposureTime { get { return this._exposure; } set { this._exposure = value; } }
		public bool PulseLockin { get { return this._pulseLockin; } set { this._pulseLockin = value; } }
		public int PulseLockinPeriod { get { return this._pulseLockinPeriod; } set { this._pulseLockinPeriod = value; } }
		public bool VideoTrigger { get { return this._videoTrigger; } set { this._videoTrigger = value; } }
		public int VideoTriggerThreshold { get { return this._videoTriggerThreshold; } set { this._videoTriggerThreshold = value; } }
		public int DAC_A { get { return this._dac_A; } set { this._dac_A = value;} }
		public int DAC_B { get { return this._dac_B; } set { this._dac_B = value; } }
		public int Gain { get { return this._gain; } set { this._gain = value; } }
		public int OffsetBias { get { return this._offsetBias; } set { this._offsetBias = value; } }
		public bool BadPixCorrection { get { return this._badPixCorrection; } set { this._badPixCorrection = value; } }
		public bool GainCorrection { get { return this._gainCorrection; } set { this._gainCorrection = value; } }
		public int SkippedFrames { get { return this._skippedFrames; } set { this._skippedFrames = value; } }
		public int CalibrateAverage { get { return this._calibrateAverage; } set { this._calibrateAverage = value; } }
		public string FirmwareRevision { get { return this._firmwareRevision; } set { this._firmwareRevision = value; } }
		public int VisibleWaveLength { get { return this._visibleWaveLength; } set { this._visibleWaveLength = value; } }
		/// <summary>
		/// Assigning reruns CommonConstructor, which replaces every value set through the
		/// properties above.
		/// </summary>
		public PyrocamConsoleStruct ConsoleStruct { get { return this._consoleStruct; } set { this.CommonConstructor(value); } }
		#endregion
	}
	#endregion
}
