using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Fenreria.Interfaces.Vimba;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Vimba.API
{
    /// <summary>
    /// The camera's frame acquisition through the Vimba SDK's C library: as many frames as the capture
    /// gives buffers are announced to the SDK and queued; each frame taken waits for the next one the camera
    /// fills, copies it into a free buffer and queues the SDK's frame again.
    /// </summary>
    public class VimbaFrameAcquisiton : IVimbaFrameAcquisition
    {
        /// <summary>
        /// The SDK's frame record, which it fills with what it received.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct VmbFrame
        {
            /// <summary>
            /// The layout must match the SDK's frame record; context is four pointer slots held
            /// inline.
            /// </summary>
            public IntPtr buffer;
            public uint bufferSize;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public IntPtr[] context;
            public int receiveStatus;
            public uint receiveFlags;
            public uint imageSize;
            public uint ancillarySize;
            public uint pixelFormat;
            public uint width;
            public uint height;
            public uint offsetX;
            public uint offsetY;
            public ulong frameID;
            public ulong timestamp;
        }

        /// <summary>
        /// Each frame taken waits at most 1000 ms.
        /// </summary>
        private const uint WaitMilliseconds = 1000;

        [DllImport(VimbaAPI.VimbaC)] private static extern int VmbFrameAnnounce(IntPtr handle, IntPtr frame, uint size);
        [DllImport(VimbaAPI.VimbaC)] private static extern int VmbFrameRevokeAll(IntPtr handle);
        [DllImport(VimbaAPI.VimbaC)] private static extern int VmbCaptureStart(IntPtr handle);
        [DllImport(VimbaAPI.VimbaC)] private static extern int VmbCaptureEnd(IntPtr handle);
        [DllImport(VimbaAPI.VimbaC)] private static extern int VmbCaptureFrameQueue(IntPtr handle, IntPtr frame, IntPtr callback);
        [DllImport(VimbaAPI.VimbaC)] private static extern int VmbCaptureFrameWait(IntPtr handle, IntPtr frame, uint timeout);
        [DllImport(VimbaAPI.VimbaC)] private static extern int VmbCaptureQueueFlush(IntPtr handle);
        [DllImport(VimbaAPI.VimbaC)] private static extern int VmbFeatureCommandRun(IntPtr handle, string name);

        private readonly VimbaAPI _vimbaAPI;
        /// <summary>
        /// The caller's managed buffers waiting to be filled. This queue is also the lock guarding
        /// all acquisition state.
        /// </summary>
        private readonly Queue<byte[]> _free = new Queue<byte[]>();
        /// <summary>
        /// _frames and _buffers hold the unmanaged frame records and their image buffers, one pair
        /// per given buffer, at the same index.
        /// </summary>
        private readonly List<IntPtr> _frames = new List<IntPtr>();
        private readonly List<IntPtr> _buffers = new List<IntPtr>();
        private IntPtr _handle;
        /// <summary>
        /// Frames are waited on round robin, in the order they were queued.
        /// </summary>
        private int _next;

        public VimbaFrameAcquisiton(ICoreLogicTrunk trunk)
        {
            _vimbaAPI = trunk.GetInterfaceX(VimbaInterfaces.API.ToString()) as VimbaAPI;
        }

        public int MinimumBuffers => 3;

        /// <summary>
        /// 0 while no camera is online.
        /// </summary>
        public int PayloadSize => _vimbaAPI.VimbaCameraIsOnline ? _vimbaAPI.GetVimbaInt(VimbaFeature.PayloadSize) : 0;

        public bool IsRunning { get; private set; }

        public byte[] FirstDequedFrame
        {
            get
            {
                lock (_free)
                {
                    // This returns null without waiting when stopped or when no free buffer is
                    // left to copy into.
                    if (!IsRunning || _free.Count == 0)
                        return null;
                    var frame = _frames[_next];
                    // A timeout or an error both give null, and _next stays the same, so the next
                    // call waits on the same frame.
                    if (VmbCaptureFrameWait(_handle, frame, WaitMilliseconds) != 0)
                        return null;
                    _next = (_next + 1) % _frames.Count;
                    var received = Marshal.PtrToStructure<VmbFrame>(frame);
                    var data = _free.Dequeue();
                    // At most the managed buffer's length is copied. For example, an image of
                    // 5,000,000 bytes into a 4,000,000-byte array copies 4,000,000 bytes.
                    Marshal.Copy(received.buffer, data, 0, (int)Math.Min(received.imageSize, (uint)data.Length));
                    // The frame is requeued only after its buffer is copied, since once queued the
                    // SDK may fill it again.
                    VimbaAPI.Check(VmbCaptureFrameQueue(_handle, frame, IntPtr.Zero), nameof(VmbCaptureFrameQueue), "frame");
                    return data;
                }
            }
        }

        public void QueueFrame(byte[] frame)
        {
            lock (_free)
            {
                _free.Enqueue(frame);
            }
        }

        /// <summary>
        /// Order: announce one frame per given buffer, start the capture engine, queue every frame,
        /// then run AcquisitionStart. Each unmanaged buffer is PayloadSize bytes, whatever the
        /// length of the managed arrays.
        /// </summary>
        public void Start(IList<byte[]> frames)
        {
            lock (_free)
            {
                _handle = _vimbaAPI.Handle;
                var payload = (uint)PayloadSize;
                var size = Marshal.SizeOf<VmbFrame>();
                _free.Clear();
                foreach (var data in frames)
                {
                    _free.Enqueue(data);
                    var buffer = Marshal.AllocHGlobal((int)payload);
                    var frame = Marshal.AllocHGlobal(size);
                    // fDeleteOld is false because the memory was just allocated.
                    Marshal.StructureToPtr(new VmbFrame { buffer = buffer, bufferSize = payload, context = new IntPtr[4] }, frame, false);
                    _buffers.Add(buffer);
                    _frames.Add(frame);
                    VimbaAPI.Check(VmbFrameAnnounce(_handle, frame, (uint)size), nameof(VmbFrameAnnounce), "frame");
                }
                VimbaAPI.Check(VmbCaptureStart(_handle), nameof(VmbCaptureStart), string.Empty);
                foreach (var frame in _frames)
                    VimbaAPI.Check(VmbCaptureFrameQueue(_handle, frame, IntPtr.Zero), nameof(VmbCaptureFrameQueue), "frame");
                VimbaAPI.Check(VmbFeatureCommandRun(_handle, VimbaFeature.AcquisitionStart.ToString()), nameof(VmbFeatureCommandRun), VimbaFeature.AcquisitionStart.ToString());
                _next = 0;
                // Set last, so IsRunning is true only after every step succeeded.
                IsRunning = true;
            }
        }

        /// <summary>
        /// Teardown runs in reverse order of Start. No result is checked, so every step runs.
        /// Memory is freed only after RevokeAll, because the SDK keeps the pointers until then. The
        /// managed buffers in _free are left as they are.
        /// </summary>
        public void Stop()
        {
            lock (_free)
            {
                if (!IsRunning)
                    return;
                // Cleared first, so FirstDequedFrame returns null from here on.
                IsRunning = false;
                VmbFeatureCommandRun(_handle, VimbaFeature.AcquisitionStop.ToString());
                VmbCaptureEnd(_handle);
                VmbCaptureQueueFlush(_handle);
                VmbFrameRevokeAll(_handle);
                _frames.ForEach(Marshal.FreeHGlobal);
                _buffers.ForEach(Marshal.FreeHGlobal);
                _frames.Clear();
                _buffers.Clear();
            }
        }
    }
}
