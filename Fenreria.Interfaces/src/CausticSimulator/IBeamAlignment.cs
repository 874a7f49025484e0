/*
 * Declares settable beam slopes DxDz and DyDz plus a beam angle, all doubles.
 */
namespace Fenreria.Interfaces.CausticSimulator
{
	public interface IBeamAlignment
	{
		double DxDz
		{
			get;
			set;
		}

		double DyDz
		{
			get;
			set;
		}

		double BeamAngle
		{
			get;
			set;
		}
	}
}
