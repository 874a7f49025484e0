// Stand-in for PvDotNet's stream and buffers (the SDK is not served): buffers that the caller's memory is
// attached to are queued on the stream and come back filled by the stand-in camera (StandInCamera), one
// frame each period that its frame rate sets, while the camera acquires and streams.
using System;
using System.Collections.Generic;
using System.Threading;

namespace PvDotNet
{
    public unsafe class PvBuffer : IDisposable
    {
        internal byte* Data { get; private set; }

        internal uint Size { get; private set; }

        /// <summary> Set when the stream gives up the buffer's acquisition. </summary>
        internal bool Aborted { get; set; }

        public ulong ID { get; set; }

        public void Attach(byte* data, uint size)
        {
            if (data == null)
            {
                throw new PvException(PvResultCode.INVALID_PARAMETER, "No memory to attach");
            }

            Data = data;
            Size = size;
        }

        public void Detach()
        {
            if (Data == null)
            {
                throw new PvException(PvResultCode.STATE_ERROR, "No memory is attached");
            }

            Data = null;
            Size = 0;
        }

        public void Dispose()
        {
            Data = null;
            Size = 0;
        }
    }

    public class PvStream : IDisposable
    {
        private const uint MaximumQueued = 64;
        private readonly Queue<PvBuffer> _queued = new Queue<PvBuffer>();
        private DateTime _nextFrame = DateTime.MinValue;

        internal PvStream(StandInCamera camera)
        {
            Camera = camera;
        }

        internal StandInCamera Camera { get; }

        /// <summary> Opens a stream from the device at that address or MAC address. </summary>
        public static PvStream CreateAndOpen(string connectionID)
        {
            var camera = StandInCamera.Find(connectionID) ?? throw new PvException(PvResultCode.NOT_FOUND, "No device answers at " + connectionID);
            return new PvStreamGEV(camera);
        }

        public bool IsOpen { get; private set; } = true;

        public uint QueuedBufferMaximum => MaximumQueued;

        /// <summary> The buffers queued and not yet retrieved, aborted ones among them. </summary>
        public uint QueuedBufferCount
        {
            get
            {
                lock (_queued) return (uint)_queued.Count;
            }
        }

        public PvGenParameterArray Parameters { get; } = new PvGenParameterArray();

        /// <summary> A queued buffer is PENDING until the stream has filled it. </summary>
        public PvResult QueueBuffer(PvBuffer buffer)
        {
            Open();
            lock (_queued)
            {
                if (_queued.Count >= MaximumQueued)
                {
                    return new PvResult(PvResultCode.STATE_ERROR, $"No more than {MaximumQueued} buffers can be queued");
                }

                buffer.Aborted = false;
                _queued.Enqueue(buffer);
            }

            return new PvResult(PvResultCode.PENDING);
        }

        /// <summary>
        /// Gives the first queued buffer back: aborted at once, or filled with the camera's next frame
        /// when that is due. Without a buffer, or while the camera does not acquire and stream, the wait
        /// times out after one frame period.
        /// </summary>
        public PvResult RetrieveBuffer(ref PvBuffer buffer, ref PvResult operationResult)
        {
            Open();
            PvBuffer next;
            lock (_queued)
            {
                next = _queued.Count > 0 ? _queued.Peek() : null;
                if (next != null && next.Aborted)
                {
                    buffer = _queued.Dequeue();
                    operationResult = new PvResult(PvResultCode.ERR_ABORTED);
                    return new PvResult(PvResultCode.OK);
                }
            }

            if (next == null || !Camera.Acquiring || !Camera.Streaming)
            {
                Thread.Sleep(Camera.FramePeriod);
                return new PvResult(PvResultCode.TIMEOUT);
            }

            var wait = _nextFrame - DateTime.Now;
            if (wait > TimeSpan.Zero)
            {
                Thread.Sleep(wait);
            }

            _nextFrame = DateTime.Now + Camera.FramePeriod;
            lock (_queued)
            {
                buffer = _queued.Dequeue();
            }

            operationResult = new PvResult(Camera.Fill(buffer));
            return new PvResult(PvResultCode.OK);
        }

        public void AbortQueuedBuffers()
        {
            Open();
            lock (_queued)
            {
                foreach (var buffer in _queued)
                {
                    buffer.Aborted = true;
                }
            }
        }

        public void Close()
        {
            lock (_queued)
            {
                _queued.Clear();
            }

            IsOpen = false;
        }

        public void Dispose() => Close();

        private void Open()
        {
            if (!IsOpen)
            {
                throw new PvException(PvResultCode.STATE_ERROR, "The stream is not open");
            }
        }
    }

    public sealed class PvStreamGEV : PvStream
    {
        internal PvStreamGEV(StandInCamera camera)
            : base(camera)
        {
        }

        /// <summary> The stream receives on the loopback adapter. </summary>
        public string LocalIPAddress => StandInCamera.AdapterAddress;

        /// <summary> No socket is opened: the frames are handed over in this process. </summary>
        public ushort LocalPort => 0;

        /// <summary> Frames come whole, so no packets wait. </summary>
        public void FlushPacketQueue()
        {
        }
    }
}
