/*
 * Holds a camera's factory information block, read over the serial port engine from address
 * 0x200000, and exposes its fields as typed properties, while several properties instead mirror
 * live integer parameters on the raw data source. The private FactoryInfo property reads the block
 * lazily whenever _infoRead is false. Setters edit the cached copy and call Changed, which sets
 * _infoChanged and notifies registered callbacks. WriteInfo pushes the block back to flash only
 * while _infoChanged is set. ReadInfo and WriteInfo(string) move the same marshalled bytes to and
 * from a file.
 */
using System;
using Fenreria.Interfaces.Pyrocam.IV;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.Pleora;
using Fenreria.Shared;
using System.Runtime.InteropServices;
using System.IO;

namespace Fenreria.Source.Pyrocam.IV
{
	public class PyrocamIVInfo : SingletonRefObject, IPyrocamIVInfo, ISupportServerChange
	{
		private ICoreLogicTrunk _dsTrunk;
		/// <summary>
		/// Cached factory block; DetectorSettings is used bytewise as [0] grade letter, [1] crystal
		/// polarity, [2] pyro flag, [3] chopper flag, [4] FPGA version, [5] hardware letter, [6]
		/// max gain, [7] decimation.
		/// </summary>
		private PyrocamIVInfoStruct _factoryInfo;
		/// <summary>
		/// False means the next FactoryInfo access reads the block from flash again, replacing the
		/// cache.
		/// </summary>
		private bool _infoRead;
		/// <summary>
		/// Set by any edit to the cache and cleared by a successful flash write or a fresh flash
		/// read; WriteInfo does nothing while it is false.
		/// </summary>
		private bool _infoChanged;
		private const int BUFSIZE = 16;
		/// <summary>
		/// Scratch buffer used by StringToInfo to build the padded 16-byte form before comparing it
		/// with the destination.
		/// </summary>
		private byte[] _tempBuff = new byte[BUFSIZE];
		private Interfaces.Pleora.IPleoraRawDataSource _ds;

		private ServerChangeCollection<Interfaces.RawDataSource.Config.IPyrocamIVInfoChange> _callbackImp;

		/// <summary>
		/// No device I/O happens here; the serial engine and data source are looked up on first
		/// use.
		/// </summary>
		public PyrocamIVInfo(ICoreLogicTrunk trunk)
		{
            _dsTrunk = trunk ?? throw new ArgumentNullException(nameof(trunk));
            // ServerChangeCollection for handling callbacks to clients.
            _callbackImp = new ServerChangeCollection<Interfaces.RawDataSource.Config.IPyrocamIVInfoChange>();
		}

		#region IPyrocamIVInfo members
		public PIVDetectorGrades DetectorGrade
		{
			get
			{
				// Byte 0 holds an ASCII letter; any other value, including zero, reads as NULL.
				switch ((char)FactoryInfo.DetectorSettings[0])
				{
					case 'A': return PIVDetectorGrades.A;
					case 'B': return PIVDetectorGrades.B;
					case 'C': return PIVDetectorGrades.C;
					default: return PIVDetectorGrades.NULL;
				}
			}
			set
			{
				// Comparing first avoids marking the block dirty and firing callbacks when nothing
				// changes.
				if (value == DetectorGrade)
					return;
				char c = '\0';
				switch (value)
				{
					case PIVDetectorGrades.A: c = 'A'; break;
					case PIVDetectorGrades.B: c = 'B'; break;
					case PIVDetectorGrades.C: c = 'C'; break;
					// Grades other than A to C are stored as a zero byte, which the getter reads
					// back as NULL.
					default: c = '\0'; break;
				}
				_factoryInfo.DetectorSettings[0] = (byte)c;
				Changed();
			}
		}

		public PIVModelNames ModelName
		{
			get
			{
				PIVModelNames mod = PIVModelNames.NULL; 
                try
				{
					// Parses the zero-terminated model text as an enum name; unparseable text
					// leaves NULL.
					mod = (PIVModelNames)Enum.Parse(typeof(PIVModelNames), InfoToString(FactoryInfo.ModelName));
				}
				catch
				{
					// invalid value in mod, use default instead
				}
				return mod;
			}
			set
			{
				// StringToInfo does its own dirty marking and notification, so Changed is not
				// called here.
				StringToInfo(value.ToString(), FactoryInfo.ModelName);
			}
		}

