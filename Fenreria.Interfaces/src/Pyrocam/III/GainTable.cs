/*
 * Pairs a gain in dB with an offset, and sequential layout keeps the two ints in declared order
 * for native calls.
 */
using System.Runtime.InteropServices;

namespace Fenreria.Interfaces.Pyrocam.III
{
    [StructLayout(LayoutKind.Sequential)]
    public struct GainTable
    {
        public int Gain; // dB
        public int Offset; // offset

        public GainTable(int gain, int offset)
        {
            Gain = gain;
            Offset = offset;
        }
    }
}
