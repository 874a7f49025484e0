/*
 * Frame buffer contract: turns raw frames into stored frames, sizes and preallocates from a raw
 * frame format, keeps special frames such as ultracal, reference and gain correction, and handles
 * per-frame comments and write protection.
 */
using EvsaLix.Configuration;
using Fenreria.TreePattern.Interfaces;
using System.Collections.Generic;


namespace Fenreria.Interfaces.DataSource
{
    public interface IFrameBuffer : ISupportServerChange
    {
        /// <summary>
        /// Looks up by raw frame, while the overload below looks up by frame number.
        /// </summary>
        IFrame GetFrame(IRawFrame frame);
        /// <summary>
        /// Special frames are read by name string, matching GetSpecialFrameList, but set by the
        /// SpecialFrame enum.
        /// </summary>
        IFrame GetSpecialFrame(string name);
        ulong FrameSize(IRawFrameFormat frame);
        void PreAllocate(IRawFrame frame);
        IFrame LastDistributedFrame { get; }
        IFrame GetFrame(int frameNum);
        void SetSpecialFrame(SpecialFrame frameType, IFrame frame);
        ulong MaxFrames(IRawFrameFormat frameFormat);
        int NumFrames { get; set; }
        bool CommentOn { get; set; }
        string Comment { get; }
        void CommentFrame(string comment);
        void CommentAll();
        List<string> GetSpecialFrameList();
        bool WriteProtectOn { get; set; }
        bool WriteProtectAllOn { get; set; }
        List<int> WriteProtectList { get; set; }
        /// <summary>
        /// Write-only switch, separate from WriteProtectOn and WriteProtectAllOn, which can also be
        /// read.
        /// </summary>
        bool WriteProtect { set; }
        int CurrentFrameNum { get; }
        /// <summary>
        /// Releases write protection for one slot number.
        /// </summary>
        void ReleaseWriteProtect(int slot);
    }
}
