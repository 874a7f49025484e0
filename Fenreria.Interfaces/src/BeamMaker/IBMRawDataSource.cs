/*
 * Adds a video trigger check to a raw data source, taking the frame by ref so it can be replaced.
 */
using Fenreria.Interfaces.RawDataSource;
using Fenreria.TreePattern.Interfaces;
namespace Fenreria.Interfaces.BeamMaker
{
    public interface IBMRawDataSource : IRawDataSource, ISupportServerChange
    {
        void CheckVideoTrigger(ref IRawFrame rawFrame);
    }
}
