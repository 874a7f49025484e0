namespace Fenreria.Automation
{
	#region IAAutoAperture
	/// <summary>
	/// Interface for the Auto aperture object
	/// </summary>
	public interface IAAutoAperture
	{
		/// <summary>
		/// Get or set if the auto aperture is on.
		/// </summary>
		bool Enabled { get; set; }

		/// <summary>
		/// Get the center x coordinate
		/// </summary>
		int CenterX { get; }

		/// <summary>
		/// Get the center y coorindate
		/// </summary>
		int CenterY { get; }

		/// <summary>
		/// Get the width of the aperture
		/// </summary>
		int Major { get; }

		/// <summary>
		/// Get the height of the aperture
		/// </summary>
		int Minor { get; }

		/// <summary>
		/// Get the rotation of the aperture
		/// </summary>
		double Rotation { get; }

		/// <summary>
		/// Returns the aperture mask
		/// </summary>
		bool[] ApertureMask { get; }
	}
	#endregion
}
