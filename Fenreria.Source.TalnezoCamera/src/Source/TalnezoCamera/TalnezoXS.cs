/*
 * Reports XS as its camera type with constant gain limits, low gain 0.1 to 15 and high gain 0.1 to
 * 2, narrower than TalnezoXEVA's.
 */
using Fenreria.Interfaces.Talnezo;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.TalnezoCamera
{
    public class TalnezoXS : SingletonRefObject, ITalnezoCam
    {
        ICoreLogicTrunk _xenTrunk;

        public TalnezoXS(ICoreLogicTrunk trunk)
        {
            _xenTrunk = trunk;
        }

        public TalnezoCameraType CameraType { get { return TalnezoCameraType.XS; } }

        public double LowGainMin { get { return 0.1; } }
        public double LowGainMax { get { return 15; } }
        public double HighGainMin { get { return 0.1; } }
        public double HighGainMax { get { return 2; } }
    }
}