		public string Format
		{
			get
			{
				// Derived from ModelName, so it triggers a flash read if the cache is not loaded.
				switch (ModelName)
				{
					case PIVModelNames.PYIV_Cs:
					case PIVModelNames.PYIV_Ps:
						return "160 x 160";
					case PIVModelNames.PYIV_C:
					case PIVModelNames.PYIV_P:
						return "320 x 320";
					default:
						return "??? x ???";
				}
			}
		}

		public FPGAVersions FPGAVersion
		{
			get
			{
                // The raw byte is matched against the enum's numeric values; anything unmatched
                // maps to X.
                switch (FactoryInfo.DetectorSettings[4])   // [4] -  FPGA Version
                {
					case (int)FPGAVersions.A: return FPGAVersions.A;
					case (int)FPGAVersions.B: return FPGAVersions.B;
					case (int)FPGAVersions.C: return FPGAVersions.C;
					case (int)FPGAVersions.D: return FPGAVersions.D;
					case (int)FPGAVersions.E: return FPGAVersions.E;
					case (int)FPGAVersions.F: return FPGAVersions.F;
					default: return FPGAVersions.X;
				}
			}
		}

		public int PixelPitch
		{
			get
			{
				// Only the horizontal size is read back, although the setter writes both sizes.
				return (int)FactoryInfo.PixelHSize;
			}
			set
			{
				if (value == PixelPitch)
					return;
				_factoryInfo.PixelHSize = value;
				_factoryInfo.PixelVSize = value;
				Changed();
			}
		}

		public bool ChopperAvailable
		{
			get
			{
				return FactoryInfo.DetectorSettings[3] == 1;
			}
			set
			{
				if (value == ChopperAvailable)
					return;
				FactoryInfo.DetectorSettings[3] = value ? (byte)1 : (byte)0;
				Changed();
			}
		}

		public int ChopperOffset
		{
			get
			{
				// This value comes from the live device parameter, not from the cached block;
				// disconnected reads give 0.
				if (DS.IsConnected)
					return (int)DS.TryUseIntegerParameter("ChopperPhaseOffset", p => p.Value);
				else
					return 0;
			}
			set
			{
				// When disconnected the range is 0..0, so any requested value clamps to 0 and,
				// since the getter also returns 0, the setter exits early.
				ChopperOffsetRange(out int min, out int max, out int incr);
				value = Math.Max(value, min);
				value = Math.Min(value, max);
				if (value == ChopperOffset)
					return;
				// The cache and the device parameter are both updated so a later WriteInfo stores
				// the same value.
				_factoryInfo.ChopperPhaseOffset = value;
				DS.TryUseIntegerParameter("ChopperPhaseOffset", p => p.Value = value);
				Changed();
			}
		}

		public void ChopperOffsetRange(out int min, out int max, out int incr)
		{
			// Zeros are the answer for a disconnected source.
			min = max = incr = 0;

			if (!DS.IsConnected)
				return;

			min = (int)DS.TryUseIntegerParameter("ChopperPhaseOffset", p => p.Min);
			max = (int)DS.TryUseIntegerParameter("ChopperPhaseOffset", p => p.Max);
			incr = (int)DS.TryUseIntegerParameter("ChopperPhaseOffset", p => p.Incr);
		}

		public int ChopperParkOffset
		{
			get
			{
				if (DS.IsConnected)
					return (int)DS.TryUseIntegerParameter("ChopperParkOffset", p => p.Value);
				return 0;
			}
			set
			{
				ChopperParkOffsetRange(out int min, out int max, out int incr);
				value = Math.Max(value, min);
				value = Math.Min(value, max);
				// Same clamp-then-compare pattern as ChopperOffset; disconnected requests clamp to
				// 0 and stop.
				if (value == ChopperParkOffset)
					return;
				_factoryInfo.ChopperParkOffset = value;
				DS.TryUseIntegerParameter("ChopperParkOffset", p => p.Value = value);
				Changed();
			}
		}

		public void ChopperParkOffsetRange(out int min, out int max, out int incr)
		{
			min = max = incr = 0;
			if (!DS.IsConnected)
				return;
			min = (int)DS.TryUseIntegerParameter("ChopperParkOffset", p => p.Min);
			max = (int)DS.TryUseIntegerParameter("ChopperParkOffset", p => p.Max);
			incr = (int)DS.TryUseIntegerParameter("ChopperParkOffset", p => p.Incr);
		}

