/*
 * Reports XEVA as its camera type with constant gain limits, low gain 0.1 to 100 and high gain 0.1
 * to 5, the same on every read.
 */
using Fenreria.Interfaces.Talnezo;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.TalnezoCamera
{
    public class TalnezoXEVA : SingletonRefObject, ITalnezoCam
    {
        ICoreLogicTrunk _xenTrunk;

        public TalnezoXEVA(ICoreLogicTrunk trunk)
        {
            _xenTrunk = trunk;
        }

        public TalnezoCameraType CameraType { get { return TalnezoCameraType.XEVA; } }

        public double LowGainMin { get { return 0.1; } }
        public double LowGainMax { get { return 100; } }
        public double HighGainMin { get { return 0.1; } }
        public double HighGainMax { get { return 5; } }
    }
}
