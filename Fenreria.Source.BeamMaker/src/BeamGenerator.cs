/*
 * Renders simulated beam images into camera frames. Each BeamLayer subclass evaluates a complex
 * field at every pixel through an affine pixel-to-beam transform, caches it and normalizes it by
 * its peak. BeamGenerator.SumBeamLayers keeps one layer per configured beam and adds the layers'
 * complex values per pixel. It stores the magnitude scaled to 2^BitsPerPixel counts and derives
 * the shift and saturation limit for the frame's encoding. GenerateFrame then adds a DC offset and
 * Gaussian noise from NoiseGenerator, shifts and clamps each value and writes it into frame
 * memory, so it relies on state left by an earlier SumBeamLayers call. TMatrix, ComplexPhase and
 * GaussPolynomials supply the math.
 */
using System.Collections.Generic;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using System;

namespace Fenreria.Source.BeamMaker
{
    /// <summary>
    /// Holds the summed beam image between calls. SumBeamLayers fills _generatedBeam and the
    /// encoding parameters and GenerateFrame reads them, so SumBeamLayers must have run on a frame
    /// of the same size and encoding before GenerateFrame.
    /// </summary>
    public class BeamGenerator : IBeamGenerator
    {
        /// <summary>
        /// Fetched from the trunk on the first SumBeamLayers call and kept afterwards;
        /// GenerateFrame does nothing while it is still null.
        /// </summary>
        private IBeamMaker _beamMaker;
        private string _lastBSettings;  
        /// <summary>
        /// Summed beam magnitudes in digital counts, indexed [row, column]; reallocated only when
        /// width or height changes.
        /// </summary>
        private double[,] _generatedBeam;
        /// <summary>
        /// One entry per entry of _beamMaker.Beams, at the same index; unknown generator types hold
        /// null and are skipped when summing.
        /// </summary>
        private List<BeamLayer> _beamLayers = new List<BeamLayer>();
        private NoiseGenerator _noiseGenerator = new NoiseGenerator();

        private double _digitalRange;
        /// <summary>
        /// The _last values start at zero, so the first call with a non-empty frame always takes
        /// the rebuild and allocation branches. _saturationThresh is the clamp limit GenerateFrame
        /// reads.
        /// </summary>
        private int _lastWidth, _lastHeight, _lastBitsPerPixel, _shift, _satAdjust, _saturationThresh;

        /// <summary>
        /// Returns how many bits a pixel value is moved for the given encoding; for example
        /// ColorMono10 gives 6, so a 10-bit value fills the top 10 bits of a 16-bit word. Encodings
        /// not listed fall through to 0.
        /// </summary>
        private int ComputeShift(DataEncoding dataEncoding)
        {
            switch (dataEncoding)
            {
                case DataEncoding.L16_12:
                case DataEncoding.L16:
                case DataEncoding.L8:
                case DataEncoding.TopHatRat1:
                case DataEncoding.TopHatRat2:
                case DataEncoding.TopHatRat3:
                    return 0;

                case DataEncoding.Color15:
                    return 8;

                case DataEncoding.ColorMono10:
                    return 6;

                case DataEncoding.ColorMono12:
                    return 4;

                case DataEncoding.ColorMono14:
                    return 2;

                // The three signed encodings all return 1, but GenerateFrame uses it differently
                // for each: as a left shift, a right shift, or a divisor of _shift * 2.
                case DataEncoding.Signed16Bit21:
                    return 1;

                case DataEncoding.Signed16Bit31:
                    return 1;
                case DataEncoding.Signed16Bit20:
                    return 1;
            }
            return 0;
        }

        /// <summary>
        /// Zeros the first FrameIntSize ints of frame.Data by walking a pinned pointer; the count
        /// comes from FrameIntSize rather than from the array length, so the two must agree.
        /// </summary>
        public virtual unsafe void ClearFrame(ref IRawFrame frame)
        {
            int intBytes = frame.FrameIntSize;
            int* ptrNow;
            int[] data = frame.Data;

            // fixed pins the array so the garbage collector cannot move it while the raw pointer
            // is in use.
            fixed (int* firstElement = data)
            {
                ptrNow = firstElement;
                for (int i = 0; i < intBytes; i++)
                {
                    *ptrNow = (int)0;
                    ptrNow++;
                }
            }

        }

