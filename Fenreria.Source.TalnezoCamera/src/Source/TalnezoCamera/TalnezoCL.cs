/*
 * Describes the CL camera type and its fixed gain limits: low gain from 0.1 to 15 and high gain
 * from 0.1 to 10.
 */
using Fenreria.Interfaces.Talnezo;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.TalnezoCamera
{
	public class TalnezoCL : SingletonRefObject, ITalnezoCam
	{
        private ICoreLogicTrunk _xenTrunk;

		public TalnezoCL(ICoreLogicTrunk trunk)
		{
            _xenTrunk = trunk;
		}

	    public TalnezoCameraType CameraType => TalnezoCameraType.CL;

	    #region ITalnezoCam Members

        /// <summary>
        /// The limits are constants, so they never change at runtime and need no change
        /// notification.
        /// </summary>
        public double LowGainMin => 0.1;

        public double LowGainMax => 15d;

        public double HighGainMin => 0.1;

        public double HighGainMax => 10d;

	    #endregion
	}
}
