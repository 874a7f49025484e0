/*
 * Declares the contracts for 2D and 3D beam views and their pan, zoom, rotate and tilt controls.
 * Most come in pairs: one interface holds the settable state plus out-parameter range queries, and
 * a matching *Change interface holds [OneWay] notification methods named after that state. The 2D
 * and 3D displays also receive frames and persist through their base interfaces.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;
using System.Runtime.Remoting.Messaging;
using System.Windows.Media.Media3D;
using System.Windows.Media.Imaging;
using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Configuration;
using System.Threading.Tasks;

namespace Fenreria.Interfaces.BeamDisplay
{

    /// <summary>
    /// BeamDisplayDeprecated.ECenterTrackingToCrosshairTracking maps each of these four values onto
    /// CrosshairTracking.
    /// </summary>
    public enum ECenterTracking
    {
        DISABLED,
        MANUAL,
        PEAK,
        CENTROID,
    }

	public interface IBeamDisplay
	{
		Color[] Palette { get; set; }

		double MaxPaletteScale { get; set; }

		double MinPaletteScale { get; set; }

		Task<BitmapSource> GetImage();

		/// <summary>
		/// Each Range holds an integer Min and Max; the struct is declared in BeamDisplayStatics.
		/// </summary>
		List<Range> PaletteValues { get; }

		int GetPixelValue(int x, int y);

		void ScaleBy(double scale);
	}

	public interface IBeamDisplay2D : IBeamDisplay, IFrameComputer, IReceiveFrames, IServerChange, IUniqueKey, ISupportServerChange, IPersistent
	{
		bool ShowDisplayProfiles { get; set; }

		bool ShowReferenceProfiles { get; set; }
	}

	public interface IBeamDisplay2DChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void PaletteChanged(object sender);

		[OneWay]
		void ImageChanged(object sender);

		[OneWay]
		void ShowDisplayProfilesChanged(object sender);

		[OneWay]
		void ShowReferenceProfilesChanged(object sender);
	}

	/// <summary>
	/// Does not extend IBeamDisplay, so a 3D view offers no palette, image or pixel-value access
	/// through this contract.
	/// </summary>
	public interface IBeamDisplay3D : IFrameComputer, IReceiveFrames, IServerChange, IUniqueKey, ISupportServerChange, IPersistent
	{
		MeshGeometry3D Mesh { get; }

		int Resolution { get; set; }

		bool ShowBackplanes { get; set; }

		bool Show2DElements { get; set; }

		bool Active { get; set; }
	}

	public interface IBeamDisplay3DChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void ResolutionChanged(object sender);

		[OneWay]
		void MeshChanged(object sender);

		[OneWay]
		void ShowBackplanesChanged(object sender);

		[OneWay]
		void Show2DElementsChanged(object sender);
	}

	public interface IBeamDisplayExport
	{
		Task<System.Drawing.Image> ExportImage();

		System.Drawing.Imaging.ImageFormat FormatType { set; }

		System.Windows.Controls.Grid LayoutRoot { set; }
	}

	public interface IBeamDisplayExportChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void Get2DExportImage(object sender);

		[OneWay]
		void Get3DExportImage(object sender);
	}

	public interface IPan2D : ISupportServerChange
	{
		Point Translation { get; set; }
		/// <summary>
		/// Unlike the IPan3D range methods, these take integer input bounds, and the out min and
		/// max are produced from minIn and maxIn.
		/// </summary>
		void GetTranslationXRange(out double min, out double max, int minIn, int maxIn);
		void GetTranslationYRange(out double min, out double max, int minIn, int maxIn);
	}

	public interface IPan2DChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void TranslationChanged(object sender);

		/// <summary>
		/// Unlike the other *Change interfaces, this one also has properties. They are ordinary
		/// synchronous members, not [OneWay], so reading them waits for the implementer.
		/// </summary>
		Point MaxTranslation { get; }

		Point MinTranslation { get; }
	}

	public interface IPan3D : ISupportServerChange
	{
		Point3D Translation { get; set; }
		void GetTranslationXRange(out double min, out double max);
		void GetTranslationYRange(out double min, out double max);
		void GetTranslationZRange(out double min, out double max);
	}

	public interface IPan3DChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void TranslationChanged(object sender);
	}

	public interface IRotate3D : ISupportServerChange
	{
		double RotationAngle { get; set; }
		void GetRotationAngleRange(out double min, out double max);
	}

	public interface IRotate3DChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void RotationChanged(object sender);
	}

	/// <summary>
	/// Unlike IPan3D, IRotate3D and IZoom, this does not extend ISupportServerChange.
	/// </summary>
	public interface ITilt3D
	{
		Vector3D Tilt { get; set; }
		void GetTiltXRange(out double min, out double max);
		void GetTiltYRange(out double min, out double max);
		void GetTiltZRange(out double min, out double max);
	}

	public interface ITilt3DChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void TiltChanged(object sender);
	}

	public interface IZoom : ISupportServerChange
	{
		double Scale { get; set; }
		void GetScaleRange(out double min, out double max);
		void ZoomScaleBy(double delta);
	}

	public interface IZoomChange : IServerChange, IUniqueKey
	{
		[OneWay]
		void ScaleChanged(object sender);
	}
}
