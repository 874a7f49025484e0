/*
 * Builds a histogram from a frame or from lines, read through an integer indexer; offset, minimum,
 * sample size, resolution and count are read-only, and only bins per bucket can be set.
 */
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Interfaces.DataSource
{
    public interface IHistogram
    {
        void Set(IFrame f);
        void InitForLines(IFrame f);
        void Set(ILineCollection lines);

        int Offset { get; }
        int MinValue { get; }
        int SampleSize { get; }
        int BinsPerBucket { get; set; }
        int Resolution { get; }
        int Count { get; }

        int this[int key] { get; }
    }
}