		public int ChopOffset50
		{
			get
			{
				if (DS.IsConnected)
					return (int)DS.TryUseIntegerParameter("ChopOffset50", p => p.Value);
				else
					return 0;
			}
			set
			{
				ChopOffset50Range(out int min, out int max, out int incr);
				value = Math.Max(value, min);
				value = Math.Min(value, max);
				if (value == ChopOffset50)
					return;
				_factoryInfo.ChopOffset50 = value;
				// The cache is updated even when disconnected, but the device write and Changed
				// happen only while connected.
				if (DS.IsConnected)
				{
					DS.UseIntegerParameter("ChopOffset50", p => p.Value = value);
					Changed();
				}
			}
		}

		public void ChopOffset50Range(out int min, out int max, out int incr)
		{
			min = max = incr = 0;

			if (!DS.IsConnected)
				return;

			min = (int)DS.TryUseIntegerParameter("ChopOffset50", p => p.Min);
			max = (int)DS.TryUseIntegerParameter("ChopOffset50", p => p.Max);
			incr = (int)DS.TryUseIntegerParameter("ChopOffset50", p => p.Incr);
		}

		public int ChopOffset25
		{
			get
			{
				if (DS.IsConnected)
					return (int)DS.TryUseIntegerParameter("ChopOffset25", p => p.Value);
				else
					return 0;
			}
			set
			{
				ChopOffset25Range(out int min, out int max, out int incr);
				value = Math.Max(value, min);
				value = Math.Min(value, max);
				if (value == ChopOffset25)
					return;
				_factoryInfo.ChopOffset25 = value;
				// As with ChopOffset50, a disconnected set touches only the cache and marks
				// nothing dirty.
				if (DS.IsConnected)
				{
					DS.UseIntegerParameter("ChopOffset25", p => p.Value = value);
					Changed();
				}
			}
		}

		public void ChopOffset25Range(out int min, out int max, out int incr)
		{
			min = max = incr = 0;

			if (!DS.IsConnected)
				return;

			min = (int)DS.TryUseIntegerParameter("ChopOffset25", p => p.Min);
			max = (int)DS.TryUseIntegerParameter("ChopOffset25", p => p.Max);
			incr = (int)DS.TryUseIntegerParameter("ChopOffset25", p => p.Incr);
		}

		public bool CrystalPolarityNormal
		{
			get
			{
				return FactoryInfo.DetectorSettings[1] == 1;
			}
			set
			{
				if (value == CrystalPolarityNormal)
					return;
				FactoryInfo.DetectorSettings[1] = value ? (byte)1 : (byte)0;
				Changed();
			}
		}

		public string DetectorDieNumber
		{
			get
			{
				return InfoToString(FactoryInfo.DetectorDieNumber);
			}
			set
			{
				StringToInfo(value, FactoryInfo.DetectorDieNumber);
			}
		}

		public string DetectorLotNumber
		{
			get
			{
				return InfoToString(FactoryInfo.DetectorLotNumber);
			}
			set
			{
				StringToInfo(value, FactoryInfo.DetectorLotNumber);
			}
		}

		public string DetectorWafer
		{
			get
			{
				return InfoToString(FactoryInfo.DetectorWaferNumber);
			}
			set
			{
				StringToInfo(value, FactoryInfo.DetectorWaferNumber);
			}
		}

		public char HardwareVersion
		{
			get
			{
				return (char)FactoryInfo.DetectorSettings[5]; // [5] Hardware Letter
			}
			set
			{
				if (value == HardwareVersion)
					return;
				FactoryInfo.DetectorSettings[5] = (byte)value;
				Changed();
			}
		}

		public int MaxGain
		{
			get
			{
				return FactoryInfo.DetectorSettings[6]; // [6] Maximum Gain
			}
			set
			{
				MaxGainRange(out int min, out int max, out int incr);
				// Out-of-range gains are ignored rather than clamped; the valid range is the fixed
				// 0..7 from MaxGainRange.
				if (value < min || value > max)
					return;
				if (value == MaxGain)
					return;
				FactoryInfo.DetectorSettings[6] = (byte)value;
				Changed();
			}
		}

		/// <summary>
		/// Fixed limits, independent of device connection.
		/// </summary>
		public void MaxGainRange(out int min, out int max, out int incr)
		{
			min = 0;
			max = 7;
			incr = 1;
		}

