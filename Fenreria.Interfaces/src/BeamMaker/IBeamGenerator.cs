using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.BeamMaker
{
    /// <summary>
    /// A Interface representing a Beam generator (like Laguerre Generator, etc.)
    /// </summary>
    public interface IBeamGenerator
    {
        /// <summary>
        /// The frame is passed by ref, so an implementation may replace the caller's frame
        /// instance.
        /// </summary>
        void ClearFrame(ref IRawFrame frame);
        /// <summary>
        /// Layers are summed into the frame using state held by the given trunk.
        /// </summary>
        void SumBeamLayers(ICoreLogicTrunk trunk, ref IRawFrame frame);
        void GenerateFrame(ref IRawFrame frame);
    }
}
