/*
 * Turns raw camera frames, read through a memory map, into corrected int frames in three
 * overrides: a subtract mode, a multi-frame summing average and a single-frame path. Each one
 * walks _height rows of _width pixels, reads a 32-bit value every _pdataincr bytes, masks and
 * shifts it, then applies the calibration, gain, clamp and gamma steps that the frame's
 * ProcessingStatus flags select. The Ultracal, GainCorrect and Reference special frames come from
 * _frameBuffer and are indexed at the same row and column as the output. The summing path keeps
 * _tempData, _sumAvgFrameCount and the size fields between calls, so the frames of one average
 * must arrive in order through the same instance.
 */
using System;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource
{
    /// <summary>
    /// Only the three pixel routines are overridden here; _width, _height, _mask, _shift,
    /// _pdataincr, _lens and the value limits are inherited from Processor.
    /// </summary>
    public class Processor_MC : Processor
    {
        public Processor_MC(ICoreLogicTrunk dataSourceTrunk) : base(dataSourceTrunk)
        {
        }

        /// <summary>
        /// Writes subtractFrame minus the masked, shifted raw pixel into frame, clamped to
        /// [_minValue, _maxValue].
        /// </summary>
        protected override unsafe void DoProcessSubtract(IRawFrame rawFrame, IFrame frame, IFrame subtractFrame)
        {
            // The pointer is used without bounds checks, so the mapped region must hold _height
            // rows of _width * _pdataincr bytes, plus the 4 bytes that the last int read extends
            // past its start.
            var pdataV = MemoryMap.GetMemoryPointer(rawFrame, FileMapAccessType.FileMapRead);
            var pdata = (byte*) pdataV.ToPointer();

            // Pinning keeps the garbage collector from moving the arrays while raw pointers walk
            // them; each array must hold at least _width * _height ints.
            fixed (int* data = frame.Data, result = subtractFrame.Data)
            {
                byte* currentdata = pdata;
                int incr;
                // Without _lens, rows are read from the last raw row upward, so the image is
                // flipped vertically.
                if (_lens)
                    incr = _pdataincr;
                else
                {
                    // Start of the last row: with _width 4 and _pdataincr 2, a height of 3 gives
                    // an offset of 2 * 4 * 2 = 16 bytes.
                    currentdata += (_height - 1) * _width * _pdataincr;
                    incr = -_pdataincr;
                }

                for (int y = 0; y < _height; y++)
                {
                    // With a negative incr, row y sits y rows before the last raw row. With _width
                    // 4 and _pdataincr 2, row 1 starts 8 bytes before the last row's start.
                    byte* pd = currentdata + incr * _width * y;
                    // Output and subtract rows always run top-down; only the direction of the raw
                    // source changes.
                    int* data_current = data + _width * y;
                    int* result_current = result + _width * y;
                    for (int x = 0; x < _width; x++)
                    {
                        // Each pixel is read as a 32-bit int from a stride of _pdataincr bytes;
                        // _mask keeps only the pixel bits before _shift scales them.
                        int* val = (int*) pd;
                        long temp = ((*val & _mask) << _shift);
                        long sub = *result_current++;
                        // Both operands are long here, so the subtract frame's value minus the
                        // pixel cannot wrap before the clamp. With sub 1000 and a shifted pixel of
                        // 192, the stored value is 808.
                        temp = sub - temp;
                        if (temp > _maxValue)
                            *data_current++ = (int) _maxValue;
                        else if (temp < _minValue)
                            *data_current++ = (int) _minValue;
                        else
                            *data_current++ = (int) temp;
                        // The step is always forward by the stride within a row, even when rows
                        // are read bottom-up.
                        pd += _pdataincr;
                    }
                }
            }

            // Set only after every pixel has been written.
            frame.HasData = true;
        }

        /// <summary>
        /// Accumulates corrected frames into _tempData and returns false until _loopCount frames
        /// are counted; the last call adds that frame, averages, subtracts the reference and
        /// returns true.
        /// </summary>
        protected override unsafe bool DoProcessSummingAverage(IRawFrame rawFrame, IFrame frame)
        {
            // check to see if our size has changed
            if (_sumAvgWidth != rawFrame.Width ||
                _sumAvgHeight != rawFrame.Height)
            {
                // A size change restarts the sum, because the old buffer no longer matches the
                // pixel layout.
                _sumAvgWidth = rawFrame.Width;
                _sumAvgHeight = rawFrame.Height;
                _sumAvgFrameCount = 0;
            }

            //  Allocate the temp array on the first frame.
            if (_sumAvgFrameCount == 0)
                _tempData = new long[rawFrame.Width * rawFrame.Height];

            //  Point to the correction frames.
            var sub = _frameBuffer.GetSpecialFrame(SpecialFrame.Ultracal.ToString());
            // All three special frames are fetched on every call. Their pixels are read only when
            // the matching ProcessingStatus is Done, but each object's Data is pinned below, so
            // each must exist.
            var back = _frameBuffer.GetSpecialFrame(SpecialFrame.Reference.ToString());
            var grs = _frameBuffer.GetSpecialFrame(SpecialFrame.GainCorrect.ToString());

            // Incremented before the progress and loop tests, so the first call counts as frame 1
            // and the fifth call sends the first progress event.
            _sumAvgFrameCount++;

            // Listeners are told every fifth frame, so progress can be shown during long averages.
            if ((_sumAvgFrameCount % 5) == 0)
                lock (_callbackImp)
                {
                    // The lock keeps this notification from running alongside other code that
                    // holds _callbackImp.
                    _callbackImp.CallAll(cb => cb.FiveFramesAveraged(this));
                }

            // With _loopCount 4, frames 1 to 3 are only accumulated and frame 4 produces the
            // output.
            if (_sumAvgFrameCount < _loopCount)
            {
                // A double copy of the limit makes lval / maxValue a floating division rather than
                // an integer one.
                double maxValue = this._maxValue;
                // The exponent is the reciprocal of the frame's gamma. A gamma of 2.0 gives 0.5,
                // so a pixel at a quarter of _maxValue becomes half of _maxValue.
                double gamma = 1.0 / rawFrame.Gamma;
                var pdataV = MemoryMap.GetMemoryPointer(rawFrame, FileMapAccessType.FileMapRead);
                // Typed as int* here but cast to byte* below, so the stride is counted in bytes.
                var pdata = (int*) pdataV.ToPointer();
                fixed (int* gainMatrix = grs.Data,
                    negativeMatrix = sub.Data)
                {
                    // _tempData stays pinned only for this pass; its contents carry over to the
                    // next call.
                    fixed (long* temp = _tempData)
                    {
                        byte* currentdata = (byte*) pdata;
                        int incr;
                        if (_lens)
                            incr = _pdataincr;
                        else
                        {
                            currentdata += (_height - 1) * _width * _pdataincr;
                            incr = -_pdataincr;
                        }

                        for (int y = 0; y < this._height; y++)
                        {
                            byte* pd = currentdata + incr * this._width * y;
                            long* temp_current = temp + _width * y;
                            int* negative_current = negativeMatrix + _width * y;
                            int* gain_current = gainMatrix + _width * y;
                            for (int x = 0; x < this._width; x++)
                            {
                                int* val = (int*) pd;

                                long lval = ((*val & this._mask) << this._shift);

                                // The correction order is subtract calibration, apply gain, clamp,
                                // apply gamma; the reference is subtracted only after averaging.
                                if (frame.Ultracaled == ProcessingStatus.Done)
                                {
                                    long fromUltracal = *negative_current++;
                                    // The calibration value minus the pixel, so the result is the
                                    // pixel's offset from the calibration frame with the sign
                                    // reversed.
                                    lval = fromUltracal - lval;
                                }

                                if (frame.GainCorrected == ProcessingStatus.Done)
                                {
                                    // Fixed-point gain: the product is rounded with _gcRound and
                                    // shifted down by _shiftgc.
                                    long result = lval * *gain_current++;
                                    result += this._gcRound;
                                    // As an example, with _shiftgc 12 and _gcRound 2048, a value
                                    // of 100 times a gain of 4096 gives 409600, then 411648 after
                                    // rounding, and 100 after the shift.
                                    lval = (int) (result >> this._shiftgc);
                                }

                                // The clamp before gamma keeps the positive base of Math.Pow at or
                                // below 1, so the gamma result cannot exceed _maxValue.
                                if (lval > this._maxValue)
                                    lval = (int) this._maxValue;
                                else if (lval < this._minValue)
                                    lval = (int) this._minValue;

                                if (frame.GammaCorrected == ProcessingStatus.Done)
                                {
                                    // Gamma uses the magnitude and keeps the sign, since Math.Pow
                                    // of a negative base with a fractional exponent gives NaN.
                                    if (lval >= 0)
                                    {
                                        // Scaled so 0 maps to 0 and _maxValue maps to _maxValue.
                                        lval =
                                            (int) (_maxValue * Math.Pow((double) lval / maxValue, gamma));
                                    }
                                    else
                                    {
                                        // Mirrors the positive branch: the magnitude is curved and
                                        // the sign is put back.
                                        lval =
                                            -(int) (_maxValue *
                                                    Math.Pow(Math.Abs((double) lval) / maxValue, gamma));
                                    }
                                }

                                *temp_current++ += lval;

                                // Moves to the next raw pixel in this row.
                                pd += this._pdataincr;
                            }
                        }
                    }
                }
                // On this path frame is not written, so the caller must not use frame.Data until a
                // call returns true.
                return false;
            }

            // The counter is reset before output so the next call starts a new sum.
            _sumAvgFrameCount = 0;
            {
                double maxValue = this._maxValue;
                {
                    double gamma = 1.0/rawFrame.Gamma;
                    // The final raw frame goes through the same chain here instead of in the loop
                    // above, so it enters the sum only once, at the division step.
                    var pdataV = MemoryMap.GetMemoryPointer(rawFrame, FileMapAccessType.FileMapRead);
                    {
                        var pdata = (int*) pdataV.ToPointer();
                        fixed (int* refData = back.Data,
                            normMatrix = grs.Data,
                            negativeMatrix = sub.Data,
                            _data = frame.Data)
                        {
                            // This pins the sum built by the earlier calls; it must still match
                            // this frame's layout, which the size check at the top of the method
                            // ensures.
                            fixed (long* temp = _tempData)
                            {
                                byte* currentdata = (byte*) pdata;

                                int incr;
                                if (_lens)
                                    incr = _pdataincr;
                                else
                                {
                                    // ReSharper disable once PossibleNullReferenceException
                                    currentdata += (rawFrame.Height - 1) * rawFrame.Width * _pdataincr;
                                    incr = -_pdataincr;
                                }

                                // These loops use frame.Width and frame.Height, the accumulation
                                // used _width and _height, and the start offset uses the rawFrame
                                // sizes; all must describe the same layout for the rows to line
                                // up.
                                for (int y = 0; y < frame.Height; y++)
                                {
                                    byte* pd = currentdata + incr * frame.Width * y;
                                    long* temp_current = temp + frame.Width * y;
                                    int* reference_current = refData + frame.Width * y;
                                    int* normalized_current = normMatrix + frame.Width * y;
                                    int* negative_current = negativeMatrix + frame.Width * y;
                                    int* data_current = _data + frame.Width * y;
                                    for (int x = 0; x < frame.Width; x++)
                                    {
                                        int* val = (int*) pd;

                                        // Same mask and shift as the accumulation pass, so the
                                        // final frame is scaled like the ones already summed.
                                        long result = (*val & _mask) << _shift;

                                        if (frame.Ultracaled == ProcessingStatus.Done)
                                        {
                                            long fromUltracal = *negative_current++;
                                            result = fromUltracal - result;
                                        }

                                        if (frame.GainCorrected == ProcessingStatus.Done)
                                        {
                                            // Same fixed-point gain as in the accumulation pass,
                                            // so each summed frame is weighted the same way.
                                            long normalized = result * *normalized_current++;
                                            normalized += _gcRound;
                                            result = (int)(normalized >> _shiftgc);
                                        }

                                        if (result > _maxValue)
                                            result = (int) _maxValue;
                                        else if (result < _minValue)
                                            result = (int) _minValue;

                                        // The gamma step is repeated for the final frame so that
                                        // it matches the values already in _tempData.
                                        if (frame.GammaCorrected == ProcessingStatus.Done)
                                        {
                                            if (result >= 0)
                                            {
                                                result =
                                                    (int) (_maxValue * Math.Pow((double) result / maxValue, gamma));
                                            }
                                            else
                                            {
                                                result = -(int) (_maxValue*
                                                                 Math.Pow(Math.Abs((double) result)/maxValue,
                                                                     gamma));
                                            }
                                        }

                                        // Adds the frames already held in _tempData to this final
                                        // frame before dividing.
                                        result += *temp_current++;

                                        // Integer division truncates toward zero: a sum of 10 over
                                        // 4 frames gives 2.
                                        if (_frameAverageCount > 1)
                                            result /= _frameAverageCount;

                                        // The reference is removed once, from the averaged value,
                                        // rather than from each summed frame.
                                        if (frame.ReferenceSubtracted == ProcessingStatus.Done)
                                        {
                                            // The reference row pointer advances only when this
                                            // step runs, which is fine because it is reset at the
                                            // start of every row.
                                            long subRef = *reference_current++;
                                            result = result - subRef;
                                        }

                                        // Clamped again because subtracting the reference can
                                        // leave the range.
                                        if (result > _maxValue)
                                            *data_current++ = (int) _maxValue;
                                        else if (result < _minValue)
                                            *data_current++ = (int) _minValue;
                                        else
                                            *data_current++ = (int) result;

                                        // Advances to the next raw pixel; the other pointers moved
                                        // as they were read.
                                        pd += _pdataincr;
                                    }
                                }
                            }
                        }

                        // HasData is set only on the returning call, after the whole average has
                        // been written.
                        frame.HasData = true;
                        // Gamma has been baked into the pixels, so the frame is marked 1.0 and
                        // keeps the earlier value; a frame already at 1.0 keeps its OriginalGamma.
                        if (frame.Gamma != 1.0)
                            frame.OriginalGamma = frame.Gamma;
                        frame.Gamma = 1.0;

                        // True tells the caller that frame now holds the averaged result.
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Single-frame version of the same chain: calibration, gain, clamp, gamma, reference,
        /// clamp.
        /// </summary>
        protected override unsafe void DoProcessOther(IRawFrame rawFrame, IFrame frame)
        {
            // Fetched on every call; each object's Data is pinned below even when its step is not
            // Done, so all three special frames must exist.
            var backNull = _frameBuffer.GetSpecialFrame(SpecialFrame.Reference.ToString());
            var negNull = _frameBuffer.GetSpecialFrame(SpecialFrame.Ultracal.ToString());
            var normMatrixNull = _frameBuffer.GetSpecialFrame(SpecialFrame.GainCorrect.ToString());

            double maxValue = this._maxValue;
            // Same reciprocal exponent as the averaging path: a gamma of 2.0 becomes a square root
            // of the normalised value.
            double gamma = 1.0 / rawFrame.Gamma;

            var pdataV = MemoryMap.GetMemoryPointer(rawFrame, FileMapAccessType.FileMapRead);
            // The int* is cast to byte* below so that _pdataincr moves the pointer in bytes.
            var pdata = (int*) pdataV.ToPointer();

            fixed (int* data = frame.Data,
                normMatrix = normMatrixNull.Data,
                refData = backNull.Data,
                negativeMatrix = negNull.Data)
            {
                byte* currentdata = (byte*) pdata;
                int incr;

                // With _lens the raw rows are read top-down, matching the output rows.
                if (_lens)
                    incr = _pdataincr;
                else
                {
                    currentdata += (_height - 1) * _width * _pdataincr;
                    incr = -_pdataincr;
                }


                // Each row's pointers are computed from y instead of carried over, so a pointer
                // that skips advancing in one row cannot shift the next row.
                for (int y = 0; y < _height; y++)
                {
                    byte* pd = currentdata + incr * _width * y;
                    int* data_current = data + _width * y;
                    int* normalized_current = normMatrix + _width * y;
                    int* reference_current = refData + _width * y;
                    int* negative_current = negativeMatrix + _width * y;

                    for (int x = 0; x < _width; x++)
                    {
                        int* val = (int*) pd;

                        // For example, a masked value of 48 with a shift of 2 gives 192 before any
                        // correction.
                        long temp = (*val & _mask) << _shift;

                        if (frame.Ultracaled == ProcessingStatus.Done)
                        {
                            long fromUltracal = *negative_current++;
                            // Same sign as the other paths: the calibration value minus the pixel.
                            temp = fromUltracal - temp;
                        }

                        if (frame.GainCorrected == ProcessingStatus.Done)
                        {
                            long result = temp * *normalized_current++;
                            result += _gcRound;
                            // The cast to int keeps the shifted product in int range before it is
                            // stored back into the long.
                            temp = (int) (result >> _shiftgc);
                        }

                        // The first clamp bounds the value before gamma; the second, below, bounds
                        // it after the reference subtraction.
                        if (temp > _maxValue)
                            temp = (int) _maxValue;
                        else if (temp < _minValue)
                            temp = (int) _minValue;

                        if (frame.GammaCorrected == ProcessingStatus.Done)
                        {
                            if (temp >= 0)
                            {
                                // A value equal to _maxValue gives a base of 1.0, which stays at
                                // _maxValue for any exponent.
                                temp = (int) (_maxValue * Math.Pow((double) temp / maxValue, gamma));
                            }
                            else
                            {
                                temp = -(int) (_maxValue * Math.Pow(Math.Abs((double) temp) / maxValue, gamma));
                            }
                        }

                        // The reference is removed after gain, clamp and gamma, so it is
                        // subtracted from the gamma-curved values.
                        if (frame.ReferenceSubtracted == ProcessingStatus.Done)
                        {
                            long sub = *reference_current++;
                            temp = temp - sub;
                        }

                        // With a _maxValue of 1000, a value of 1005 after the subtraction is
                        // stored as 1000.
                        if (temp > _maxValue)
                            *data_current++ = (int) _maxValue;
                        else if (temp < _minValue)
                            *data_current++ = (int) _minValue;
                        else
                            *data_current++ = (int) temp;
                        pd += _pdataincr;
                    }
                }
            }

            // This path always produces output from a single frame, so HasData is set without any
            // counting.
            frame.HasData = true;

            // Unlike the averaged version, OriginalGamma is always overwritten here, even when
            // Gamma is already 1.0.
            frame.OriginalGamma = frame.Gamma;
            frame.Gamma = 1.0;
        }
    }
}
