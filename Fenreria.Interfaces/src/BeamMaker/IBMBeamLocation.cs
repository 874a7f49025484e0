/*
 * Declares a settable location made of X and Y double coordinates.
 */
namespace Fenreria.Interfaces.BeamMaker
{
	public interface IBMBeamLocation
	{
		double XLoc
		{
			get;
			set;
		}

		double YLoc
		{
			get;
			set;
		}
	}
}