		public bool PyroDetector
		{
			get
			{
				return FactoryInfo.DetectorSettings[2] == 1;
			}
			set
			{
				if (value == PyroDetector)
					return;
				FactoryInfo.DetectorSettings[2] = value ? (byte)1 : (byte)0;
				Changed();
			}
		}

		public uint XOffset
		{
			get
			{
				return (uint)FactoryInfo.DetectorXOffset;
			}
			set
			{
				XOffsetRange(out int min, out int max, out int incr);
				// Math.Max and Math.Min mix uint and int here, so the comparison is done in long
				// and a negative device minimum does not wrap before the cast.
				value = (uint)Math.Max(value, min);
				value = (uint)Math.Min(value, max);
				if (value == XOffset)
					return;
				_factoryInfo.DetectorXOffset = (int)value;
                // Unlike the chopper properties, the device write here does not depend on the
                // connection check.
                DS.TryUseIntegerParameter("FrameOffsetX", p => p.Value = (int)value);
				Changed();
			}
		}

		public void XOffsetRange(out int min, out int max, out int incr)
		{
			min = max = incr = 0;

			if (!DS.IsConnected)
				return;

			min = (int)DS.TryUseIntegerParameter("FrameOffsetX", p => p.Min);
			max = (int)DS.TryUseIntegerParameter("FrameOffsetX", p => p.Max);
			incr = (int)DS.TryUseIntegerParameter("FrameOffsetX", p => p.Incr);
		}

		public uint YOffset
		{
			get
			{
				return (uint)FactoryInfo.DetectorYOffset;
			}
			set
			{
				YOffsetRange(out int min, out int max, out int incr);
				value = (uint)Math.Max(value, min);
				value = (uint)Math.Min(value, max);
				if (value == YOffset)
					return;
				_factoryInfo.DetectorYOffset = (int)value;
				DS.TryUseIntegerParameter("FrameOffsetY", p => p.Value = (int)value);
				Changed();
			}
		}

		public void YOffsetRange(out int min, out int max, out int incr)
		{
			min = max = incr = 0;

			if (!DS.IsConnected)
				return;

			min = (int)DS.TryUseIntegerParameter("FrameOffsetY", p => p.Min);
			max = (int)DS.TryUseIntegerParameter("FrameOffsetY", p => p.Max);
			incr =(int)DS.TryUseIntegerParameter("FrameOffsetY", p => p.Incr);
		}



		public uint Width
		{
			get
			{
				// Read straight from the device parameter, with no connection check and no cached
				// copy.
				return (uint)DS.TryUseIntegerParameter("Width", p => p.Value);
			}
			set
			{
                // Rounds up to a multiple of 16 before clamping; for example 100 becomes (115 /
                // 16) * 16 = 112, while 112 stays 112.
                value = ((value + 15) / 16) * 16;
				WidthRange(out int min, out int max, out int incr);
				value = (uint)Math.Max(value, min);
				value = (uint)Math.Min(value, max);
				if (value == Width)
					return;
                DS.TryUseIntegerParameter("Width", p => p.Value = (int)value);
				Changed();
			}
		}

		public void WidthRange(out int min, out int max, out int incr)
		{
			min = max = incr = 0;

			if (!DS.IsConnected)
				return;

			min = (int)DS.TryUseIntegerParameter("Width", p => p.Min);
			max = (int)DS.TryUseIntegerParameter("Width", p => p.Max);
			incr = (int)DS.TryUseIntegerParameter("Width", p => p.Incr);
		}

		public uint Height
		{
			get
			{
				return (uint)DS.TryUseIntegerParameter("Height", p => p.Value);
			}
			set
			{
				HeightRange(out int min, out int max, out int incr);
				value = (uint)Math.Max(value, min);
				value = (uint)Math.Min(value, max);
				if (value == Height)
					return;
				DS.TryUseIntegerParameter("Height", p => p.Value = (int)value);
				Changed();
			}
		}

		public void HeightRange(out int min, out int max, out int incr)
		{
			min = max = incr = 0;

			if (!DS.IsConnected)
				return;

			min = (int)DS.TryUseIntegerParameter("Height", p => p.Min);
			max = (int)DS.TryUseIntegerParameter("Height", p => p.Max);
			incr = (int)DS.TryUseIntegerParameter("Height", p => p.Incr);
		}

		public PIVDecimations Decimation
		{
			get
			{
				// The byte is cast directly to the enum with no validation.
				return (PIVDecimations)FactoryInfo.DetectorSettings[7];
			}
			set
			{
				if (value == Decimation)
					return;
				FactoryInfo.DetectorSettings[7] = (byte)value;
				Changed();
			}
		}