        /// <summary>
        /// Builds the noiseless beam image for rawFrame. It refreshes the noise settings, makes
        /// sure each configured beam has a matching layer and lets every layer rebuild its cached
        /// field if needed. It then sums the layers per pixel, stores the magnitude and scales it
        /// to the frame's digital range, and sets the shift and saturation limit for GenerateFrame.
        /// </summary>
        public void SumBeamLayers(Fenreria.TreePattern.Interfaces.ICoreLogicTrunk trunk, ref IRawFrame rawFrame)
        {
            // Runs first on every call so the noise offset and the frame's BlacklevelStamp track
            // the current noise settings and bit depth.
            _noiseGenerator.Setup(trunk, ref rawFrame);

            if (_beamMaker == null)
            {
                _beamMaker = trunk.GetInterfaceX(BeamMakerInterfaces.BEAMMAKER.ToString()) as IBeamMaker;
            }
          
            var h = rawFrame.Height;
            var w = rawFrame.Width;

            // A new frame size or bit depth discards all layers and creates fresh ones. A fresh
            // layer has no buffer or transform, which forces its BuildBeam to reallocate at the
            // new size; BeamLayer never compares frame dimensions itself.
            if (h != _lastHeight || w != _lastWidth || rawFrame.BitsPerPixel != _lastBitsPerPixel)
            {
                _beamLayers.Clear();
                for (int i = 0; i < _beamMaker.Beams.Count; i++)
                {
                    switch (_beamMaker.Beams[i])
                    {
                        case GeneratorType.Hermite:
                            _beamLayers.Add(new HermiteGenerator());
                            break;

                        case GeneratorType.Laguerre:
                            _beamLayers.Add(new LaguerreGenerator());
                            break;

                        case GeneratorType.Donut:
                            _beamLayers.Add(new DonutGenerator());
                            break;

                        case GeneratorType.Caustic:
                            _beamLayers.Add(new CausticGenerator());
                            break;

                        // Keeps indices aligned with Beams so that entry i always belongs to beam
                        // i.
                        default:
                            _beamLayers.Add(null);
                            break;
                    }
                }
            }

            // Walks the list built above and indexes Beams by the same position. Between rebuilds
            // each slot is checked and replaced when the beam type at that index has changed.
            for (int i = 0; i < _beamLayers.Count; i++)
            {
                if (_beamMaker.Beams[i] == GeneratorType.Hermite)
                {
                    // Replacing the object gives the layer an empty cache, so it computes its
                    // field from scratch in this BuildBeam.
                    if (!(_beamLayers[i] is HermiteGenerator))
                    {
                        _beamLayers[i] = new HermiteGenerator();
                    }
                    (_beamLayers[i] as HermiteGenerator).BuildBeam(_beamMaker.GetBeamSetting(i), ref rawFrame, _beamMaker.GetBeamShapeSetting(i) as HermiteStruct);
                }
                else if (_beamMaker.Beams[i] == GeneratorType.Laguerre)
                {
                    if (!(_beamLayers[i] is LaguerreGenerator))
                    {
                        _beamLayers[i] = new LaguerreGenerator();
                    }
                    (_beamLayers[i] as LaguerreGenerator).BuildBeam(_beamMaker.GetBeamSetting(i), ref rawFrame, _beamMaker.GetBeamShapeSetting(i) as LaguerreStruct);
                }
                else if (_beamMaker.Beams[i] == GeneratorType.Donut)
                {
                    if (!(_beamLayers[i] is DonutGenerator))
                    {
                        _beamLayers[i] = new DonutGenerator();
                    }
                    (_beamLayers[i] as DonutGenerator).BuildBeam(_beamMaker.GetBeamSetting(i), ref rawFrame, _beamMaker.GetBeamShapeSetting(i) as DonutStruct);
                }
                else if (_beamMaker.Beams[i] == GeneratorType.Caustic)
                {
                    // Caustic layers take no shape settings and use the base BuildBeam directly;
                    // their output ignores the phase setting.
                    if (!(_beamLayers[i] is CausticGenerator))
                    {
                        _beamLayers[i] = new CausticGenerator();
                    }
                    (_beamLayers[i] as CausticGenerator).BuildBeam(_beamMaker.GetBeamSetting(i), ref rawFrame);
                }
                else
                {
                    // A type without a generator clears the slot, and the summing loop skips null
                    // entries.
                    _beamLayers[i] = null;
                }
            }
            // The image is sized [height, width] and reused across calls with the same geometry;
            // every element is overwritten below, so it needs no clearing.
            if (w != _lastWidth || h != _lastHeight)
            {
                _generatedBeam = new double[h, w];
            }
           
            _lastBitsPerPixel = rawFrame.BitsPerPixel;

            // With _satAdjust of 1 the limit sits one count below the full range: 8 bits gives 256
            // - 1 = 255, and ColorMono12 at 12 bits gives (4096 - 1) << 4 = 65520.
            _satAdjust = 1;
            _shift = ComputeShift(rawFrame.BitEncoding);
            // 2 to the power of BitsPerPixel, e.g. 256 for 8 bits; used both as the saturation
            // base and as the scale from unit beam magnitude to counts.
            _digitalRange = Math.Pow(2.0, rawFrame.BitsPerPixel);

            // Encodings not listed leave _saturationThresh at its previous value.
            switch (rawFrame.BitEncoding)
            {
                case DataEncoding.Signed16Bit31:
                case DataEncoding.L8:
                case DataEncoding.ColorMono14:
                case DataEncoding.ColorMono12:
                case DataEncoding.ColorMono10:
                case DataEncoding.Color15:
                case DataEncoding.L16_12:
                case DataEncoding.L16:
                case DataEncoding.TopHatRat1:
                case DataEncoding.TopHatRat2:
                case DataEncoding.TopHatRat3:
                    _saturationThresh = ((int)_digitalRange - _satAdjust) << _shift;
                    break;
                // Shifts the limit down to match the right shift GenerateFrame applies to this
                // encoding's pixel values, though GenerateFrame clamps this encoding at ±32767
                // instead.
                case DataEncoding.Signed16Bit21:
                    _saturationThresh = ((int)_digitalRange - _satAdjust) >> _shift;
                    break;
                // The divisor _shift * 2 is 2 here; for 16 bits this gives (int)(65535 / 2.0) =
                // 32767. GenerateFrame does not read this limit for this encoding.
                case DataEncoding.Signed16Bit20:
                    _saturationThresh = (int)((_digitalRange - _satAdjust) / (_shift * 2));
                    break;
            }

            // The sum is coherent: each layer's value is added as a complex number before the
            // magnitude is taken, so values (0.3, 0) and (-0.1, 0) give 0.2, not 0.4.
            // GetFrameValue takes the column and then the row, matching the layers' [x, y]
            // buffers.
            for (int i = 0; i < h; i++)
            {
                for (int j = 0; j < w; j++)
                {
                    ComplexPhase final = new ComplexPhase(0, 0);
                    foreach (BeamLayer l in _beamLayers)
                    {                        
                        if (l != null)
                        {
                            var tempX = 0.0;
                            var tempY = 0.0;
                            l.GetFrameValue(j, i, out tempX, out tempY);
                            final += new ComplexPhase(tempX, tempY);
                        }
                    }
                    _generatedBeam[i, j] = final.Mag();
                }
            }

            // Records the geometry only after the image has been built, so the next call compares
            // against the frame just rendered.
            _lastBSettings = _beamMaker.ToString();
            _lastWidth = w;
            _lastHeight = h;

            // Leaves every layer marked clean, so the next BuildBeam rebuilds a layer only if its
            // settings strings change.
            foreach (BeamLayer l in _beamLayers)
            {                
                if (l != null)
                {
                    l.BeamIsDirty = false;
                }
            }

            // Converts unit magnitudes to counts: a peak of 0.5 at 8 bits becomes 128 before
            // GenerateFrame adds noise and offset.
            for (int i = 0; i < h; i++)
            {
                for (int j = 0; j < w; j++)
                {
                    _generatedBeam[i, j] *= _digitalRange;
                }
            }

        }

