namespace Fenreria.Automation
{
	#region AApertureShape
	/// <summary>
	/// Aperture shapes that can be used with Manual Aperture objects
	/// </summary>
	public enum AApertureShape
	{
		/// <summary>
		/// With Ellipse, Width and Height are twice the major and minor radii. For example, Width
		/// 100 means a major radius of 50.
		/// </summary>
		Rectangle,
		Ellipse
	}
	#endregion

	#region IAManualAperture
	/// <summary>
	/// Interface for Manual Aperture objects
	/// </summary>
	public interface IAManualAperture
	{
		/// <summary>
		/// Get or set if the manual aperture is enabled.
		/// </summary>
		bool IsEnabled { get; set; }

		/// <summary>
		/// Get or set the shape of the manual aperture
		/// </summary>
		AApertureShape Shape { get; set; }

		/// <summary>
		/// Get or set the x coordinate of the center of the aperture.
		/// </summary>
		int CenterX { get; set; }

		/// <summary>
		/// Get or set the y coordinate of the center of the aperture.
		/// </summary>
		int CenterY { get; set; }

		/// <summary>
		/// Get or set the width of the aperture
		/// If the shape is Rectangle, this is the actual width of the shape
		/// If the shape is Ellipse, this is equal to Width = 2 * MajorRadius
		/// </summary>
		int Width { get; set; }

		/// <summary>
		/// Get or set the height of the aperture
		/// If the shape is Rectangle, this is the actual height of the shape
		/// If the shape is Ellipse, this is equal to Height = 2 * MinorRadius
		/// </summary>
		int Height { get; set; }

		/// <summary>
		/// Get or set the rotation of the aperture
		/// </summary>
		double Rotation { get; set; }

		/// <summary>
		/// Returns the aperture mask
		/// </summary>
		bool[] ApertureMask { get; }
	}
	#endregion
}
