using Fenreria.Interfaces;

namespace Fenreria.UI.Client.Configuration
{
    /// <summary>
    /// How a data file is read or written: which frames (1-based, inclusive), every how many, whether the results
    /// and the setup go with them, and what becomes of the current source.
    /// </summary>
    public class DataPersistenceConfiguration
    {
        private DataPersistenceConfiguration()
        {
        }

        public bool IsLoad { get; private set; }

        public int FirstFrame { get; private set; }

        public int LastFrame { get; private set; }

        public int FrameInterval { get; private set; }

        public bool IncludeResults { get; private set; }

        /// <summary>
        /// Load: the file is played back through the file source rather than read into the buffer. Save: the setup
        /// is stored with the frames.
        /// </summary>
        public bool IncludeSetupOrPlayback { get; private set; }

        public bool DisconnectCurrentSource { get; set; }

        public bool StopCurrentSource { get; set; }

        public FrameDataType FrameSaveFormat { get; set; } = FrameDataType.Binary;

        /// <summary>
        /// The frames from the first to the last.
        /// </summary>
        public int NumberOfFrames => LastFrame - FirstFrame + 1;

        /// <summary>
        /// The frame buffer takes the number of frames loaded as its size.
        /// </summary>
        public bool ResizeBuffer { get; set; }

        /// <summary>
        /// The place in the frame buffer (from 1) where the first frame loaded goes.
        /// </summary>
        public int BufferStart { get; set; } = 1;

        public static DataPersistenceConfiguration ForLoad(int firstFrame, int lastFrame, int frameInterval, bool includeResults, bool playback) =>
            new DataPersistenceConfiguration
            {
                IsLoad = true,
                FirstFrame = firstFrame,
                LastFrame = lastFrame,
                FrameInterval = frameInterval,
                IncludeResults = includeResults,
                IncludeSetupOrPlayback = playback
            };

        public static DataPersistenceConfiguration ForSave(int frameCount, int frameInterval, bool includeResults, bool includeSetup) =>
            new DataPersistenceConfiguration
            {
                FirstFrame = 1,
                LastFrame = frameCount,
                FrameInterval = frameInterval,
                IncludeResults = includeResults,
                IncludeSetupOrPlayback = includeSetup
            };
    }

    /// <summary>
    /// What a data file holds, read from its header.
    /// </summary>
    public class DataFileDetails
    {
        public DataFileDetails(int numberOfFrames)
        {
            NumberOfFrames = numberOfFrames;
        }

        public int NumberOfFrames { get; }
    }
}
