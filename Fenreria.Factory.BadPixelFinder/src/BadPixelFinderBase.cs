/*
 * Base class for the bad-pixel searches. Start takes a set of pixel indexes and turns Finding on,
 * which registers the finder with the frame computer manager fetched from the trunk. Frames are
 * stored by ReceiveFrame and processed by ComputeFrame, which passes each one to the subclass's
 * HandleNewFrame as long as the data length stays the same. Subclasses add the indexes they find
 * to BadIndexes and call Finish, which fills the progress, unregisters the finder and raises
 * Finished. GetBadPixels and IndexToPixel use the most recent frame to turn indexes into sensor
 * coordinates.
 */
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenreria.Factory.BadPixelFinder
{
    public abstract class BadPixelFinderBase : IFrameComputer, IReceiveFrames, IServerChange, IUniqueKey
    {
        private readonly IManageFrameComputers _mfc;
        private int _progress;
        private int _maxProgress;
        private IFrame _frame;
        private bool _finding;
        private int _currentDataLength;

        /// <summary>
        /// This holds the same set object that was passed to Start, so any index a subclass adds is
        /// also visible to the caller that owns the set.
        /// </summary>
        public HashSet<int> BadIndexes { get; set; }

        public event EventHandler Finished;
        public event EventHandler ProgressChanged;

        protected BadPixelFinderBase(ICoreLogicTrunk dataSourceTrunk)
        {
            _mfc = (IManageFrameComputers)dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString());
        }

        /// <summary>
        /// Progress is filled before Stop unregisters the finder, and Finished is raised last, when
        /// the finder is no longer registered.
        /// </summary>
        protected virtual void Finish()
        {
            Progress = MaxProgress;
            Stop();
            Finished?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Start(HashSet<int> badPixels)
        {
            // Zeroing the stored length lets the next frame that has data set the expected length
            // again.
            _currentDataLength = 0;
            BadIndexes = badPixels;
            Finding = true;
        }

        public void Stop()
        {
            Finding = false;
        }

        public List<Pixel> GetBadPixels()
        {
            // Every entry is null if no frame has been received yet.
            return BadIndexes.Select(IndexToPixel).ToList();
        }

        public Pixel IndexToPixel(int index)
        {
            if (_frame == null)
                return null;

            // Converts a row-major index to sensor coordinates, flipping the rows of a frame from a
            // source without a lens, as the processor flips them (033's Processor, !lens). Example:
            // width 4, height 3, index 1 gives row 0, x = 1, y = 3 - 0 - 1 = 2 (with a lens y = 0),
            // both plus the offsets.
            var x = (index % _frame.Width) + _frame.OffsetX;
            var y = (_frame.OriginalLens ? index / _frame.Width : _frame.Height - (index / _frame.Width) - 1) + _frame.OffsetY;

            return new Pixel(x, y);
        }

        public virtual void ReceiveFrame(IFrame frame)
        {
            _frame = frame;
        }

        public virtual void ComputeFrame()
        {
            // This reads the frame stored by ReceiveFrame, so ReceiveFrame must be called first.
            // Frames without data are skipped and do not set the length.
            if (!Finding || !_frame.HasData)
                return;

            var dataLength = _frame.Data.Length;
            if (_currentDataLength == 0)
                _currentDataLength = dataLength;

            // A frame of a different length ends the search through Finish and is not handled. For
            // example, a frame of 307200 values arriving after frames of 786432 values ends the
            // run.
            if (dataLength != _currentDataLength)
            {
                Finish();
                return;
            }

            HandleNewFrame(_frame);
        }

        public int Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                ProgressChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public int MaxProgress
        {
            get { return _maxProgress; }
            set
            {
                _maxProgress = value;
                ProgressChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool Finding
        {
            get { return _finding; }
            private set
            {
                // Setting the same value is ignored. A second Start therefore neither registers
                // the finder twice nor zeroes Progress, and Stop on an idle finder does not
                // unregister it.
                if (_finding == value)
                    return;

                _finding = value;

                if (value)
                {
                    Progress = 0;
                    _mfc.AddFrameComputer(this);
                }
                else
                {
                    _mfc.RemoveFrameComputer(this);
                }
            }
        }

        public abstract string ProgressMessage { get; }
        public abstract void HandleNewFrame(IFrame frame);
        public FrameComputingPriority ComputingPriority => FrameComputingPriority.FRAME;

        public string UniqueKey { get; } = Guid.NewGuid().ToString();
    }
}
