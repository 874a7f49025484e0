using System;
using System.Collections.Generic;
using System.Linq;
using EvsaLix.Configuration;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource
{
    /// <summary>
    /// The data source's frame buffer (FRAMEBUFFER): a ring of NumFrames frames, numbered from 1,
    /// into which capture processes each raw frame, skipping write-protected slots; the special
    /// frames (ultracal, reference, gain correction) that the processor subtracts or applies; and
    /// the comment given to new or all frames. It follows the frame computers as a regular one, so
    /// that LastDistributedFrame is the frame that capture or a dispatch last handed out.
    /// </summary>
    public class FrameBuffer : SingletonRefObject, IFrameBuffer, IFrameComputer, IPersistent
    {
        private readonly IManageFrameComputers _frameComputerManager;
        private readonly ServerChangeCollection<IFrameBufferChange> _callbacks = new ServerChangeCollection<IFrameBufferChange>();
        private readonly List<Frame> _frames = new List<Frame> { null };
        private readonly List<int> _writeProtected = new List<int>();
        private readonly Dictionary<SpecialFrame, IFrame> _specialFrames = new Dictionary<SpecialFrame, IFrame>();
        private readonly object _lock = new object();
        private bool _registered;
        private string _comment = string.Empty;
        private IFrame _lastDistributedFrame;

        /// <summary>
        /// Frames come from capture through GetFrame, so the buffer needs nothing of the source; the
        /// frame computer manager is handed in lazily, as capture is built after the buffer.
        /// </summary>
        public FrameBuffer(ISourceStartStop sourceStartStop, IManageFrameComputers frameComputerManager)
        {
            _frameComputerManager = frameComputerManager;
            foreach (SpecialFrame frameType in Enum.GetValues(typeof(SpecialFrame)))
                _specialFrames[frameType] = new Frame(0, 0);
        }

        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        public FrameComputingPriority ComputingPriority => FrameComputingPriority.FRAME;

        public int CurrentFrameNum { get; private set; }

        public IFrame LastDistributedFrame => _lastDistributedFrame;

        public int NumFrames
        {
            get { lock (_lock) return _frames.Count; }
            set
            {
                lock (_lock)
                {
                    value = Math.Max(1, value);
                    if (value < _frames.Count)
                        _frames.RemoveRange(value, _frames.Count - value);
                    while (_frames.Count < value)
                        _frames.Add(null);
                    _writeProtected.RemoveAll(slot => slot > value);
                    CurrentFrameNum = Math.Min(CurrentFrameNum, value);
                }
                _callbacks.CallAll(cb => cb.BufferSized(this));
            }
        }

        /// <summary>
        /// The next slot after the current one that is not write protected gets the frame; with
        /// every slot protected the buffer is read-only.
        /// </summary>
        public IFrame GetFrame(IRawFrame frame)
        {
            Frame served;
            lock (_lock)
            {
                int slot = Enumerable.Range(1, _frames.Count)
                                     .Select(i => (CurrentFrameNum + i - 1) % _frames.Count + 1)
                                     .FirstOrDefault(s => !_writeProtected.Contains(s));
                if (slot == 0)
                    throw new FrameBufferReadOnlyException("Every frame of the buffer is write protected");

                served = _frames[slot - 1];
                if (served == null || served.AllocatedWidth != frame.Width || served.AllocatedHeight != frame.Height)
                    _frames[slot - 1] = served = new Frame(frame);
                served.HasData = false;
                served.Comment = CommentOn ? _comment : string.Empty;
                CurrentFrameNum = slot;
            }
            RegisterAsFrameComputer();
            _callbacks.CallAll(cb => cb.FrameServed(this));
            return served;
        }

        /// <summary>
        /// Makes frame frameNum (1 to NumFrames) the current one; a slot that never held a frame
        /// gets an empty one, into which a data file's frame can be read.
        /// </summary>
        public IFrame GetFrame(int frameNum)
        {
            Frame frame;
            lock (_lock)
            {
                if (frameNum < 1 || frameNum > _frames.Count)
                    return null;
                frame = _frames[frameNum - 1] ?? (_frames[frameNum - 1] = new Frame(0, 0));
                CurrentFrameNum = frameNum;
            }
            RegisterAsFrameComputer();
            return frame;
        }

        public IFrame GetSpecialFrame(string name) =>
            Enum.TryParse(name, out SpecialFrame frameType) ? _specialFrames[frameType] : null;

        public List<string> GetSpecialFrameList() => _specialFrames.Keys.Select(k => k.ToString()).ToList();

        /// <summary>
        /// Keeps a copy: the frame handed in is often a slot of the ring (the current frame taken as
        /// the reference), which the next capture overwrites.
        /// </summary>
        public void SetSpecialFrame(SpecialFrame frameType, IFrame frame)
        {
            var copy = new Frame(frame);
            copy.CopyFrameData(frame);
            _specialFrames[frameType] = copy;
            if (frameType == SpecialFrame.Ultracal)
                _callbacks.CallAll(cb => cb.UltracalSet(this));
            else if (frameType == SpecialFrame.Reference)
                _callbacks.CallAll(cb => cb.ReferenceSet(this));
        }

        /// <summary>
        /// Frames are kept as 32 bit integers, whatever the source's encoding.
        /// </summary>
        public ulong FrameSize(IRawFrameFormat frame) => (ulong)frame.Width * (ulong)frame.Height * sizeof(int);

        /// <summary>
        /// As many frames of the format as fit in the memory that this process can still address.
        /// </summary>
        public ulong MaxFrames(IRawFrameFormat frameFormat)
        {
            ulong addressable = Environment.Is64BitProcess ? 8UL << 30 : 1UL << 30;
            ulong used = (ulong)GC.GetTotalMemory(false);
            return Math.Max(1, (addressable > used ? addressable - used : 0) / Math.Max(1, FrameSize(frameFormat)));
        }

        public void PreAllocate(IRawFrame frame)
        {
            lock (_lock)
            {
                for (int i = 0; i < _frames.Count; i++)
                {
                    if (_frames[i] == null || _frames[i].AllocatedWidth != frame.Width || _frames[i].AllocatedHeight != frame.Height)
                    {
                        try
                        {
                            _frames[i] = new Frame(frame);
                        }
                        catch (OutOfMemoryException e)
                        {
                            throw new PreLoadFrameBufferException("Not enough memory for " + _frames.Count + " frames", e);
                        }
                    }
                }
            }
        }

        public bool CommentOn { get; set; }

        public string Comment => _comment;

        public void CommentFrame(string comment)
        {
            _comment = comment ?? string.Empty;
            var current = CurrentFrameNum > 0 ? _frames[CurrentFrameNum - 1] : null;
            if (current != null)
                current.Comment = _comment;
        }

        public void CommentAll()
        {
            lock (_lock)
            {
                foreach (var frame in _frames.Where(f => f != null && f.HasData))
                    frame.Comment = _comment;
            }
        }

        public bool WriteProtectOn
        {
            get { lock (_lock) return _writeProtected.Contains(CurrentFrameNum); }
            set { WriteProtect = value; }
        }

        public bool WriteProtect
        {
            set
            {
                lock (_lock)
                {
                    if (CurrentFrameNum == 0)
                        return;
                    _writeProtected.Remove(CurrentFrameNum);
                    if (value)
                        _writeProtected.Add(CurrentFrameNum);
                }
            }
        }

        public bool WriteProtectAllOn
        {
            get { lock (_lock) return _writeProtected.Count == _frames.Count; }
            set
            {
                lock (_lock)
                {
                    _writeProtected.Clear();
                    if (value)
                        _writeProtected.AddRange(Enumerable.Range(1, _frames.Count));
                }
            }
        }

        public List<int> WriteProtectList
        {
            get { lock (_lock) return new List<int>(_writeProtected); }
            set
            {
                lock (_lock)
                {
                    _writeProtected.Clear();
                    _writeProtected.AddRange(value.Where(slot => slot >= 1 && slot <= _frames.Count).Distinct());
                }
            }
        }

        public void ReleaseWriteProtect(int slot)
        {
            lock (_lock)
                _writeProtected.Remove(slot);
        }

        public void ReceiveFrame(IFrame frame) => _lastDistributedFrame = frame;

        public void ComputeFrame()
        {
        }

        public bool AddCallback(IServerChange callback) => _callbacks.AddCallback(callback as IFrameBufferChange);

        public bool RemoveCallback(IServerChange callback) => _callbacks.RemoveCallback(callback as IFrameBufferChange);

        public void EventRefresh(IServerChange callback)
        {
            if (!(callback is IFrameBufferChange change))
                return;
            change.BufferSized(this);
            if (_specialFrames[SpecialFrame.Ultracal].HasData)
                change.UltracalSet(this);
            if (_specialFrames[SpecialFrame.Reference].HasData)
                change.ReferenceSet(this);
        }

        public IPersistentStateDictionary GetState()
        {
            var state = new PersistentStateDictionary();
            state[FrameBufferState.NUM_FRAMES.ToString()] = NumFrames;
            state[FrameBufferState.COMMENT.ToString()] = _comment;
            state[FrameBufferState.COMMENTING.ToString()] = CommentOn;
            return state;
        }

        public void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes == null)
                return;
            if (nodes.ContainsKey(FrameBufferState.NUM_FRAMES.ToString()))
                NumFrames = Convert.ToInt32(nodes[FrameBufferState.NUM_FRAMES.ToString()]);
            if (nodes.ContainsKey(FrameBufferState.COMMENT.ToString()))
                _comment = nodes[FrameBufferState.COMMENT.ToString()] as string ?? string.Empty;
            if (nodes.ContainsKey(FrameBufferState.COMMENTING.ToString()))
                CommentOn = (bool)nodes[FrameBufferState.COMMENTING.ToString()];
        }

        /// <summary>
        /// Joins the frame computers once frames are served, when capture (the manager) exists.
        /// </summary>
        private void RegisterAsFrameComputer()
        {
            if (_registered || _frameComputerManager == null)
                return;
            _registered = true;
            _frameComputerManager.AddFrameComputer(this);
        }
    }
}
