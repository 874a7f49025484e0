/*
 * Gives automation control over a simulated beam source, active only while the selected data
 * source's name contains BeamMaker. The constructor resolves the source select connect interface,
 * registers a DataSourceChangeRouter and subscribes to its DSChanged event, then calls
 * EventRefresh with the router. Each data source change clears _bm and refetches it only for a
 * BeamMaker source. IsValid reflects whether _bm is set, and every other member does nothing or
 * returns 0 while it is not.
 */
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;

namespace Fenreria.Automation
{
    public class AutomationBeamMaker : SingletonRefObject, IABeamMaker
    {
        private readonly ISourceSelectConnect _ssc;
        /// <summary>
        /// Created with the object and registered once; the same router instance is passed to
        /// AddCallback and to EventRefresh.
        /// </summary>
        private readonly DataSourceChangeRouter _dsChangeRouter = new DataSourceChangeRouter();
        private IBeamMaker _bm;

        public AutomationBeamMaker(ISupportGetInterfaceX trunk)
        {
            var dstrunk = trunk.GetInterfaceX("DATA_SOURCE_TRUNK") as ISupportGetInterfaceX;
            if (dstrunk == null)//REQUIRED
            {
                throw new AutomationCoreCorruptionException("DATA_SOURCE_TRUNK");
            }

            _ssc = dstrunk.GetInterfaceX("SOURCE_SELECT_CONNECT") as ISourceSelectConnect;
            if (_ssc == null)//REQUIRED
            {
                throw new AutomationCoreCorruptionException("SOURCE_SELECT_CONNECT");
            }

            if (!_ssc.AddCallback(_dsChangeRouter))
            {
                throw new InvalidOperationException("AutomationBeamMaker is unable to register for Data Source Change events");
            }

            _dsChangeRouter.DSChanged += DataSourceChanged;
            _ssc.EventRefresh(_dsChangeRouter);
        }

        private void DataSourceChanged(Object sender)
        {
            // Cleared first so that switching away from a BeamMaker source leaves IsValid false.
            _bm = null;

            // A null DataSourceInfo makes the ?. expression null, which differs from true, so the
            // method returns with _bm still null.
            if (_ssc.DataSourceInfo?.DataSourceName.Contains("BeamMaker") != true) //Special case as is system config
            {
                return;
            }

            _bm = _ssc.RawDataSourceTrunk.GetInterfaceX("BEAMMAKER") as IBeamMaker;
        }

        public bool IsValid
        {
            get { return _bm != null; }
        }

        public void SimulateCamera(AutomationBeamMakerCameras cameraName)
        {        
            if(!IsValid)
            {
                return;
            }

            var raw = _ssc.RawDataSourceTrunk.GetInterfaceX("RAW_DATA_SOURCE") as IRawDataSource;
            var hermite = _ssc.RawDataSourceTrunk.GetInterfaceX("HERMITE") as IHermite;
            var noise = _ssc.RawDataSourceTrunk.GetInterfaceX("NOISE") as INoise;
            // Both camera cases build a 320 by 320 L16 frame format, register it with the raw
            // source through AddCustomFrameFormat, and only then select a format by name.
            IRawFrame frameFormat = new RawFrame(320, 320, DataEncoding.L16, 1, 1, BinType.None);

            switch (cameraName)
            {
                case AutomationBeamMakerCameras.PYROCAM_IV:
                    {
                        frameFormat.PixelScaleXum = 80;
                        frameFormat.PixelScaleYum = 80;
                        raw.AddCustomFrameFormat(frameFormat);
                        raw.SetFrameFormatByName("320X320:1s:16bpp");
                        _bm.BeamType = GeneratorType.Hermite;
                        hermite.MTerms = 0;
                        hermite.NTerms = 0;
                        noise.NoiseType = NoiseDistribution.None;
                        _bm.BeamIntensityScale = 0.95;
                    }
                    break;
                case AutomationBeamMakerCameras.NOISY_PYROCAM_IV:
                    {
                        // Replaces the frame built above with an identical one. This case differs
                        // from PYROCAM_IV only by also setting OffsetDC to 30.
                        frameFormat = new RawFrame(320, 320, DataEncoding.L16, 1, 1, BinType.None);
                        frameFormat.PixelScaleXum = 80.0;
                        frameFormat.PixelScaleYum = 80.0;
                        raw.AddCustomFrameFormat(frameFormat);
                        raw.SetFrameFormatByName("320X320:1s:16bpp");
                        _bm.BeamType = GeneratorType.Hermite;
                        hermite.MTerms = 0;
                        hermite.NTerms = 0;
                        noise.NoiseType = NoiseDistribution.None;
                        noise.OffsetDC = 30;
                        _bm.BeamIntensityScale = 0.95;
                    }
                    break;
                default:
                    // Any other enum value throws InvalidOperationException after the data source
                    // lookups have run but before anything is changed.
                    throw new InvalidOperationException(String.Format("Under developed camera type: {0}", cameraName));
            }
        }

        public double Width 
        {
            // Width, Height, Rotation and Intensity read 0 while no BeamMaker is present, and
            // their setters drop writes silently.
            get { return IsValid ? _bm.BeamWidthX : 0; }
            set { if (IsValid) _bm.BeamWidthX = value; }
        }

        public double Height
        {
            get { return IsValid ? _bm.BeamWidthY : 0; }
            set { if (IsValid) _bm.BeamWidthY = value; }
        }

        public double Rotation 
        {
            get { return IsValid ? _bm.BeamAngle : 0; }
            set { if (IsValid) _bm.BeamAngle = value; }
        }
        public double Intensity
        {
            get { return IsValid ? _bm.BeamIntensityScale : 0; }
            set { if (IsValid) _bm.BeamIntensityScale = value; }
        }
    }
}
