/*
 * Copies frames delivered by the Vimba frame acquisition into memory-mapped shared frame buffers
 * and stamps each with capture metadata. SetSharedBuffers must run before Start: it maps each
 * shared frame to a write pointer and allocates one managed byte block per frame, and Start hands
 * those blocks to the acquisition. Read takes the first dequeued block, copies it into the
 * caller's frame and adds trigger, power meter and data-source metadata. It then requeues the
 * block so the acquisition can reuse it. A black-level change while running makes the next Read
 * discard one frame and refresh the stamped black level.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Fenreria.Interfaces;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.Vimba;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;


namespace Fenreria.Source.Vimba
{
    public class VimbaRawCapture : IRawCapture
    {
        private readonly ICoreLogicTrunk _vimbaTrunk;
        private IVimbaEGB _egb;
        private IVimbaRawDataSource _rds;
        /// <summary>
        /// Maps each shared frame to its mapped write pointer; CopyFrame looks frames up here, so a
        /// frame not passed to SetSharedBuffers makes the copy fail.
        /// </summary>
        private Dictionary<IRawFrame, IntPtr> _rawFrameToBufferDictIndex;
        /// <summary>
        /// Managed blocks of _buffSize bytes handed to the acquisition in Start and received and
        /// requeued by Read.
        /// </summary>
        private List<Byte[]> _frames;

        /// <summary>
        /// Incremented in CopyFrame after each copy and never reset by Start or Stop.
        /// </summary>
        private ulong _sequenceId = 1;
        private readonly HiPerfTimer _highPerfTimerObj = new HiPerfTimer();
        private IRawFrame[] _sharedBuffers;
        private long _buffSize = 0;
        private DateTime _baseTime;
        private IVimbaFrameAcquisition _frameAcquistion = null;
        /// <summary>
        /// Set by the black-level callback only while running, and cleared by the next Read, which
        /// then discards its frame.
        /// </summary>
        private bool _waitForBlackLevelUpdate = false;
        /// <summary>
        /// Black level stamped onto frames; refreshed at construction, at Start and after a
        /// discarded frame, not at the moment of the change.
        /// </summary>
        private int _blackLevelStamp;
        private bool _running = false;



        public VimbaRawCapture(ICoreLogicTrunk trunk)
        {
            _vimbaTrunk = trunk;
            _frameAcquistion = trunk.GetInterfaceX(VimbaInterfaces.ACQUISITION.ToString()) as IVimbaFrameAcquisition;
            _egb = _vimbaTrunk.GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.EGB.ToString()) as IVimbaEGB;
            _rds = _vimbaTrunk.GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.RawDataSource.ToString()) as IVimbaRawDataSource;
            _blackLevelStamp = _egb.Blacklevel;
            EGBRouter routerEGb = new EGBRouter("VimbaRawCapture");
            _egb.AddCallback(routerEGb);
            // The callback only raises a flag; the new black level is read later in Read.
            routerEGb.BlacklevelChange += (sender) =>
            {
                if (_running)
                {
                    _waitForBlackLevelUpdate = true;
                }
            };
        }

        #region IRawCapture Implementation

        /// <summary>
        /// Called by Vimba Source iface implemention 
        /// </summary>
        /// <param name="sharedBuffers"></param>
        public void SetSharedBuffers(IRawFrame[] sharedBuffers)
        {
            _sharedBuffers = sharedBuffers;
            // Example: FrameIntSize 1000 and ExtraBufferBytes 16 give 1000 * 4 + 16 + 4 = 4020
            // bytes. The sizes come from the first frame and are used for every block.
            _buffSize = (_sharedBuffers[0].FrameIntSize * 4) + _sharedBuffers[0].ExtraBufferBytes + 4;
            _rawFrameToBufferDictIndex = new Dictionary<IRawFrame, IntPtr>();
            _frames = new List<byte[]>();
            int index = 0;
            lock (_sharedBuffers)
            {
                foreach (IRawFrame frame in _sharedBuffers)
                {
                    var pointer = MemoryMap.GetMemoryPointer(frame,FileMapAccessType.Write);
                    byte[] block = new byte[_buffSize];
                    _frames.Add(block);
                     index++;
                    // A frame listed twice throws after its block was already added to _frames,
                    // leaving both collections partly filled.
                    if (_rawFrameToBufferDictIndex.ContainsKey(frame))
                    {
                        throw new InvalidOperationException("Shouldn't have tried to queue the same buffer twice");
                    }

                    _rawFrameToBufferDictIndex.Add(frame, pointer);
                }
            }

        }

        public uint MinBuffersRequired { get { return (uint)_frameAcquistion.MinimumBuffers; } }

        public void UnlockBuffer(uint bufferIndex)
        {
          //not used
        }

        public bool Read(ref IRawFrame rawFrame)
        {
            // Returns false unless the acquisition reports running and Start has been called on
            // this object.
            if (!_frameAcquistion.IsRunning || !_running)
            {
                return false;
            }
            byte[] frame = _frameAcquistion.FirstDequedFrame;
            // A null caller frame or no dequeued block returns false without copying.
            if (rawFrame == null || frame == null)
            {
                return false;
            }

            if (_waitForBlackLevelUpdate) 
            {

                // The block goes back to the acquisition unread, so the frame captured around the
                // black-level change is dropped.
                _frameAcquistion.QueueFrame(frame);
                _waitForBlackLevelUpdate = false;  
                _blackLevelStamp = _egb.Blacklevel;
                return false;
            }

            // Trigger, power meter and metadata steps run even if the copy failed; the block is
            // requeued either way and only the copy result is returned.
            bool copiedOk = CopyFrame(frame, rawFrame);
            _rds?.CheckVideoTrigger(ref rawFrame);
            _rds?.CheckPowerMeter(ref rawFrame);
            IFrameMetadata frameMetadata = rawFrame as IFrameMetadata;
            if (frameMetadata != null && _rds.DataSourceInfo != null)
            {
                frameMetadata.SetMetadata<string>(FrameMetadataKeys.DataSource, _rds.DataSourceInfo.ModelNumber);
                frameMetadata.SetMetadata<string>(FrameMetadataKeys.DataSourceSerialNumber, _rds.DataSourceInfo.SerialNumber);
            }
           
            _frameAcquistion.QueueFrame(frame);
            return copiedOk;
        }

        /// <summary>
        /// Iface implemtation <see cref="IRawCapture.Start"/>
        /// </summary>
        public void Start()
        {
            if (_running)
                return;

            _blackLevelStamp = _egb.Blacklevel;
            // _frames must already be filled by SetSharedBuffers.
            _frameAcquistion.Start(_frames);
            // Frame timestamps are _baseTime plus the timer's elapsed time, so both are reset
            // together here.
            _baseTime = DateTime.Now;
            _highPerfTimerObj.Start();

            _running = true;
        }
        /// <summary>
        /// Iface implemtation <see cref="IRawCapture.Stop"/>
        /// </summary>
        public void Stop()
        {
            if (!_running)
                return;

            _frameAcquistion.Stop();

            _highPerfTimerObj.Stop();
            _running = false;

        }

        #endregion //  IRawCapture Implementation

        private bool CopyFrame(Byte[] data, IRawFrame rawFrame)
        {
            try
            {
                // Copies the whole _buffSize bytes from the block into the frame's mapped memory.
                Marshal.Copy(data, 0, _rawFrameToBufferDictIndex[rawFrame], (int)_buffSize);

                rawFrame.SequenceID = _sequenceId++;
                // Elapsed times 1000, rounded to whole milliseconds: 1.2346 becomes 1234.6 + 0.5,
                // truncated to 1235 ms after _baseTime.
                rawFrame.TimeStamp = _baseTime.Add(new TimeSpan(0, 0, 0, 0,
                           (int)((_highPerfTimerObj.Elapsed * 1000) + .5f)));
                rawFrame.ExposureStamp = _egb.Exposure;
                rawFrame.GainStamp = _egb.Gain;
                rawFrame.BlacklevelStamp = _blackLevelStamp;
                rawFrame.Lens = _rds.Lens;
                rawFrame.Gamma = _rds.Gamma;
                // Both pixel scales take the X scale of the current format.
                rawFrame.PixelScaleXum = rawFrame.PixelScaleYum = (_rds.CurrentFrameFormat as VimbaRawFrame).PixelScaleXum;
                rawFrame.BitEncoding = (_rds.CurrentFrameFormat as VimbaRawFrame).BitEncoding;
            }
            catch
            {
                // Any exception, such as a missing dictionary entry or a CurrentFrameFormat that
                // is not a VimbaRawFrame, becomes false; fields set before the failure keep their
                // new values.
                return false;
            }

            return true;
        }
    }
}