        /// <summary>
        /// Writes the stored beam plus noise and DC offset into the frame's pixel memory in the
        /// layout of its BitEncoding, clamping each value. The pointer advances once per pixel, so
        /// rows are written back to back with no padding.
        /// </summary>
        public unsafe void GenerateFrame(ref IRawFrame rawFrame)
        {
            // _beamMaker is set only inside SumBeamLayers, so frames arriving before any beam has
            // been summed are left untouched.
            if(_beamMaker == null)
            {
                return;
            }

            rawFrame.PixelScaleXum = _beamMaker.PixelScaleX;
            rawFrame.PixelScaleYum = _beamMaker.PixelScaleY;

            int saturationThresh = _saturationThresh;
            int h = rawFrame.Height;
            int w = rawFrame.Width;           
            int noisePixel;
            // The offset is read once per frame, while a fresh noise variate is drawn for every
            // pixel in row order.
            double offsetHolder = _noiseGenerator.BeamOffset();
            DataEncoding encode = rawFrame.BitEncoding;

            // Encodings with no case below leave the frame memory untouched.
            switch (encode)
            {
                case DataEncoding.L8:
                    byte* pixPreGray = (byte*)MemoryMap.GetMemoryPointer(rawFrame, FileMapAccessType.Map).ToPointer();

                    for (int i = 0; i < h; i++)
                    {
                        for (int j = 0; j < w; j++, pixPreGray++)
                        {
                            // No shift on this path; values are rounded and clamped to the range 0
                            // to saturationThresh, which is 0 to 255 for 8 bits.
                            noisePixel = (int)Math.Round(_generatedBeam[i, j] + _noiseGenerator.NextBeamVariate() + offsetHolder);

                            if (noisePixel < 0)
                            {
                                *pixPreGray = (byte)0;
                            }
                            else if (noisePixel > saturationThresh)
                            {
                                *pixPreGray = (byte)saturationThresh;
                            }
                            else
                            {
                                *pixPreGray = (byte)noisePixel;
                            }
                        }
                    }
                    break;
                                   
                case DataEncoding.L16_12:           
                case DataEncoding.L16:
                                    
                case DataEncoding.ColorMono14:          
                case DataEncoding.ColorMono12:            
                case DataEncoding.ColorMono10:              
                case DataEncoding.Color15:                
                    
                case DataEncoding.TopHatRat1:
                case DataEncoding.TopHatRat2:
                case DataEncoding.TopHatRat3:
                    
                    // One 16-bit word per pixel, taken from the pointer MemoryMap returns for the
                    // frame.
                    ushort* pixPre = (ushort*)MemoryMap.GetMemoryPointer(rawFrame, FileMapAccessType.Map).ToPointer();

                    for (int i = 0; i < h; i++)
                    {
                        for (int j = 0; j < w; j++, pixPre++)
                        {
                            // Rounds first, then shifts left by _shift. ColorMono10 turns 500
                            // counts into 500 << 6 = 32000, with a limit of 1023 << 6 = 65472.
                            noisePixel = (int)Math.Round(_generatedBeam[i, j] + _noiseGenerator.NextBeamVariate() + offsetHolder) << _shift;

                            // Negative results, from noise or a negative offset, clamp to 0.
                            if (noisePixel < 0)
                            {
                                *pixPre = (ushort)0;
                            }
                            else if (noisePixel > saturationThresh)
                            {
                                *pixPre = (ushort)saturationThresh;
                            }
                            else
                            {
                                *pixPre = (ushort)noisePixel;
                            }
                        }
                    }
                    break;
                
                // Signed 16-bit output, shifted left by one and clamped symmetrically to
                // ±saturationThresh.
                case DataEncoding.Signed16Bit31:
                    short* pixPreSigned1 = (short*)MemoryMap.GetMemoryPointer(rawFrame, FileMapAccessType.Map).ToPointer();

                    for (int i = 0; i < h; i++)
                    {
                        for (int j = 0; j < w; j++, pixPreSigned1++)
                        {
                            noisePixel = (int)Math.Round(_generatedBeam[i, j] + _noiseGenerator.NextBeamVariate() + offsetHolder) << _shift;

                            if (noisePixel < -saturationThresh)
                            {
                                *pixPreSigned1 = (short)(-saturationThresh);
                            }
                            else if (noisePixel > saturationThresh)
                            {
                                *pixPreSigned1 = (short)saturationThresh;
                            }
                            else
                            {
                                *pixPreSigned1 = (short)noisePixel;
                            }
                        }
                    }
                    break;
               
                // This path shifts right by one, halving the value, and clamps to ±32767 rather
                // than to saturationThresh.
                case DataEncoding.Signed16Bit21:
                    short* pixPreSigned2 = (short*)MemoryMap.GetMemoryPointer(rawFrame, FileMapAccessType.Map).ToPointer();

                    for (int i = 0; i < h; i++)
                    {
                        for (int j = 0; j < w; j++, pixPreSigned2++)
                        {
                            // >> on a negative int is an arithmetic shift, so -5 >> 1 gives -3.
                            noisePixel = (int)Math.Round(_generatedBeam[i, j] + _noiseGenerator.NextBeamVariate() + offsetHolder) >> _shift;

                            if (noisePixel < -32767.0f)
                            {
                                *pixPreSigned2 = -short.MaxValue;
                            }
                            else if (noisePixel > 32767)
                            {
                                *pixPreSigned2 = short.MaxValue;
                            }
                            else
                            {
                                *pixPreSigned2 = (short)noisePixel;
                            }
                        }
                    }
                    break;
                
                // 32-bit output: the sum is divided by _shift * 2 (2.0), clamped to ±int.MaxValue,
                // rounded, and then its low 8 bits are cleared. Example: 1000.6 / 2 = 500.3 rounds
                // to 500, and 500 & 0xFFFFFF00 gives 256.
                case DataEncoding.Signed16Bit20:
                    int* pixPreSigned3 = (int*)MemoryMap.GetMemoryPointer(rawFrame, FileMapAccessType.Map).ToPointer();
                    double newshift = _shift * 2;

                    for (int i = 0; i < h; i++)
                    {
                        for (int j = 0; j < w; j++, pixPreSigned3++)
                        {
                            // Divides before rounding, unlike the other paths, which round first.
                            var unshifted = (_generatedBeam[i, j] + _noiseGenerator.NextBeamVariate() + offsetHolder) / newshift;

                            if (unshifted < -2147483647.0f)
                            {
                                *pixPreSigned3 = -int.MaxValue;
                            }
                            else if (unshifted > 2147483647.0f)
                            {
                                *pixPreSigned3 = int.MaxValue;
                            }
                            else
                            {
                                *pixPreSigned3 = (int)Math.Round(unshifted);
                            }

                            *pixPreSigned3 = (int)((uint)*pixPreSigned3 & 0xFFFFFF00);
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Base for one beam component. BuildBeam samples CalculatePoint at every pixel through a
    /// pixel-to-beam transform, caches the complex results and divides them so a sample equal to
    /// the peak comes out as BeamIntensityScale. GetFrameValue then reads the cache. Subclasses
    /// update maxIntensity inside CalculatePoint, after BuildBeam has reset it to zero.
    /// </summary>
    public abstract class BeamLayer : IBeamLayer
    {
        private bool _isDirty;
        /// <summary>
        /// Indexed [x, y], that is [column, row], unlike BeamGenerator's [row, column] image.
        /// </summary>
        private ComplexPhase[,] _frameBuffer;
        protected TMatrix _tm;
        /// <summary>
        /// Settings string from the last BuildBeam; a change marks the layer dirty.
        /// </summary>
        private string oldSettings;
        /// <summary>
        /// Peak value measured or fixed by CalculatePoint during a rebuild; after sampling it
        /// becomes the divisor that normalizes the buffer.
        /// </summary>
        protected double maxIntensity;
        /// <summary>
        /// Unit complex number e^(i·Phase), set on each rebuild; subclasses multiply their real
        /// amplitude by it to rotate the output's phase.
        /// </summary>
        protected ComplexPhase _cPhase;

        protected BeamLayer() { }

        protected abstract ComplexPhase CalculatePoint(ComplexPhase point);

        /// <summary>
        /// Settings are compared as strings. A rebuild happens when that string changed, when a
        /// subclass marked the layer dirty, or when nothing has been built yet; frame size is not
        /// checked.
        /// </summary>
        public virtual void BuildBeam(BeamMakerSettings settings, ref IRawFrame frame)
        {

            if (oldSettings != settings.ToString())
            {
                BeamIsDirty = true;
                oldSettings = settings.ToString();
            }
            if (_tm == null || BeamIsDirty || _frameBuffer == null)
            {
                _frameBuffer = new ComplexPhase[frame.Width, frame.Height];
                _tm = new TMatrix();
                var x = 1.0 / frame.Width;
                var y = 1.0 / frame.Height;

                // Calls post-multiply, so points are translated first, then rotated by BeamAngle,
                // then scaled. With Width 200, CenterX 0.5 and BeamToFrameScaleX 1, pixel x 100
                // maps to 0 and pixel 200 maps to (200 - 100) * 2 / 200 = 1. CenterY counts from
                // the bottom: CenterY 0.25 centers the beam at row 0.75 * Height.
                _tm = _tm.Scale(x / settings.BeamToFrameScaleX * 2, y / settings.BeamToFrameScaleY * 2).Rotate(settings.BeamAngle).Translate(-frame.Width * settings.CenterX, -frame.Height * (1.0 - settings.CenterY));
                maxIntensity = 0.0;
                // Because the transform is affine, stepping by fixed deltaX and deltaY gives the
                // same points as applying _tm to each pixel, without a matrix product per pixel.
                ComplexPhase start = _tm * new ComplexPhase(0, 0);
                ComplexPhase deltaX = _tm * new ComplexPhase(1, 0) - start;
                ComplexPhase deltaY = _tm * new ComplexPhase(0, 1) - start;
                ComplexPhase rowStart = new ComplexPhase(start.R, start.I);
                _cPhase = new ComplexPhase(Math.Cos(settings.Phase), Math.Sin(settings.Phase));

                for (int i = 0; i < frame.Height; i++)
                {
                    // start and rowStart are separate objects: start keeps the current row's
                    // origin while rowStart walks across it. deltaY is added before the first row
                    // is filled, so row i is sampled at pixel (j, i + 1).
                    rowStart.R = start.R = start.R + deltaY.R;
                    rowStart.I = start.I = start.I + deltaY.I;

                    for (int j = 0; j < frame.Width; j++)
                    {
                        _frameBuffer[j, i] = CalculatePoint(rowStart);
                        rowStart.R += deltaX.R;
                        rowStart.I += deltaX.I;
                    }
                }

                // Dividing by BeamIntensityScale first means a peak of 4 with scale 0.5 gives a
                // divisor of 8 and a normalized peak of 0.5. If maxIntensity stays 0 the division
                // yields infinities or NaN.
                maxIntensity /= settings.BeamIntensityScale;

                for (int i = 0; i < frame.Width; i++)
                {
                    for (int j = 0; j < frame.Height; j++)
                    {
                        _frameBuffer[i, j] /= maxIntensity;
                    }
                }
                BeamIsDirty = false;
            }
        }

        /// <summary>
        /// x is the column and y the row; both must lie within the size used by the last rebuild.
        /// </summary>
        public void GetFrameValue(int x, int y, out double r, out double i)
        {
            r = _frameBuffer[x, y].R;
            i = _frameBuffer[x, y].I;
        }

        /// <summary>
        /// Set by subclasses when their shape settings change and cleared after each rebuild; true
        /// forces the next BuildBeam to resample.
        /// </summary>
        public bool BeamIsDirty
        {
            get => _isDirty;
            set => _isDirty = value;
        }
    }

    /// <summary>
    /// Real-valued pattern whose Gaussian width along R grows with |I|; the phase setting is not
    /// applied.
    /// </summary>
    public class CausticGenerator : BeamLayer
    {
        /// <summary>
        /// Equals the value at the beam center: at point (0, 0), x = sqrt(0.1) and power = 1 /
        /// sqrt(0.1) ≈ 3.162, so normalization puts the center at BeamIntensityScale.
        /// </summary>
        private readonly double _intensity = 10.0 * Math.Sqrt(0.1);

        protected override ComplexPhase CalculatePoint(ComplexPhase point)
        {
            // Dividing by the width x keeps the integral along R equal to sqrt(pi) for every I, so
            // the pattern widens without gaining total power per row.
            var x = Math.Sqrt(point.I * point.I / 100.0 + 0.1);
            var xx = point.R / x;
            var power = Math.Exp(-xx * xx) / x;

            // maxIntensity is fixed rather than measured; it is set on the first sample after
            // BuildBeam resets it.
            if (maxIntensity == 0.0)
            {
                maxIntensity = _intensity;
            }

            return new ComplexPhase(power, 0.0);
        }
    }

    /// <summary>
    /// Ring-shaped intensity e^(-x) - e^(-2x) with x = r^Thin, rotated by the phase setting.
    /// </summary>
    public class DonutGenerator : BeamLayer
    {
        private DonutStruct _donut;
        private string _lastDSettings;

        /// <summary>
        /// The shape's Thin value is compared as a string, and a change marks the layer dirty
        /// before the base rebuild check.
        /// </summary>
        public void BuildBeam(BeamMakerSettings settings, ref IRawFrame frame, DonutStruct donut)
        {
            _donut = donut;
            if (_donut.ToString() != _lastDSettings)
            {
                BeamIsDirty = true;
                _lastDSettings = _donut.ToString();
            }

            base.BuildBeam(settings, ref frame);
        }

        protected override ComplexPhase CalculatePoint(ComplexPhase point)
        {
            double power = point.Mag();
            var x = Math.Pow(power, _donut.Thin);
            // With u = e^(-x) the value is u - u², which peaks at u = 1/2, giving 0.25 where
            // r^Thin = ln 2 and zero at the center; this is why maxIntensity is fixed at 0.25.
            double finalPower = Math.Exp(-x) - Math.Exp(-2.0 * x);
            maxIntensity = 0.25;

            return new ComplexPhase(finalPower, 0.0) * _cPhase;
        }
    }

    [Serializable]
    public class DonutStruct : IBeamShape
    {
        /// <summary>
        /// Exponent on the transformed radius; the ring peak lies at r = (ln 2)^(1/Thin), about
        /// 0.69 for Thin 1.
        /// </summary>
        public double Thin;

        public DonutStruct(double lT) 
        {
            Thin = lT;
        }

        public BeamMakerShape BeamShape
        {
            get => BeamMakerShape.Donut;
        }

        /// <summary>
        /// Serves as the change key in DonutGenerator.
        /// </summary>
        public override string ToString()
        {
            return Thin.ToString();
        }
    }

    /// <summary>
    /// Product of Hermite polynomials along the two axes times a Gaussian, output as a signed
    /// intensity rotated by the phase setting.
    /// </summary>
    public class HermiteGenerator : BeamLayer
    {
        private HermiteStruct _hermite;
        private string _lastHSettings;

        /// <summary>
        /// Change detection keyed on HermiteStruct.ToString(), as in DonutGenerator.
        /// </summary>
        public void BuildBeam(BeamMakerSettings settings, ref IRawFrame frame, HermiteStruct hermite)
        {
            _hermite = hermite;
            if (_hermite.ToString() != _lastHSettings)
            {
                BeamIsDirty = true;
                _lastHSettings = _hermite.ToString();
            }
            base.BuildBeam(settings, ref frame);
        }

        protected override ComplexPhase CalculatePoint(ComplexPhase point)
        {
            // Scaling by sqrt(2) makes expTerm equal -(R² + I²) in unscaled coordinates, while the
            // polynomials see the scaled ones.
            point *= Math.Sqrt(2);
            double r2 = point.R * point.R;
            double i2 = point.I * point.I;
            double expTerm = (0 - (r2 + i2)) * .5;
            double intensity;

            var hpY = GaussPolynomials.HermitePoly(_hermite.NTerms, point.I);
            var hpX = GaussPolynomials.HermitePoly(_hermite.MTerms, point.R);
            // hPoly is the field amplitude. It is squared for intensity and its sign is reapplied
            // so neighbouring lobes keep opposite signs when layers are summed; hPoly = -0.5 gives
            // intensity -0.25.
            var hPoly = hpY * hpX * Math.Exp(expTerm);
            var hSquare = hPoly * hPoly;
            
            // Tracks the largest squared value sampled, which BuildBeam turns into the normalizing
            // divisor.
            if (hSquare > maxIntensity)
            {
                maxIntensity = hSquare;
            }
            intensity = hSquare * Math.Sign(hPoly);

            return new ComplexPhase(intensity, 0) * _cPhase;
        }
    }

    /// <summary>
    /// Structure containing the Hermite beam data - <br/>
    /// M                  N
    /// Beam = Exp( - Iy^2 / w_y^2 ) * Hm(Iy) 
    ///        Exp( - Ix^2 / w_x^2 ) * Hn(Ix) 
    ///        
    /// </summary>
    [Serializable]
    public class HermiteStruct : IBeamShape
    {
        /// <summary>
        /// NTerms is the order along the imaginary (vertical) coordinate and MTerms the order along
        /// the real one; the constructor stores its first argument in NTerms.
        /// </summary>
        public int NTerms;
        public int MTerms;

        public HermiteStruct(int mT, int nT)   
        {
            NTerms = mT;
            MTerms = nT;
        }

        public BeamMakerShape BeamShape
        {
            get => BeamMakerShape.Hermite;
        }

        /// <summary>
        /// The concatenated digits serve as the change key in HermiteGenerator.
        /// </summary>
        public override string ToString()
        {
            return NTerms.ToString() + MTerms.ToString();
        }
    }

    /// <summary>
    /// Laguerre polynomial in 2r² times r^(2l) and a Gaussian, combined with an angular factor of
    /// order LTerms.
    /// </summary>
    public class LaguerreGenerator : BeamLayer
    {
        private LaguerreStruct _laguerre;
        private string _lastLSettings;
        /// <summary>
        /// Scratch values reused across CalculatePoint calls; nothing in them carries over between
        /// calls.
        /// </summary>
        private double _expSqr, _temp_1, _pVal;

        public void BuildBeam(BeamMakerSettings settings, ref IRawFrame frame, LaguerreStruct laguerre)
        {
            _laguerre = laguerre;
            if (_laguerre.ToString() != _lastLSettings)
            {
                BeamIsDirty = true;
                _lastLSettings = _laguerre.ToString();
            }

            base.BuildBeam(settings, ref frame);
        }

        protected override unsafe ComplexPhase CalculatePoint(ComplexPhase point)
        {
            double r2 = point.R * point.R;
            double i2 = point.I * point.I;
            _expSqr = r2 + i2;
            // Dividing by r gives a unit vector in the sample's direction, and Nth raises it to
            // e^(i·l·θ). At the exact center r is 0 and the components become NaN, which Nth
            // ignores only when LTerms is 0.
            ComplexPhase rFac = point / Math.Sqrt(_expSqr);
            
            rFac = rFac.Nth(_laguerre.LTerms);

            // The argument is 2r² in transformed units, with r² = R² + I².
            _pVal = GaussPolynomials.LaguerrePoly(_laguerre.PTerms, _laguerre.LTerms, 2.0 * _expSqr);
            _temp_1 = 1.0;

            // Computes (r²)^LTerms by repeated multiplication; LTerms 0 leaves 1.
            for (int i = 0; i < _laguerre.LTerms; i++)
            {
                _temp_1 = _expSqr * _temp_1;
            }

            // Squared polynomial with its sign restored, times r^(2l) and e^(-2r²). For l = 0, p =
            // 1 at r² = 0.25: L = 1 - 0.5 = 0.5, so LPoly = 0.25 · e^(-0.5) ≈ 0.152.
            double LPoly = _temp_1 * _pVal * _pVal * Math.Exp(-2.0 * _expSqr) * Math.Sign(_pVal);
            
            if (Math.Abs(LPoly) > maxIntensity)
            {
                maxIntensity = Math.Abs(LPoly);                
            }

            // Laguerre mode keeps the spiral phase e^(i·l·θ). The other mode multiplies by
            // cos²(lθ) from the unit vector's real part, giving 2l real petals for l ≥ 1.
            if (_laguerre.ModeType == LModeType.Laguerre)
            {
                return new ComplexPhase(LPoly, 0) * _cPhase * rFac;
            }
            else
            {
                return new ComplexPhase(LPoly * rFac.R * rFac.R, 0) * _cPhase;
            }            
        }
    }

    /// <summary>
    /// Structure containing the Laguerre beam data -<br/>
    /// L                        P          2z            2r
    ///     Beam = a*FAC^2 *  Sum  ( Cl * L_p(2r/w^2) * (----)^l* Exp(-----)  self interfered with a conj)
    ///                      p=0                        w0^2          w^2<br/>
    /// 
    ///     where:       <br/>
    ///             L_p(2r/w^2) - The complex (hertzian?) laguerre polynomial    <br/>
    ///             Cl - Complex coefficient for each polynomial                 <br/>
    ///             a  - Amplitude of the printed summation                      <br/>
    ///             FAC^2 - a dimensionless constant = w(0)^2p!(p+l)!/ (w^2p!(p+l)!)
    ///                 FAC = ( w(z)^2 / w(0)^2 * p!*(p+l)!/ (w^2p!(p+l))!) = (w(0)^p * ((p+l)!) / (w_(0)^(p+l)) * (p+ l)!))^(1/2)<br/>
    ///
    /// </summary>
    [Serializable]
    public class LaguerreStruct : IBeamShape
    {
        /// <summary>
        /// LTerms sets the angular order and the power of r, and PTerms the polynomial degree;
        /// ModeType chooses spiral-phase or petal output.
        /// </summary>
        public int LTerms;
        public int PTerms;
        public LModeType ModeType;

        public LaguerreStruct(int lTerms, int pTerms, LModeType modeType)   
        {
            LTerms = lTerms;
            PTerms = pTerms;
            ModeType = modeType;
        }

        public BeamMakerShape BeamShape
        {
            get => BeamMakerShape.Laguerre;
        }

        /// <summary>
        /// Serves as the change key in LaguerreGenerator.
        /// </summary>
        public override string ToString()
        {
            return LTerms.ToString() + PTerms.ToString() + ModeType.ToString();  
        }
    }

    /// <summary>
    /// 3x3 affine matrix acting on points (x, y, 1) as column vectors; Scale, Rotate and Translate
    /// return a new product and leave this instance unchanged.
    /// </summary>
    public class TMatrix
    {
        private double[,] _data;

        /// <summary>
        /// Keeps a reference to the given array, so later writes through the indexer change the
        /// caller's array too.
        /// </summary>
        public TMatrix(double[,] matrix)
        {
            _data = matrix;
        }

        /// <summary>
        /// Creates a 3x3 identity matrix.
        /// </summary>
        public TMatrix()
        {
            _data = new double[3, 3] { { 1.0f, 0.0f, 0.0f }, { 0.0f, 1.0f, 0.0f }, { 0.0f, 0.0f, 1.0f } };
        }

        /// <summary>
        /// Multiplies this matrix by a scaling matrix with the parameter values on the diagonal
        /// e.g. [3.0f, 0.0f, 0.0f] [0.0f, 2.0f, 0.0f] [0.0f, 0.0f, 1.0f], to scale points by a factor.
        /// </summary>
        /// <param name="xStretch">Represents the horizontal scale.</param>
        /// <param name="yStretch">Represents the vertical scale.</param>
        public TMatrix Scale(double xStretch, double yStretch)
        {
            // Post-multiplied, so on a point this scale acts before any transform already held in
            // this matrix.
            var result = this * new TMatrix(new double[3, 3] { { xStretch, 0.0f, 0.0f }, { 0.0f, yStretch, 0.0f }, { 0.0f, 0.0f, 1.0f } });
            return result;
        }

        /// <summary>
        /// Multiplies this matrix by a translation matrix with the parameters on the last column, 
        /// e.g. [1.0f, 0.0f, xT] [0.0f, 1.0f, yT] [0.0f, 0.0f, 1.0f]
        /// </summary>
        /// <param name="xT">Represents the horizontal position.</param>
        /// <param name="yT">Represents the vertical position.</param>
        public TMatrix Translate(double xT, double yT)
        {
            var result = this * new TMatrix(new double[3, 3] { { 1.0f, 0.0f, xT }, { 0.0f, 1.0f, yT }, { 0.0f, 0.0f, 1.0f } });
            return result;
        }

        /// <summary>
        /// Multiplies this matrix by a rotation matrix for the specified angle
        /// e.g. [cos(theta), -sin(theta), 0] [sin(theta), cos(theta), 0] [0, 0, 1] in radians.
        /// </summary>
        /// <param name="angle">Represents the angle on the unit circle in radians.</param>        
        public TMatrix Rotate(double angle)
        {            
            var result = this * new TMatrix(new double[3, 3] { { Math.Cos(angle), -Math.Sin(angle), 0.0f }, { Math.Sin(angle), Math.Cos(angle), 0.0f }, { 0.0f, 0.0f, 1.0f } });
            return result;
        }

        public double this[int v, int w]
        {
            get => _data[v, w];
            set => _data[v, w] = value;
        }

        /// <summary>
        /// Row-by-column product; a * b applied to a point performs b first, then a.
        /// </summary>
        public static TMatrix operator *(TMatrix a, TMatrix b)
        {
            TMatrix prod = new TMatrix();

            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    prod[i, j] = (a[i, 0] * b[0, j]) + (a[i, 1] * b[1, j]) + (a[i, 2] * b[2, j]);
                }
            }

            return prod;
        }

        /// <summary>
        /// Treats the complex number as the point (R, I, 1) and returns the transformed x and y;
        /// the bottom row is not used, since affine matrices keep it at (0, 0, 1).
        /// </summary>
        public static ComplexPhase operator *(TMatrix a, ComplexPhase b)
        {
            return new ComplexPhase((a[0, 0] * b.R + a[0, 1] * b.I + a[0, 2]), (a[1, 0] * b.R + a[1, 1] * b.I + a[1, 2]));
        }

    }

    /// <summary>
    /// Mutable complex number used both as a field value and as a 2D point. Being a class,
    /// assignment shares the instance, while every operator returns a new one.
    /// </summary>
    public class ComplexPhase
    {
        public ComplexPhase(double Real, double Imaginary)
        {
            R = Real;
            I = Imaginary;
        }

        public double R { get; set; }
        public double I { get; set; }

        public static ComplexPhase operator +(ComplexPhase a, ComplexPhase b)
        {
            return new ComplexPhase(a.R + b.R, a.I + b.I);
        }

        public static ComplexPhase operator -(ComplexPhase a, ComplexPhase b)
        {
            return new ComplexPhase(a.R - b.R, a.I - b.I);
        }
        public static ComplexPhase operator *(ComplexPhase a, ComplexPhase b)
        {
            return new ComplexPhase(a.R * b.R - a.I * b.I, a.R * b.I + a.I * b.R);
        }
        public static ComplexPhase operator *(ComplexPhase a, double b)
        {
            return new ComplexPhase(a.R * b, a.I * b);
        }
        public static ComplexPhase operator /(ComplexPhase a, double b)
        {
            return new ComplexPhase(a.R / b, a.I / b);
        }

        /// <summary>
        /// Compares components, while Equals and GetHashCode keep reference semantics, so two
        /// distinct instances with equal parts are == but not Equals. A null operand throws here.
        /// </summary>
        public static bool operator ==(ComplexPhase a, ComplexPhase b)
        {
            return a.R == b.R && a.I == b.I;
        }

        public static bool operator !=(ComplexPhase a, ComplexPhase b)
        {
            return a.R != b.R || !(a.I == b.I);
        }

        public ComplexPhase Square()
        {
            return new ComplexPhase(R * R - I * I, 2 * R * I);
        }

        public ComplexPhase Cube()
        {
            return new ComplexPhase(R * R * R - 3.0f * R * I * I, 3.0f * R * R * I - I * I * I);
        }

        /// <summary>
        /// Exponentiation by squaring: Nth(5) computes Nth(1) = this, then Nth(2) = Nth(1)², then
        /// this · Nth(2)², using about log2(n) multiplications.
        /// </summary>
        public ComplexPhase Nth(int n)
        {
            if (n == 0)
            {
                return new ComplexPhase(1, 0);
            }

            ComplexPhase next = Nth(n / 2);

            if (n % 2 == 0)
            {
                return next.Square();
            }
            else
            {
                return this * next.Square();
            }
        }

        public double Mag()
        {
            return Math.Sqrt(R * R + I * I);
        }

        /// <summary>
        /// A zero magnitude gives NaN components.
        /// </summary>
        public ComplexPhase Normalize()
        {
            return this / Mag();
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// Recurrence-based evaluation; each level recurses twice, so the number of calls grows
    /// exponentially with the order.
    /// </summary>
    public static class GaussPolynomials
    {
        /// <summary>
        /// Hermite polynomials by H_n = 2x·H_(n-1) - 2(n-1)·H_(n-2), e.g. H_2(1) = 4 - 2 = 2. n
        /// must be non-negative, since a negative n never reaches a base case.
        /// </summary>
        public static double HermitePoly(int n, double x)
        {
            if (n == 0) return 1.0;
            else if (n == 1) return 2.0 * x;
            else if (n == 2) return 4.0 * x * x - 2.0;
            else if (n == 3) return 8.0 * x * x * x - 12.0 * x;
            else return 2.0 * x * HermitePoly(n - 1, x) - 2.0 * (n - 1) * HermitePoly(n - 2, x);
        }

        /// <summary>
        /// Generalized Laguerre polynomials by p·L_p = (2p + l - 1 - x)·L_(p-1) - (p + l -
        /// 1)·L_(p-2), e.g. L_1 with l = 0 at 0.5 is 0.5. p must be non-negative.
        /// </summary>
        public static double LaguerrePoly(int p, int l, double x)
        {
            if (p == 0) return 1.0;
            else if (p == 1) return l + 1.0 - x;
            else if (p == 2) return (l + 1.0) * (l + 2.0) / 2.0 - (l + 2.0) * x + x * x / 2.0;
            else return ((2.0 * p + l - 1.0 - x) * LaguerrePoly(p - 1, l, x) - (p + l - 1) * LaguerrePoly(p - 2, l, x)) / p;
        }
    }

    /// <summary>
    /// Supplies the DC offset in counts and Gaussian noise samples for GenerateFrame; Setup must
    /// run before either is read, since it fetches the INoise object.
    /// </summary>
    public class NoiseGenerator
    {
        private INoise _noise;
        /// <summary>
        /// True while _secondResult holds the unused second sample of the last pair.
        /// </summary>
        private bool _firstPass;
        private double _secondResult;
        private string _lastNSettings;
        private double _stdOfNoise;
        private double _countsOfOffset;
        private int _lastBitsPerPixel;
        /// <summary>
        /// Seeded with the current millisecond (0 to 999), so generators created within the same
        /// millisecond produce the same sequence.
        /// </summary>
        Random _randomObj = new Random(System.DateTime.Now.Millisecond);

        public void Setup(ICoreLogicTrunk trunk, ref IRawFrame frame)
        {
            if (_noise == null)
            {
                _noise = trunk.GetInterfaceX(BeamMakerInterfaces.NOISE.ToString()) as INoise;
            }
         
            // Recomputes only when the noise settings string or the bit depth changes; the
            // black-level stamp below is written on every call.
            if (_noise.ToString() != _lastNSettings || frame.BitsPerPixel != _lastBitsPerPixel)
            {
                _stdOfNoise = _noise.StdDevNoise;
                // Offset as a fraction of full range: OffsetDC 0.01 at 12 bits gives 4096 · 0.01 =
                // 40.96 counts.
                _countsOfOffset = Math.Pow(2.0, frame.BitsPerPixel) * (_noise.OffsetDC);
                _lastNSettings = _noise.ToString();
                _lastBitsPerPixel = frame.BitsPerPixel;
            }

            // Stored in thousandths, so OffsetDC 0.01 becomes 10.
            frame.BlacklevelStamp = (int)Math.Round(_noise.OffsetDC * 1000.0);
        }

        public double BeamOffset()
        {
            return _countsOfOffset;
        }

        /// <summary>
        /// Polar method: draws points uniformly in the square until one lies strictly inside the
        /// unit disc and off the origin, then turns it into two independent normal samples scaled
        /// by _stdOfNoise. One is returned now and the other on the next call. NoiseType None
        /// returns 0 and leaves the cached pair as it is.
        /// </summary>
        public double NextBeamVariate()
        {
            if (_noise.NoiseType == NoiseDistribution.None)
            {
                return 0.0;
            }

            if(!_firstPass)
            {
                double vMultiplier, s, v1, v2;

                do
                {
                    v1 = 2.0 * _randomObj.NextDouble() - 1;
                    v2 = 2.0 * _randomObj.NextDouble() - 1;
                    s = v1 * v1 + v2 * v2;
                }
                while (s >= 1.0 || s == 0);

                // The loop guarantees 0 < s < 1, so Log(s) is negative and the multiplier is real
                // and finite.
                vMultiplier = Math.Sqrt(-2.0 * Math.Log(s) / s);
                _secondResult = v1 * vMultiplier * _stdOfNoise;
                _firstPass = true;
                return v2 * vMultiplier * _stdOfNoise;
            }
            else
            {
                _firstPass = false;
                return _secondResult;
            }
        }
    }

    /// <summary>
    /// Shape tag each shape settings class reports through IBeamShape.
    /// </summary>
    public enum BeamMakerShape
    {
        None,
        Hermite,
        Laguerre,
        Donut,
        Caustic
    }

    public interface IBeamShape
    {
        BeamMakerShape BeamShape { get; }
    }
}
