using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Fenreria.Interfaces.Vimba;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Vimba.API
{
    /// <summary>
    /// The program's wrapper of the Vimba SDK's C library (VimbaC): it starts the SDK, lists its cameras,
    /// opens one and reads and writes its features by name (each VimbaFeature's name). Every SDK error
    /// becomes a VMBException.
    /// </summary>
    public class VimbaAPI : IVimbaAPI
    {
        /// <summary>
        /// Every import here and in VimbaFrameAcquisiton binds to this library.
        /// </summary>
        internal const string VimbaC = "VimbaC.dll";

        /// <summary>
        /// The layout must match the SDK's record field for field, and its Marshal.SizeOf is passed
        /// along so the SDK can check it. The string fields point into SDK memory and are copied
        /// out with PtrToStringAnsi.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct VmbCameraInfo
        {
            public IntPtr cameraIdString;
            public IntPtr cameraName;
            public IntPtr modelName;
            public IntPtr serialString;
            public uint permittedAccess;
            public IntPtr interfaceIdString;
        }

        /// <summary>
        /// Like VmbCameraInfo, this must match the SDK's record exactly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct VmbInterfaceInfo
        {
            public IntPtr interfaceIdString;
            public int interfaceType;
            public IntPtr interfaceName;
            public IntPtr serialString;
            public uint permittedAccess;
        }

        private const uint VmbAccessModeFull = 1;

        [DllImport(VimbaC)] private static extern int VmbStartup();
        [DllImport(VimbaC)] private static extern int VmbCamerasList([Out] VmbCameraInfo[] list, uint length, out uint found, uint size);
        [DllImport(VimbaC)] private static extern int VmbInterfacesList([Out] VmbInterfaceInfo[] list, uint length, out uint found, uint size);
        [DllImport(VimbaC)] private static extern int VmbCameraOpen(string id, uint accessMode, out IntPtr handle);
        [DllImport(VimbaC)] private static extern int VmbCameraClose(IntPtr handle);
        [DllImport(VimbaC)] private static extern int VmbFeatureIntGet(IntPtr handle, string name, out long value);
        [DllImport(VimbaC)] private static extern int VmbFeatureIntSet(IntPtr handle, string name, long value);
        [DllImport(VimbaC)] private static extern int VmbFeatureIntRangeQuery(IntPtr handle, string name, out long min, out long max);
        [DllImport(VimbaC)] private static extern int VmbFeatureIntIncrementQuery(IntPtr handle, string name, out long increment);
        [DllImport(VimbaC)] private static extern int VmbFeatureFloatGet(IntPtr handle, string name, out double value);
        [DllImport(VimbaC)] private static extern int VmbFeatureFloatSet(IntPtr handle, string name, double value);
        [DllImport(VimbaC)] private static extern int VmbFeatureFloatRangeQuery(IntPtr handle, string name, out double min, out double max);
        /// <summary>
        /// hasIncrement is false for features without a fixed step.
        /// </summary>
        [DllImport(VimbaC)] private static extern int VmbFeatureFloatIncrementQuery(IntPtr handle, string name, out bool hasIncrement, out double increment);
        [DllImport(VimbaC)] private static extern int VmbFeatureEnumGet(IntPtr handle, string name, out IntPtr value);
        [DllImport(VimbaC)] private static extern int VmbFeatureEnumSet(IntPtr handle, string name, string value);
        [DllImport(VimbaC)] private static extern int VmbFeatureEnumRangeQuery(IntPtr handle, string name, [Out] IntPtr[] names, uint length, out uint filled);
        [DllImport(VimbaC)] private static extern int VmbFeatureEnumIsAvailable(IntPtr handle, string name, string value, out bool available);
        [DllImport(VimbaC)] private static extern int VmbFeatureStringGet(IntPtr handle, string name, StringBuilder buffer, uint size, out uint filled);
        [DllImport(VimbaC)] private static extern int VmbFeatureStringSet(IntPtr handle, string name, string value);

        /// <summary>
        /// The SDK's error codes by name, for the messages of its exceptions.
        /// </summary>
        private static readonly Dictionary<int, string> Errors = new Dictionary<int, string>
        {
            { -1, "VmbErrorInternalFault" }, { -2, "VmbErrorApiNotStarted" }, { -3, "VmbErrorNotFound" },
            { -4, "VmbErrorBadHandle" }, { -6, "VmbErrorDeviceNotOpen" }, { -7, "VmbErrorInvalidAccess" },
            { -8, "VmbErrorBadParameter" }, { -10, "VmbErrorWrongType" }, { -11, "VmbErrorInvalidValue" },
            { -12, "VmbErrorTimeout" }, { -13, "VmbErrorOther" }, { -17, "VmbErrorMoreData" },
            { -19, "VmbErrorNotAvailable" },
        };

        private readonly ICoreLogicTrunk _trunk;
        /// <summary>
        /// Static, so the SDK is started once per process for every instance.
        /// </summary>
        private static bool _started;
        private IntPtr _handle;
        private VimbaCamera _camera;

        public VimbaAPI(ICoreLogicTrunk trunk)
        {
            _trunk = trunk;
        }

        public event EventHandler CameraConnectionChanged;

        /// <summary>
        /// Throws a VMBException for an SDK error: the call, what it was about and the error's name.
        /// </summary>
        internal static void Check(int error, string call, string about)
        {
            // Zero is the SDK's success code.
            if (error == 0)
                return;
            // A code missing from Errors leaves name null and reads as "VmbError". For example,
            // Check(-3, "VmbCameraOpen", "X") throws "VmbCameraOpen(X) failed: VmbErrorNotFound
            // (-3)".
            Errors.TryGetValue(error, out var name);
            throw new VMBException($"{call}({about}) failed: {name ?? "VmbError"} ({error})");
        }

        private static void Startup()
        {
            if (_started)
                return;
            Check(VmbStartup(), nameof(VmbStartup), string.Empty);
            // This is set only after a successful start, so a failed start is tried again on the
            // next call.
            _started = true;
        }

        /// <summary>
        /// The getter throws rather than returning zero, so every feature call without an open
        /// camera fails with one clear message.
        /// </summary>
        internal IntPtr Handle
        {
            get
            {
                if (_handle == IntPtr.Zero)
                    throw new VMBException("No Vimba camera is open");
                return _handle;
            }
        }

        private List<VmbCameraInfo> Cameras()
        {
            Startup();
            // The first call, with a null list and length 0, asks only for the count. The second
            // fills the array and reports how many it filled, which is why the result is cut to
            // that second count.
            Check(VmbCamerasList(null, 0, out var found, (uint)Marshal.SizeOf<VmbCameraInfo>()), nameof(VmbCamerasList), string.Empty);
            var list = new VmbCameraInfo[found];
            // With no cameras the second call is skipped and the list stays empty.
            if (found > 0)
                Check(VmbCamerasList(list, found, out found, (uint)Marshal.SizeOf<VmbCameraInfo>()), nameof(VmbCamerasList), string.Empty);
            return list.Take((int)found).ToList();
        }

        /// <summary>
        /// Each tuple is (model, serial, camera id).
        /// </summary>
        public IEnumerable<Tuple<string, string, string>> CameraList =>
            Cameras().Select(c => Tuple.Create(Marshal.PtrToStringAnsi(c.modelName), Marshal.PtrToStringAnsi(c.serialString), Marshal.PtrToStringAnsi(c.cameraIdString))).ToList();

        public void VimbaConnect(string cameraId)
        {
            // The info is looked up before the camera is opened. An id that is not listed leaves
            // info at its default, whose strings read as null.
            var info = Cameras().FirstOrDefault(c => Marshal.PtrToStringAnsi(c.cameraIdString) == cameraId);
            // Any open camera is closed first, even one with the same id; the close result is not
            // checked.
            if (_handle != IntPtr.Zero)
            {
                VmbCameraClose(_handle);
                _handle = IntPtr.Zero;
            }
            // Being online here means having a VimbaCamera, which is set only after a successful
            // open.
            var wasOnline = _camera != null;
            _camera = null;
            try
            {
                Check(VmbCameraOpen(cameraId, VmbAccessModeFull, out var handle), nameof(VmbCameraOpen), cameraId);
                _handle = handle;
                _camera = new VimbaCamera(cameraId, Marshal.PtrToStringAnsi(info.modelName), Marshal.PtrToStringAnsi(info.serialString), InterfaceType(info.interfaceIdString));
            }
            finally
            {
                // The event fires only when online-ness changes. Reconnecting while online raises
                // nothing, while a failed open after being online raises it and the exception
                // still propagates.
                if (wasOnline != (_camera != null))
                    CameraConnectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// This looks the camera's interface id up in the SDK's interface list. Types the enum does
        /// not define become Unknown.
        /// </summary>
        private static VimbaInterfaceType InterfaceType(IntPtr interfaceId)
        {
            var id = Marshal.PtrToStringAnsi(interfaceId);
            Check(VmbInterfacesList(null, 0, out var found, (uint)Marshal.SizeOf<VmbInterfaceInfo>()), nameof(VmbInterfacesList), string.Empty);
            var list = new VmbInterfaceInfo[found];
            Check(VmbInterfacesList(list, found, out found, (uint)Marshal.SizeOf<VmbInterfaceInfo>()), nameof(VmbInterfacesList), string.Empty);
            var type = list.Take((int)found).FirstOrDefault(i => Marshal.PtrToStringAnsi(i.interfaceIdString) == id).interfaceType;
            return Enum.IsDefined(typeof(VimbaInterfaceType), type) ? (VimbaInterfaceType)type : VimbaInterfaceType.Unknown;
        }

        public bool VimbaCameraIsOnline => _handle != IntPtr.Zero;

        public VimbaCamera Camera => _camera;

        public void EnableCorrectionMode()
        {
            // This needs an open camera, since Handle throws otherwise.
            SetVimbaEnum(VimbaFeature.CorrectionMode, "On");
        }

        public int GetVimbaInt(VimbaFeature feature)
        {
            Check(VmbFeatureIntGet(Handle, feature.ToString(), out var value), nameof(VmbFeatureIntGet), feature.ToString());
            // The SDK's 64-bit value is narrowed to int without a check.
            return (int)value;
        }

        public void SetVimbaInt(VimbaFeature feature, int value)
        {
            Check(VmbFeatureIntSet(Handle, feature.ToString(), value), nameof(VmbFeatureIntSet), feature + " = " + value);
        }

        /// <summary>
        /// Two SDK queries, each narrowed to int like GetVimbaInt.
        /// </summary>
        public void GetVimbaIntMinMaxIncrement(VimbaFeature feature, out int min, out int max, out int increment)
        {
            Check(VmbFeatureIntRangeQuery(Handle, feature.ToString(), out var lmin, out var lmax), nameof(VmbFeatureIntRangeQuery), feature.ToString());
            Check(VmbFeatureIntIncrementQuery(Handle, feature.ToString(), out var linc), nameof(VmbFeatureIntIncrementQuery), feature.ToString());
            min = (int)lmin;
            max = (int)lmax;
            increment = (int)linc;
        }

        public double GetVimbaFloat(VimbaFeature feature)
        {
            Check(VmbFeatureFloatGet(Handle, feature.ToString(), out var value), nameof(VmbFeatureFloatGet), feature.ToString());
            return value;
        }

        public void SetVimbaFloat(VimbaFeature feature, double value)
        {
            Check(VmbFeatureFloatSet(Handle, feature.ToString(), value), nameof(VmbFeatureFloatSet), feature + " = " + value);
        }

        public void GetVimbaFloatMinMaxIncrement(VimbaFeature feature, out double min, out double max, out double increment)
        {
            Check(VmbFeatureFloatRangeQuery(Handle, feature.ToString(), out min, out max), nameof(VmbFeatureFloatRangeQuery), feature.ToString());
            Check(VmbFeatureFloatIncrementQuery(Handle, feature.ToString(), out var hasIncrement, out increment), nameof(VmbFeatureFloatIncrementQuery), feature.ToString());
            // A feature without a fixed increment reports 0.
            if (!hasIncrement)
                increment = 0;
        }

        public string GetVimbaEnum(VimbaFeature feature)
        {
            Check(VmbFeatureEnumGet(Handle, feature.ToString(), out var value), nameof(VmbFeatureEnumGet), feature.ToString());
            // The SDK owns the returned string, and it is copied into a managed one here.
            return Marshal.PtrToStringAnsi(value);
        }

        public void SetVimbaEnum(VimbaFeature feature, string value)
        {
            Check(VmbFeatureEnumSet(Handle, feature.ToString(), value), nameof(VmbFeatureEnumSet), feature + " = " + value);
        }

        public IEnumerable<string> GetVimbaEnumValues(VimbaFeature feature)
        {
            // Same two-call pattern: the count first, then the names, cut to the count actually
            // filled.
            Check(VmbFeatureEnumRangeQuery(Handle, feature.ToString(), null, 0, out var count), nameof(VmbFeatureEnumRangeQuery), feature.ToString());
            var names = new IntPtr[count];
            Check(VmbFeatureEnumRangeQuery(Handle, feature.ToString(), names, count, out count), nameof(VmbFeatureEnumRangeQuery), feature.ToString());
            return names.Take((int)count).Select(name => Marshal.PtrToStringAnsi(name)).ToList();
        }

        public bool IsEnumValueSupported(VimbaFeature feature, string value)
        {
            Check(VmbFeatureEnumIsAvailable(Handle, feature.ToString(), value, out var available), nameof(VmbFeatureEnumIsAvailable), feature + " = " + value);
            return available;
        }

        public string GetVimbaString(VimbaFeature feature)
        {
            // A first call with no buffer asks for the size, and the second fills a buffer of that
            // capacity.
            Check(VmbFeatureStringGet(Handle, feature.ToString(), null, 0, out var size), nameof(VmbFeatureStringGet), feature.ToString());
            var buffer = new StringBuilder((int)size);
            Check(VmbFeatureStringGet(Handle, feature.ToString(), buffer, size, out size), nameof(VmbFeatureStringGet), feature.ToString());
            return buffer.ToString();
        }

        public void SetVimbaString(VimbaFeature feature, string value)
        {
            Check(VmbFeatureStringSet(Handle, feature.ToString(), value), nameof(VmbFeatureStringSet), feature + " = " + value);
        }
    }
}