		public char[] Licenses
		{
			get
			{
				// Re-read from flash, in case we're being used across different CoreLogic instances.
				_infoRead = false;
                char[] arr = new char[BUFSIZE];
                // Copies exactly BUFSIZE entries, so the License array must hold at least 16
                // bytes; zero bytes already read back as '?'.
                Array.Copy(FactoryInfo.License, arr, BUFSIZE);
                return arr;
			}
			set
			{
                // Copy a max of BUFSIZE chars
                int nbytes = Math.Min(value.Length, FactoryInfo.License.Length);
				for (int i = 0; i < nbytes; i++)
				{
					FactoryInfo.License[i] = (byte)value[i];
				}
                _infoChanged = true;
                // Written through immediately, so this throws if no serial engine is available.
                WriteInfo(); // Write the licenses to flash
			}
		}

		public bool IsSynchronized
		{
			get
			{
				// True only once the block has been loaded and has no unsaved edits.
				return (!_infoChanged && _infoRead);
			}
		}

		public bool WriteInfo()
		{
			if (!_infoChanged) // If nothing relevant to write to flash, do not do anything.
				return false;

			// The serial engine is looked up on each write rather than cached.
			IPleoraSerialPortIPEngine ipEng = (IPleoraSerialPortIPEngine)_dsTrunk.GetInterfaceX(PleoraInterfaces.SERIAL_PORT.ToString());
			if (null == ipEng) throw new InvalidOperationException("No serial communication established");

			int size = Marshal.SizeOf(_factoryInfo);
			IntPtr pointer = Marshal.AllocHGlobal(size);
			try
			{
				Marshal.StructureToPtr(_factoryInfo, pointer, true);

				// Write Factory Section
				if (!ipEng.Write(0x200000u, pointer, size))
					return false;
			}
			finally
			{
				Marshal.FreeHGlobal(pointer);
			}

			// Cleared only after a successful write, before notifying listeners.
			_infoChanged = false;

			// Notify those who are interested.
			_callbackImp.CallAll(cb => cb.InformationChanged(this));
			return true;
		}

		public bool WriteInfo(string fileName)
		{
			try
			{
				// The buffer has the marshalled size of the block, so the file holds exactly the
				// bytes that would go to flash.
				byte[] bytes = new byte[Marshal.SizeOf(_factoryInfo)];

				// Create an array of byte which is the same size as factoryInfo
				GCHandle source = GCHandle.Alloc(bytes, GCHandleType.Pinned);
				Marshal.StructureToPtr(_factoryInfo, source.AddrOfPinnedObject(), false);
				source.Free();
				// Create the filestream and do the write.
				BinaryWriter f = new BinaryWriter(new FileStream(fileName, FileMode.Create));
				f.Write(bytes);
				f.Close();
			}
			catch
			{
				// Any I/O or marshalling exception is reported only as false; the dirty flag and
				// callbacks are left untouched.
				return false;
			}
			return true;
		}

		public void ReadInfo(string fileName)
		{
			byte[] data = new byte[Marshal.SizeOf(_factoryInfo)];
			try
			{
				FileStream f = new FileStream(fileName, FileMode.Open);
				// A short file leaves the remaining bytes zero, so trailing fields load as zero.
				f.Read(data, 0, data.Length);
				// Alloc FactoryInfo, read PyrocamIVInfofrom file.
				GCHandle gch = GCHandle.Alloc(data, GCHandleType.Pinned); 
				_factoryInfo = (PyrocamIVInfoStruct)Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(PyrocamIVInfoStruct));
				// Marking the cache as read stops FactoryInfo from overwriting the file contents
				// with flash data.
				_infoRead = true;
				gch.Free();
				f.Close();
			}
			catch
			{
				// On failure the cache may be unchanged and Changed is not called.
				return;
			}
			// Marks the loaded block dirty so a following WriteInfo copies the file contents to
			// flash.
			Changed();
		}

		public void ForceReadFromFlash()
		{
			// Just invalidate the info, so we will read from flash again...
			_infoRead = false;
		}
		#endregion

		#region ISupportServerChange members
		public bool AddCallback(IServerChange callback)
		{
			// Only callbacks implementing the Pyrocam IV change interface are passed on; other
			// types arrive as null.
			return _callbackImp.AddCallback(callback as Interfaces.RawDataSource.Config.IPyrocamIVInfoChange);
		}

