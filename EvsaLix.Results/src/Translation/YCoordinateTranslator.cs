/*
 * Converts y coordinates in both directions relative to a movable origin by mirroring the value
 * about the origin around the inherited length conversion. Overloads without an explicit origin
 * use the stored OriginCenterY, which starts at 0 and changes only through ChangeOrigin. Settings
 * they are not given come from the inherited properties.
 */
namespace EvsaLix.Results.Translation
{
	public class YCoordinateTranslator : LengthTranslator, IYCoordTranslator
	{
		public double OriginCenterY { get; private set; }

		public YCoordinateTranslator(TranslationSettings translationSettings) : base(translationSettings) { }

		/// <summary>
		/// The base result is subtracted from the origin, so with origin 100 and a base result of
		/// 30 this returns 70.
		/// </summary>
		public double TranslateToBase(double value, double originCenterY,
			LengthUnits? lengthUnits = null, double? pixelPitch = null, double? opticalScaleMultiplier = null) => originCenterY - base.TranslateToBase(value, lengthUnits ?? LengthUnits, pixelPitch, opticalScaleMultiplier);

		/// <summary>
		/// The value is subtracted from the origin before conversion, so origin 100 and value 30
		/// pass 70 to the base. Values above the origin pass negative numbers.
		/// </summary>
		public double Translate(double value, double originCenterY,
			LengthUnits? lengthUnits = null, double? pixelPitch = null, double? opticalScaleMultiplier = null) => base.Translate(originCenterY - value, lengthUnits ?? LengthUnits, pixelPitch, opticalScaleMultiplier);

		public override double Translate(double value, double opticalScaleMultiplier) => Translate(value, LengthUnits, PixelPitch, opticalScaleMultiplier);

		public override double Translate(double value, LengthUnits lengthUnits, double? pixelPitch = null, double? opticalScaleMultiplier = null) => Translate(value, OriginCenterY, lengthUnits, pixelPitch, opticalScaleMultiplier);

		public override double TranslateToBase(double value, double opticalScaleMultiplier) => TranslateToBase(value, LengthUnits, PixelPitch, opticalScaleMultiplier);

		public override double TranslateToBase(double value, LengthUnits lengthUnits, double? pixelPitch = null, double? opticalScaleMultiplier = null) => TranslateToBase(value, OriginCenterY, lengthUnits, pixelPitch, opticalScaleMultiplier);

		public override double Translate(double value) => Translate(value, LengthUnits, PixelPitch, OpticalScaleMultiplier);

		public override double TranslateToBase(double value) => TranslateToBase(value, LengthUnits, PixelPitch, OpticalScaleMultiplier);

		/// <summary>
		/// This affects only later calls that omit the origin.
		/// </summary>
		public void ChangeOrigin(double centerY)
		{
			OriginCenterY = centerY;
		}
	}
}
