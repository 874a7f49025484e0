using Fenreria.Interfaces.RawDataSource;

namespace Fenreria.BeamGage
{
	/// <summary>
	/// Public enumeration for the various states of BeamGage
	/// </summary>
	public enum EnglishOnlyState
	{
		/// <summary>
		/// The trailing comma is allowed in C# and adds no member.
		/// </summary>
		ENGLISH_ONLY,
	}
}
