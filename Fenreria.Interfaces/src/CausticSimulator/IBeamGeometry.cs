/*
 * Declares separate X and Y beam parameters: where along z each waist sits, its width, and the
 * divergence.
 */
namespace Fenreria.Interfaces.CausticSimulator
{
	public interface IBeamGeometry
	{
		double XWaistZLocation
		{
			get;
			set;
		}

		double XWaistWidth
		{
			get;
			set;
		}

		double XDivergence
		{
			get;
			set;
		}

		double YWaistZLocation
		{
			get;
			set;
		}

		double YWaistWidth
		{
			get;
			set;
		}

		double YDivergence
		{
			get;
			set;
		}
	}
}
