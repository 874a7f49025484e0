/*
 * Converts x coordinates in both directions relative to a movable origin by adding an origin shift
 * to the inherited length conversion. Overloads without an explicit origin use the stored
 * OriginCenterX, which starts at 0 and changes only through ChangeOrigin. Settings they are not
 * given come from the inherited properties.
 */
namespace EvsaLix.Results.Translation
{
	public class XCoordinateTranslator : LengthTranslator, IXCoordTranslator
	{
		public double OriginCenterX { get; private set; }

		public XCoordinateTranslator(TranslationSettings translationSettings) : base(translationSettings) { }

		/// <summary>
		/// The base conversion runs first and the origin is added afterwards, so with origin 100
		/// and a base result of 5 this returns 105.
		/// </summary>
		public double TranslateToBase(double value, double originCenterX,
			LengthUnits? lengthUnits = null, double? pixelPitch = null, double? opticalScaleMultiplier = null) => base.TranslateToBase(value, lengthUnits ?? LengthUnits, pixelPitch, opticalScaleMultiplier) + originCenterX;

		/// <summary>
		/// This reverses the order above: the origin is subtracted before conversion, so origin 100
		/// and value 150 pass 50 to the base.
		/// </summary>
		public double Translate(double value, double originCenterX,
			LengthUnits? lengthUnits = null, double? pixelPitch = null, double? opticalScaleMultiplier = null) => base.Translate(value - originCenterX, lengthUnits ?? LengthUnits, pixelPitch, opticalScaleMultiplier);

		public override double Translate(double value, double opticalScaleMultiplier) => Translate(value, LengthUnits, PixelPitch, opticalScaleMultiplier);

		public override double Translate(double value, LengthUnits lengthUnits, double? pixelPitch = null, double? opticalScaleMultiplier = null) => Translate(value, OriginCenterX, lengthUnits, pixelPitch, opticalScaleMultiplier);

		public override double TranslateToBase(double value, double opticalScaleMultiplier) => TranslateToBase(value, LengthUnits, PixelPitch, opticalScaleMultiplier);

		public override double TranslateToBase(double value, LengthUnits lengthUnits, double? pixelPitch = null, double? opticalScaleMultiplier = null) => TranslateToBase(value, OriginCenterX, lengthUnits, pixelPitch, opticalScaleMultiplier);

		public override double Translate(double value) => Translate(value, LengthUnits, PixelPitch, OpticalScaleMultiplier);

		public override double TranslateToBase(double value) => TranslateToBase(value, LengthUnits, PixelPitch, OpticalScaleMultiplier);

		/// <summary>
		/// This affects only later calls that omit the origin.
		/// </summary>
		public void ChangeOrigin(double centerX)
		{
			OriginCenterX = centerX;
		}
	}
}
