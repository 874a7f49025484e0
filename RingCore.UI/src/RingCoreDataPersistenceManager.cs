/*
 * Loads a RingCore data file into the frame ring buffer, replacing the base class load routine.
 * The load first disconnects the current source if the queued configuration asks for it. It then
 * broadcasts the file's data state and loads the setup only for rcData files. Next it unlocks the
 * buffer slots about to be overwritten. Finally it reads each persisted frame into those slots,
 * wrapping at the end of the buffer and at the end of the file. The configuration queued by the
 * file handler is read once and cleared afterwards.
 */
using EvsaLix.Configuration;
using EvsaLix.UI;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Setup;
using Fenreria.UI.Client.Configuration;
using Fenreria.UI.Client.Controllers;
using System;
using System.Collections.Generic;

namespace RingCoreProfiler.UI;

public class RingCoreDataPersistenceManager : DataPersistenceManager
{
    public RingCoreDataPersistenceManager(
                                   IPersistenceFactory persistenceFactory,
                                   ISetupPersistenceManager setupPersistenceManager,
                                   IFrameCaptureController frameCaptureController,
                                   IPersistSettings persister,
                                   IDataSourceController dataSourceController,
                                   IStateBroadcaster stateBroadcaster,
                                   IUserInputProvider userInputProvider)
        : base(persistenceFactory, setupPersistenceManager, frameCaptureController, persister, dataSourceController, stateBroadcaster)
    {
    }

    protected override void LoadCore(string file, IProgressUpdater progressUpdater)
    {
        // The core DataPersistenceManager doesn't find the frame data we put with the new key for our ringcore setups, so we copy the code from the base class and add our frame
        // data added to the load through the new key.
        try
        { 
            using (_stateBroadcaster.NewLoadingContext())
            {
                // Disconnecting inside a loading context groups it with other loading-time state
                // changes. It happens only when the queued configuration requests it and a source
                // is connected.
                if (_configuration != null && _configuration.DisconnectCurrentSource && (_dataSourceController.CurrentDataSource != null))
                {
                    _dataSourceController.ConnectToDataSource(null);
                }
            }

            // The persister must point at the file before ReadData and ReadFrame, because both
            // read from whatever file was last set.
            Persister.Set(file);

            var dataState = new PersistentStateDictionary();
            if (Persister.ReadData(dataState) == PersisterStatus.GOOD)
            {
                _stateBroadcaster.LoadState(dataState, "Data");
            }

            // The extension is the text after the last dot. With no dot, LastIndexOf returns -1,
            // so the whole name is taken and the rcData test below fails.
            var extension = file.Substring(file.LastIndexOf('.') + 1);

            if (_configuration != null && _configuration.IncludeSetupOrPlayback)
            {
               if(string.Equals(extension, "rcData", StringComparison.OrdinalIgnoreCase))
                    SetupPersistenceManager.Load(file, progressUpdater);
            }

            // Without a configuration, loading starts at persisted frame 1 and fills the whole
            // current buffer.
            var frameStart = _configuration?.FirstFrame ?? 1;
            var numberToLoad = _configuration?.NumberOfFrames ?? FrameCaptureController.FrameBufferSize;

            // Resizing happens before the clamp below, so a resized buffer always fits the
            // requested count.
            if (_configuration != null && _configuration.ResizeBuffer)
            {
                FrameCaptureController.FrameBufferSize = numberToLoad;
            }

            // Example: a buffer of 10 with 25 frames requested and no resize loads only 10 frames.
            if (numberToLoad > FrameCaptureController.FrameBufferSize)
            {
                numberToLoad = FrameCaptureController.FrameBufferSize;
            }

            int bufferStart = _configuration?.BufferStart ?? 1;

            // Clear anything that might have been in the buffer.
            IList<int> locked = this.FrameCaptureController.LockedFrames;
            // Slots are 1-based and wrap: with a buffer of 5, a start of 4 and 3 frames, the loop
            // unlocks slots 4, 5 and then 1. At slot 5, index becomes 0 and the increment turns it
            // into 1.
            int index = bufferStart;
            for (int i = 0; i < numberToLoad; i++)
            {
                if (locked.Contains(index))
                {
                    FrameCaptureController.UnlockFrame(index);
                }

                if (index == FrameCaptureController.FrameBufferSize)
                {
                    index = 0;
                }

                ++index;
            }

            // A count of zero or less skips the loop entirely, so no progress is reported.
            if (numberToLoad > 0)
            {
                using (_stateBroadcaster.NewLoadingContext())
                {
                    progressUpdater.ProgressMessage = SPResource.LoadingDataFramesMessage;
                    progressUpdater.Indeterminate = false;
                    var loadIndex = bufferStart;
                    var frameIndex = frameStart;

                    for (int i = 0; i < numberToLoad; ++i)
                    {
                        // The buffer slot is fetched first and then overwritten with the persisted
                        // frame's state. Its SequenceID is set to the file frame number, so frames
                        // keep their file numbering.
                        var frame = FrameCaptureController.GetFrameFromBufferForLoad(loadIndex);
                        var frameData = new PersistentStateDictionary();
                        // load frame data from the specified frame.
                        Persister.ReadFrame((ulong)frameIndex, frameData);
                        // copy the state from that frame to the frame in the buffer
                        frame.SetState(frameData);
                        // Change the ID to the ID of the frame that was loaded.
                        ((IRawFrame)frame).SequenceID = (ulong)frameIndex;

                        if (loadIndex == FrameCaptureController.FrameBufferSize)
                        {
                            loadIndex = 0;
                        }

                        // File frames wrap the same way as buffer slots: after the last persisted
                        // frame, reading continues from frame 1.
                        if (frameIndex == (int)Persister.NumFramesPersisted)
                        {
                            frameIndex = 0;
                        }

                        // Progress rises linearly to 1.0 on the final frame. For example, with 4
                        // frames it reports 0.25, 0.5, 0.75 and 1.0.
                        progressUpdater.Progress = (i + 1) / (double)numberToLoad;

                        ++loadIndex;
                        ++frameIndex;
                    }
                }
            }
        }
        finally
        {
            // Clearing the configuration in finally makes each queued configuration apply to a
            // single load, even one that throws.
            _configuration = null;
        }
    }
}
