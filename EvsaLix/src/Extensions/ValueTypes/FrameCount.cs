using System;

namespace EvsaLix.Extensions.ValueTypes
{
    /// <summary>
    /// A number of frames to capture, sum or average; Infinite stands for no limit, which a capture
    /// keeps as 0 frames to process.
    /// </summary>
    [Serializable]
    public readonly struct FrameCount
    {
        public static readonly FrameCount Infinite = new FrameCount(0, true);

        public FrameCount(int value)
            : this(value, false)
        {
        }

        private FrameCount(int value, bool isInfinite)
        {
            Value = value;
            IsInfinite = isInfinite;
        }

        public int Value { get; }

        public bool IsInfinite { get; }
    }
}
