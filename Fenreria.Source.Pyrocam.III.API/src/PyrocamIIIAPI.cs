using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Fenreria.Interfaces.Pyrocam.III;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Pyrocam.III.API
{
	/// <summary>
	/// The Pyrocam III's API: opens the camera's USB device by path (\\.\PyrocamIII-index) and reads and
	/// writes its console and factory records and its frames with DeviceIoControl. The records are in the
	/// camera's byte order (PyrocamConsole and PyrocamFactory swap them). A device call that fails becomes a
	/// PyrocamIIIException carrying the Win32 error.
	/// </summary>
	public class PyrocamIIIAPI : SingletonRefObject, IPyrocamIIIAPI, IDisposable
	{
		private const string DevicePath = @"\\.\PyrocamIII-";
		private const int RecordSize = 256;
		/// <summary>
		/// Each frame is 124 by 124 pixels of two bytes, followed by one console record: 124 * 124
		/// * 2 + 256 = 31008 bytes.
		/// </summary>
		private const int FrameSize = 124 * 124 * 2 + RecordSize;
		private const uint GENERIC_READ = 0x80000000, GENERIC_WRITE = 0x40000000, OPEN_EXISTING = 3;
		private static readonly IntPtr InvalidHandle = new IntPtr(-1);
		/// <summary>
		/// These are standard Windows control codes: device type 0x22 in the high word, function
		/// 0x800 + n shifted left by 2, and zero access and method bits. For example, Ioctl(0) =
		/// 0x222000 and Ioctl(4) = 0x222010.
		/// </summary>
		private static readonly uint IOCTL_GET_CONSOLE = Ioctl(0), IOCTL_SET_CONSOLE = Ioctl(1),
			IOCTL_GET_FACTORY = Ioctl(2), IOCTL_SET_FACTORY = Ioctl(3), IOCTL_READ_FRAME = Ioctl(4);

		private readonly ServerChangeCollection<IPyrocamIIIDeviceChange> _deviceCallbacks = new ServerChangeCollection<IPyrocamIIIDeviceChange>();
		/// <summary>
		/// InvalidHandle marks "no camera open". OpenCamera, CloseCamera and Dispose test against
		/// this value, so it must be restored whenever the handle is closed.
		/// </summary>
		private IntPtr _device = InvalidHandle;

		[DllImport("kernel32.dll", EntryPoint = "CreateFileW", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes,
			uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool DeviceIoControl(IntPtr device, uint ioControlCode, IntPtr inBuffer, int inBufferSize,
			IntPtr outBuffer, int outBufferSize, out int bytesReturned, IntPtr overlapped);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool CloseHandle(IntPtr handle);

		/// <summary> A buffered device control code of the camera's driver. </summary>
		private static uint Ioctl(uint function) => (0x22u << 16) | ((0x800u + function) << 2);

		/// <summary>
		/// A share mode of 0 asks for exclusive access to the device. When the open fails,
		/// CreateFile returns InvalidHandle rather than throwing.
		/// </summary>
		private static IntPtr Open(int index) => CreateFile(DevicePath + index, GENERIC_READ | GENERIC_WRITE, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);

		private static void Control(IntPtr device, uint code, IntPtr input, int inputSize, IntPtr output, int outputSize)
		{
			if (!DeviceIoControl(device, code, input, inputSize, output, outputSize, out _, IntPtr.Zero))
			{
				// The error is read straight after the failed call, before any other native call
				// can overwrite the last error that SetLastError saved.
				var error = Marshal.GetLastWin32Error();
				throw new PyrocamIIIException($"Pyrocam III device call {code:X} failed with error {error}", new Win32Exception(error));
			}
		}

		private static T Read<T>(IntPtr device, uint code)
		{
			// The buffer is always RecordSize bytes, so T must marshal to no more than 256 bytes.
			var buffer = Marshal.AllocHGlobal(RecordSize);
			try
			{
				Control(device, code, IntPtr.Zero, 0, buffer, RecordSize);
				return (T)Marshal.PtrToStructure(buffer, typeof(T));
			}
			finally
			{
				// The buffer is freed in finally, so a PyrocamIIIException thrown by Control does
				// not leak it.
				Marshal.FreeHGlobal(buffer);
			}
		}

		private void Write<T>(uint code, T record)
		{
			var buffer = Marshal.AllocHGlobal(RecordSize);
			try
			{
				// fDeleteOld is false because a fresh AllocHGlobal block holds no earlier
				// structure to release.
				Marshal.StructureToPtr(record, buffer, false);
				Control(_device, code, buffer, RecordSize, IntPtr.Zero, 0);
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
		}

		private PyrocamConsoleStruct Console => Read<PyrocamConsoleStruct>(_device, IOCTL_GET_CONSOLE);

		/// <summary> Reads the console record, changes it and writes it back. </summary>
		private void Change(Func<PyrocamConsoleStruct, PyrocamConsoleStruct> change)
		{
			// This is a read-modify-write. The whole console is read first so that fields the
			// change leaves alone go back unchanged. Each setter therefore makes two device calls,
			// with nothing keeping another writer out between them.
			Write(IOCTL_SET_CONSOLE, change(Console));
		}

		private static uint Flag(bool value) => value ? 1u : 0u;

		public int CameraCount()
		{
			var count = 0;
			// Indexes are tried from 0 upward, and the count stops at the first index that fails
			// to open. Each probe handle is closed straight away.
			for (IntPtr device; (device = Open(count)) != InvalidHandle; count++)
			{
				CloseHandle(device);
			}
			return count;
		}

		public IList<IPyrocamFactory> EnumerateCameras()
		{
			var cameras = new List<IPyrocamFactory>();
			// This loop ends only when an index fails to open. If a read fails, the handle is
			// still closed, but the exception leaves the method and the list built so far is lost.
			for (var index = 0; ; index++)
			{
				var device = Open(index);
				if (device == InvalidHandle)
				{
					return cameras;
				}
				try
				{
					cameras.Add(new PyrocamFactory(index, Read<PyrocamFactoryStruct>(device, IOCTL_GET_FACTORY)));
				}
				finally
				{
					CloseHandle(device);
				}
			}
		}

		public bool OpenCamera(int index)
		{
			// The current handle is closed first so reopening cannot leak it. If the open fails,
			// _device stays InvalidHandle.
			CloseCamera();
			_device = Open(index);
			return _device != InvalidHandle;
		}

		public bool CloseCamera()
		{
			if (_device != InvalidHandle)
			{
				CloseHandle(_device);
				_device = InvalidHandle;
			}
			return true;
		}

		public void Start() => Acquire = true;

		public void Stop() => Acquire = false;

		public IPyrocamConsole ConsoleStruct => new PyrocamConsole(Console);

		public IPyrocamFactory FactoryStruct => new PyrocamFactory(Read<PyrocamFactoryStruct>(_device, IOCTL_GET_FACTORY));

		public bool WriteFactoryStruct(PyrocamFactoryStruct factoryStruct)
		{
			try
			{
				// Only device failures become false; any other exception reaches the caller.
				Write(IOCTL_SET_FACTORY, factoryStruct);
				return true;
			}
			catch (PyrocamIIIException)
			{
				return false;
			}
		}

		public bool Acquire
		{
			// Any non-zero flag stays non-zero whatever its byte order, so the getter needs no
			// swap.
			get => Console.Acquire != 0;
			// The value is swapped into the camera's byte order, so Flag(true) = 1 is stored as
			// 0x01000000.
			set => Change(c => { c.Acquire = Endian.bswap(Flag(value)); return c; });
		}

		public bool Calibrate
		{
			set => Change(c => { c.Calibrate = Endian.bswap(Flag(value)); return c; });
		}

		/// <summary> ISO-Lite's acquisition switch, the console's Acquire. </summary>
		public bool IsoEn
		{
			get => Acquire;
			set => Acquire = value;
		}

		public PyrocamConsoleStructStatusFlags Status => ConsoleStruct.Status;

		public PyrocamConsoleStructCaptureMode Mode => ConsoleStruct.Mode;

		public PyrocamConsoleStructTriggerMethod TriggerMethod
		{
			get => ConsoleStruct.TriggerMethod;
			set => Change(c => { c.TriggerMethod = Endian.bswap((uint)value); return c; });
		}

		public PyrocamConsoleStructChopRate ChopRate
		{
			get => ConsoleStruct.ChopRate;
			set => Change(c => { c.ChopRate = Endian.bswap((uint)value); return c; });
		}

		public int PulsePeriod => ConsoleStruct.PulsePeriod;

		public int Exposure
		{
			get => ConsoleStruct.ExposureTime;
			set => Change(c => { c.ExposureTime = Endian.bswap((uint)value); return c; });
		}

		public bool PulseLockin
		{
			get => ConsoleStruct.PulseLockin;
			set => Change(c => { c.PulseLockin = Endian.bswap(Flag(value)); return c; });
		}

		public int PulseLockinPeriod => ConsoleStruct.PulseLockinPeriod;

		public bool VideoTrigger
		{
			get => ConsoleStruct.VideoTrigger;
			set => Change(c => { c.VideoTrigger = Endian.bswap(Flag(value)); return c; });
		}

		public int VideoTriggerThreshold
		{
			get => ConsoleStruct.VideoTriggerThreshold;
			set => Change(c => { c.VideoTriggerThreshold = Endian.bswap((uint)value); return c; });
		}

		/// <summary> The console holds the gain in hundredths. </summary>
		public double Gain
		{
			get => ConsoleStruct.Gain / 100.0;
			// Math.Round rounds halves to even, so 0.125 becomes 12.5 hundredths and is stored as
			// 12, while 2.5 is stored as 250.
			set => Change(c => { c.Gain = Endian.bswap((uint)Math.Round(value * 100)); return c; });
		}

		public bool BadPixCorrection
		{
			get => ConsoleStruct.BadPixCorrection;
			set => Change(c => { c.BadPixCorrection = Endian.bswap(Flag(value)); return c; });
		}

		public bool GainCorrection
		{
			get => ConsoleStruct.GainCorrection;
			set => Change(c => { c.GainCorrection = Endian.bswap(Flag(value)); return c; });
		}

		/// <summary> The next frame: its pixels, then the console record as it was; false when none came. </summary>
		public bool ReadFromCamera(IntPtr buffer)
		{
			// Unlike Control, this returns false instead of throwing. The buffer must hold
			// FrameSize (31008) bytes.
			return DeviceIoControl(_device, IOCTL_READ_FRAME, IntPtr.Zero, 0, buffer, FrameSize, out _, IntPtr.Zero);
		}

		/// <summary>
		/// A callback that is not an IPyrocamIIIDeviceChange reaches the collection as null.
		/// </summary>
		public bool AddCallback(IServerChange callback) => _deviceCallbacks.AddCallback(callback as IPyrocamIIIDeviceChange);

		public bool RemoveCallback(IServerChange callback) => _deviceCallbacks.RemoveCallback(callback as IPyrocamIIIDeviceChange);

		public void EventRefresh(IServerChange callback)
		{
		}

		public void Dispose() => CloseCamera();
	}
}