		public void EventRefresh(IServerChange callback)
		{
			// Pushes the current state to one callback without registering it.
			if (callback is Interfaces.RawDataSource.Config.IPyrocamIVInfoChange intf)
				intf.InformationChanged(this);
		}

		public bool RemoveCallback(IServerChange callback)
		{
			return _callbackImp.RemoveCallback(callback as Interfaces.RawDataSource.Config.IPyrocamIVInfoChange);
		}
		#endregion

		// Read FactoryInfo from flash.
		private PyrocamIVInfoStruct FactoryInfo
		{
			get
			{
				// Lazy load: reads the whole block once, then serves the cache until _infoRead is
				// cleared.
				if (!_infoRead)
				{
					IPleoraSerialPortIPEngine ipEng = (IPleoraSerialPortIPEngine)_dsTrunk.GetInterfaceX(PleoraInterfaces.SERIAL_PORT.ToString());
					if (null == ipEng) throw new InvalidOperationException("No serial communication established");

					// Marshal.SizeOf uses the struct's declared layout, so the size is known
					// before the first read.
					int size = Marshal.SizeOf(_factoryInfo);
					IntPtr pointer = Marshal.AllocHGlobal(size);
					try
					{
						// Read Factory section
						if (!ipEng.Read(0x200000u, pointer, size))
							throw new InvalidOperationException("Failed to read Factory info");

						_factoryInfo = (PyrocamIVInfoStruct)Marshal.PtrToStructure(pointer, typeof(PyrocamIVInfoStruct));
					}
					finally
					{
						Marshal.FreeHGlobal(pointer);
					}
					for (int i = 0; i < _factoryInfo.License.Length; i++)
					{
						// Substitue empty c - terminating chars with '?' instead.
						// This is similar to the legacy application behaviour.
						if (_factoryInfo.License[i] == '\0')
							_factoryInfo.License[i] = (byte)'?';
					}

					_infoRead = true;
					// A fresh read discards any pending dirty state, then listeners are told the
					// data changed.
					_infoChanged = false;
					// Notify those who are interested.
					_callbackImp.CallAll(cb => cb.InformationChanged(this));
				}
				return _factoryInfo;
			}
		}

		// Helpers
		private string InfoToString(byte[] info)
		{
			string s = String.Empty;

			// Reads at most 16 bytes and stops at the first zero; each byte maps directly to the
			// char of the same code.
			for (int i = 0; i < BUFSIZE; i++)
			{
				byte c = info[i];
				if (c == (char)0)
				{
					break;
				}
				else
				{
					s += ((char)c).ToString();
				}
			}
			return s;
		}

		private void StringToInfo(string s, byte[] dest)
		{
			int i;
			// Characters are truncated to their low byte and strings longer than 16 are cut off;
			// the rest is zero-padded.
			for (i = 0; i < s.Length && i < BUFSIZE; i++)
			{
				_tempBuff[i] = (byte)s[i];
			}

			for (; i < BUFSIZE; i++)
			{
				_tempBuff[i] = 0;
			}

			bool change = false;
			// Stops at the first differing byte; i then points one past it.
			for (i = 0; i < BUFSIZE && !change; i++)
			{
				change = _tempBuff[i] != dest[i];
			}

			if (change)
			{
				_infoChanged = true;

				// Steps back to the first difference so only bytes from there on are copied; for
				// dest "ABC" and s "ABD" the copy covers indexes 2 to 15.
				i--;

				for (; i < BUFSIZE; i++)
				{
					dest[i] = _tempBuff[i];
				}
				_callbackImp.CallAll(cb => cb.InformationChanged(this));
			}
		}

		/// <summary>
		/// Shared by the setters: marks the cache dirty and notifies every registered callback.
		/// </summary>
		private void Changed()
		{
			_infoChanged = true;
			_callbackImp.CallAll(cb => cb.InformationChanged(this));
		}
		#region Private Interfaces

		private IPleoraRawDataSource DS
		{
			get
			{
				// Resolved once and cached; if the lookup fails, it is retried on the next access.
				if (_ds == null)
				{
					_ds = (IPleoraRawDataSource)_dsTrunk.GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());
				}

				if (_ds == null)
					throw new InvalidOperationException("Unable to find the PleoraRawDataSource");

				return _ds;
			}
		}
		#endregion
	}
}
