using System;
using System.Linq;
using System.Threading.Tasks;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;

namespace Fenreria.DataSource
{
    /// <summary>
    /// Removes blooming by adding a deconvolution term to each frame. The filter is built once from
    /// the seed data and wavelength, and reused until the frame geometry or the seed changes.
    /// Scratch and PSF are shared instance state, so one instance must correct only one frame at a
    /// time.
    /// </summary>
    public class BloomingCorrector : IBloomingCorrector, IPostProcessor
    {
        // Kept to avoid recalculating PSF for every frame if data and geometry are not changing.
        private int Width;
        private int Height;
        private int Binning;
        private ushort[] PSeed;
        private int lambda;

        // Calculations to be done in frequency space for speed.
        private int Nx;
        private int Ny;
        private int Nb;

        private int Pitch;  // Scratch array pitch = Nx+2
        private readonly float SeedScale = (float)1 / ushort.MaxValue;

        // The next values used in complex butterfly operations
        private int Nwx;
        private int Nwy;
        private int Nwb;
        private int[] bitr;
        private float[] Wx;
        private float[] Wy;
        private float[] Wb;

        // Scratch array used for calculations
        private float[] Scratch;

        // The Fourier Transform of the PSF is stored in the array PSF
        private float[] PSF;
        private bool valid_psf;

        private readonly int NumIterations = 7;

        // Set up the parameters needed to calculate the PSF
        // seedValues is an element from the radSeedData list created in CameraProperties.cs.
        // seedValues[0] = data format version
        // seedValues[1] = camera model name/number hash
        // seedvalues[2] = camera serial ID hash
        // seedValues[3] = camera firmware version hash
        // seedValues[4] = date stamp hash
        // seedValues[5] = grid number
        // seedValues[6] = grid pitch
        // seedValues[7] = size of the PSF points (i.e. pixels)
        // seedValues[8] = first wavelength in list <= waveLength
        // seedValues[6 + 2*seedValues[5]] = last wavelength in list >= waveLength
        // All other numbers are the data points on the point spread function
        public void SetPointSpread(ushort[] seedValues, int waveLength)
        {
            lambda = waveLength;
            valid_psf = false;
            // The seed is copied, so the caller may reuse its array afterwards. Clearing valid_psf
            // forces a rebuild for the new seed or wavelength on the next frame.
            if (PSeed == null || PSeed.Length != seedValues.Length)
            {
                PSeed = new ushort[seedValues.Length];
            }
            for (int i = 0; i < seedValues.Length; i++)
            {
                PSeed[i] = seedValues[i];
            }
        }

        public void Correct(IFrame imageFrame)
        {
            if (PSeed == null)
            {
                return; // No seed values have yet been provided, it is not safe to run a correction.
            }
            int wid = imageFrame.Width;
            int hei = imageFrame.Height;
            int binning = imageFrame.BinningX;
            int org = 0;
            // Frames wider than 2048 are centred-cropped. For example, a width of 2560 gives org =
            // 256, and only columns 256 to 2303 are corrected.
            if (wid > 2048)
            {
                org = (wid - 2048) / 2;
                wid = 2048;
            }
            if ((wid != Width) || (hei != Height) || binning != Binning)
            {
                //Calculate the total necessary area -- arrays have to be powers of 2.
                int nx = 512;
                while (nx < wid) nx <<= 1;
                if (nx == 512 && wid > 412) nx = 1024; // The LP3-355 is only 412 wide.
                // Width alone can change without reallocating, as long as the padded size nx stays
                // the same.
                Width = wid;
                if ((nx != Nx) || (hei != Height) || binning != Binning)
                {
                    Nx = nx;
                    Height = hei;
                    Binning = binning;
                    int ny = 512;
                    while (ny < hei) ny <<= 1;
                    if (ny == 512 && hei > 412) ny = 1024; // The LP3-355 is only 412 tall.
                    Ny = ny;
                    bitr = GetBitReverseArray(nx);
                    Nwx = nx / 4;
                    Nwy = ny / 4;
                    Wx = GetTwiddleFactorArray(Nwx);
                    Wy = GetTwiddleFactorArray(Nwy);
                    Pitch = Nx + 2; // For arrays of real/complex pairs.
                    // Binned frames need room for the doubled grid used while the filter is built.
                    int size = binning > 1 ? 2 * (Pitch + Nx) * Ny : Pitch * Ny;
                    Scratch = new float[size];
                    PSF = new float[size];
                    valid_psf = false; // Need to regenerate the Fourier Transform of the Point Spread Function.
                }
            }
            if (!valid_psf)
            {
                PreparePsf();
            }

            // In-place run a 2-D FFT on a rectangular array of pixel data to convert it into
            //     a complex representation in Fourier space
            System.Threading.Tasks.Parallel.For( 0, hei, i =>
                RealFFT(imageFrame.Data, org + i * imageFrame.Width, Width, Scratch, (i * Pitch)));

            // In-place multiply the complex FFT of the PSF by the conjugate of the complex
            //     FFT of the image data. This does a complex transform of N columns of data.
            System.Threading.Tasks.Parallel.For( 0, (Pitch) / 2, i => ComplexConvoluton(Scratch, 2 * i, Pitch, Height, PSF, (2 * i) * Ny));

            // Transform the complex array back to real space and write it to the image
            System.Threading.Tasks.Parallel.For( 0, hei, i =>
                RealIFFT(imageFrame.Data, org + i * imageFrame.Width, Width, Scratch, (i * Pitch)));
        }

        // Define arrays to do complex arithmetic with iterated FFTs.
        private float[] GetTwiddleFactorArray(int nw)
        {
            // This is a quarter-wave cosine table. Sines are read as W[nw - k], and the final
            // entry is forced to exactly 0 so that cos(pi/2) has no rounding residue.
            float[] wx = new float[nw + 1];
            for (int i = 0; i < nw; i++)
            {
                wx[i] = (float)Math.Cos(Math.PI / 2 * i / nw);
            }
            wx[nw] = 0f;
            return wx;
        }

        /// <summary>
        /// n must be a power of two. Only the low log2(n) bits are reversed, so with n = 8, 1 maps
        /// to 4 and 3 maps to 6.
        /// </summary>
        private int BitReverse(int idx, int n)
        {
            int ref_bit = 1;
            int k = n >> 1;
            int idx_out = 0;
            // k comes out as 1/2 * the FFT length n.
            while (k > 0)
            {
                if ((idx & ref_bit) > 0)
                {
                    idx_out |= k;
                }
                ref_bit <<= 1;
                k >>= 1;
            }
            return idx_out;
        }

        private int[] GetBitReverseArray(int n)
        {
            int[] br = new int[n];
            for (int i = 0; i < n; i++)
            {
                br[i] = BitReverse(i, n);
            }
            return br;
        }


        /// <summary>
        /// Creates a PSF based on the current point spread function data - this does the interpolation.
        /// Do a 2-d FFT on the point spread function data (with zero-padding) and save the complex
        /// data in scratch memory.
        /// </summary>
        private void PreparePsf()
        {
            int[] holdBItrVals = bitr;
            float[] holdXTwiddles = Wx;
            float[] holdYTwiddles = Wy;
            // With binning, the filter is built on a grid twice as large in each direction and
            // later reduced to every other frequency. The originals are saved so they can be
            // restored after that reduction. Scratch and PSF were allocated as (4*Nx+4)*Ny floats,
            // which is exactly the doubled Pitch times the doubled Ny.
            if (Binning > 1)
            {
                Nx *= 2;
                Ny *= 2;
                Nwx = Nx / 4;
                Nwy = Ny / 4;
                bitr = GetBitReverseArray(Nx);
                Wx = GetTwiddleFactorArray(Nwx);
                Wy = GetTwiddleFactorArray(Nwy);
                Pitch = Nx + 2; // For arrays of real/complex pairs.
            }

            // Clear the PSF array for zero padding.
            for (int i = 0; i < PSF.Length; i++)
            {
                PSF[i] = 0f;
            }

            // Get the grid information from the seed - it's stored by column.
            int nx = PSeed[5];
            int nb = PSeed[6];
            int pitch = PSeed[7];

            // Interpolate the scale factor between the two closest wavelengths. Caller guanteed to give a PSeed
            // with at least 2 entries.
            int idx;
            float scale;
            // A wavelength outside the calibrated range is clamped to the nearest end value rather
            // than extrapolated.
            if (lambda <= PSeed[8])     // Use low end value
                scale = PSeed[9] * SeedScale;
            else if (lambda >= PSeed[6 + 2 * nx])   // Use high end value
                scale = PSeed[7 + 2 * nx] * SeedScale;
            else   // Interpolate, x0 < lambda < x1.
            {
                float x0, x1;
                x0 = PSeed[8];
                x1 = PSeed[10];
                idx = 10;
                for (int i = 1; i < nx; i++)
                {
                    if (x1 >= lambda) break;
                    x0 = x1;
                    idx += 2;
                    x1 = PSeed[idx];
                }
                // This is linear interpolation between neighbouring wavelength pairs. Wavelengths
                // sit at even indices from 8 and their values at the following odd index. For
                // example, with 500 mapping to 1000 and 600 mapping to 2000, a lambda of 550 gives
                // 1500 * SeedScale.
                scale = SeedScale * (PSeed[idx - 1] + (lambda - x0) / (x1 - x0) * (PSeed[idx + 1] - PSeed[idx - 1]));
            }
            // Choose a zero-padded size for the FFT to be a power of 2, allocate scratch memory for resulting
            // transformation of the calibration point spread function array.
            Nb = 8;
            while (Nb < NumIterations * nb) Nb <<= 1;  // Must be a power of 2, larger than the number of iterations times the original size.
            if (Scratch.Length < 2 * Nb * Nb)   // Allocate scratch array if necessary.
            {
                Scratch = new float[2 * Nb * Nb];
            }
            for (int i = 0; i < 2 * Nb * Nb; i++) Scratch[i] = 0f;   // Clear scratch array for zero padding.

            // Copy the PSF seed data into the lower left corner of the scratch array.
            int ip = Nb - (nb - 1) / 2;
            // The kernel samples start right after the wavelength pairs and are stored column by
            // column, nb*nb values in all.
            idx = 8 + 2 * nx;   // The first NB is data type,  the second is the grid size, number of wavelengths = NX,
                                // NB is the grid pitch, PITCH is the size of the PSF in terms of pixels
            double sum = 0.0;
            for (int col = 0; col < nb; col++)
            {
                int icol = (col + ip) % Nb; // Wrap the data into the lower left corner.
                for (int row = 0; row < nb; row++)
                {
                    int irow = (row + ip) % Nb;
                    // The sum of the raw seed values is kept so the scale can be made relative to
                    // the kernel's total, which is its DC term. A zero sum would make that
                    // division produce infinity.
                    sum += Scratch[2 * (icol * Nb + irow)] = PSeed[idx++];
                }
            }

            // Calculate more twiddle factors for 2D FFT.
            Nwb = Nb / 4;
            Wb = GetTwiddleFactorArray(Nwb);

            // Do the FFT
            for (int col = 0; col < Nb; col++)   // Transform along the columns.
            {
                BasicFFT(Scratch, 2 * col * Nb, 2, false);
            }
            for (int row = 0; row < Nb; row++)   // Transform along the rows.
            {
                BasicFFT(Scratch, 2 * row, 2 * Nb, false);
            }

            // The total of the starting function determines the overall signal level.
            scale /= (float)sum;

            // Divide by the PSF in Fourier space.
            for (int i = 0, j = 0; i < Nb * Nb; i++)
            {
                // The filter is the truncated series x + x^2 + ... + x^7 with x = -scale*H, which
                // approximates 1/(1+scale*H) - 1. The identity term is left out because RealIFFT
                // adds the result to the existing pixels rather than overwriting them. The result
                // is therefore an approximate division by (1 + scale*H).
                float x = -scale * Scratch[j];
                float y = -scale * Scratch[j + 1];
                float x0 = x;
                float y0 = y;
                // The loop runs NumIterations-1 times, and each pass computes x0 = (x0+1)*x.
                // Starting from x0 = x, the first pass gives x + x^2, and after six passes the sum
                // reaches x^7.
                for (idx = 1; idx < NumIterations; idx++)
                {
                    float x1 = x0 + 1;
                    x0 = x1 * x - y * y0;
                    y0 = x1 * y + y0 * x;
                }
                Scratch[j] = x0;
                Scratch[j + 1] = y0;
                j += 2;
            }

            // Reverse transform Fourier array back to normal space, (FFT along rows, then columns.)
            for (int row = 0; row < Nb; row++)
            {
                BasicFFT(Scratch, 2 * row, 2 * Nb, true);
            }
            for (int col = 0; col < Nb; col++)
            {
                BasicFFT(Scratch, 2 * col * Nb, 2, true);
            }

            Wb = null;

            // Copy the central Nb x Nb square into the center of the PSF array.
            for (int i = 0; i < Nx * Ny; i++)
            {
                PSF[i] = 0f;
            }

            for (int row = 0; row < Nb; row++)
            {
                // The Nb/2 row and column are left out of the copied kernel.
                if (row == Nb / 2) continue;    // Use twin peaks of the centraal spot to adjust scale.
                // The kernel samples are spaced pitch pixels apart on the image grid. Signed
                // offsets are wrapped so that negative offsets land at the top of the array.
                // Offsets outside plus or minus N/2 are dropped.
                int y = (row < Nb / 2 ? row : row - Nb) * pitch;
                if (y < Ny / 2 && y >= -Ny / 2)
                {
                    if (y < 0) y += Ny;
                    for (int col = 0; col < Nb; col++)
                    {
                        if (col == Nb / 2) continue;    // Use twin peaks of the centraal spot to adjust scale.
                        int x = (col < Nb / 2 ? col : col - Nb) * pitch;
                        if (x < Nx / 2 && x >= -Nx / 2)
                        {
                            if (x < 0) x += Nx;
                            PSF[y * Nx + x] = Scratch[2 * (col * Nb + row)];
                        }
                    }
                }
            }

            // Clear the scratch data array for zero-padding in the fft.
            for (int i = 0; i < Pitch * Ny; i++)
            {
                Scratch[i] = 0f;
            }

            // Perform the first of two 2-D FFT's to convert the Point Spread Function to Fourier space.
            for (int i = 0; i < Ny / 2; i += pitch)
            {
                RealFFT(PSF, i * Nx, Nx, Scratch, i * Pitch);  // Rows 0..N/2
            }
            // This walks the negative-offset rows down from the top, and stops before Ny/2, which
            // the loop above also excludes.
            for (int i = Ny - pitch; i > Ny / 2; i -= pitch)
            {
                RealFFT(PSF, i * Nx, Nx, Scratch, i * Pitch); // Rows N..N/2
            }

            // The second of two 2-D FFTs on the PSF. This is a complex transform of N columns.
            // All rows but the zeroeth row have been transformed and all columns transformed.
            for (int i = 0; i < Pitch / 2; i++)
            {
                int k = 2 * i;
                int j = k * Ny;
                ComplexFFT(Scratch, k, Pitch, Ny, PSF, j);
            }
            // This is set only after the whole filter is built, so a failure part-way leaves the
            // filter marked for rebuilding.
            valid_psf = true;

            // If the binning is 2, we need to divide the psf size (in fourier space) in half twice (remember that another
            // doubling was done to accomodate repetitions and approximating the point spread by narrow Gaussians.
            if (Binning > 1)
            {
                Nx /= 2;
                Ny /= 2;
                Nwx = Nx / 4;
                Nwy = Ny / 4;
                bitr = holdBItrVals;
                Wx = holdXTwiddles;
                Wy = holdYTwiddles;
                Pitch = Nx + 2;
                // In-place reduction to every other frequency (both row and column).
                for (int i = 0; i < Nx; i++)
                {
                    int k = i * Ny * 4;
                    int j = i * Ny * 2;
                    PSF[j] = PSF[k];
                    PSF[j + 1] = PSF[k + 1];
                    PSF[j + 2] = 0f;
                    PSF[j + 3] = 0f;
                    for (int ij = 4; ij < 2 * Ny; ij += 4)
                    {
                        PSF[j + ij] = PSF[k + 2 * ij];
                        PSF[j + ij + 1] = PSF[k + 2 * ij + 1];
                        PSF[j + ij + 2] = PSF[k + 2 * ij + 6];
                        PSF[j + ij + 3] = PSF[k + 2 * ij + 7];
                    }
                }
                // This zeroes the column that lies past the reduced set, which Correct still reads
                // as column Nx/2.
                for (int i = Nx * Ny * 2; i < (Nx + 1) * Ny * 2; i++)
                {
                    PSF[i] = 0f;
                }
            }
        }

        // An iterated radix 4 decimation FFT/IFFT, i-th bit.
        private void BasicButterfly(float[] x, int ix, int pitch, int block, int w_step)
        {
            int idx = 0;
            // This is one radix-2 stage over a block. The twiddle index runs past Nwb, so the
            // second quarter of the circle is derived from the same cosine table.
            for (int j = 0; j < block / 2; j++)
            {
                int k0 = pitch * j + ix;
                int k1 = pitch * (j + block / 2) + ix;

                float u0 = x[k0];
                float u1 = x[k0 + 1];
                float u2 = x[k1];
                float u3 = x[k1 + 1];

                x[k0] = u0 + u2;
                x[k0 + 1] = u1 + u3;

                float v0 = u0 - u2;
                float v1 = u1 - u3;
                float wr, wi;
                if (idx < Nwb)
                {
                    wr = Wb[idx];
                    wi = -Wb[Nwb - idx];
                }
                else
                {
                    wr = -Wb[2 * Nwb - idx];
                    wi = -Wb[idx - Nwb];
                }
                x[k1] = v0 * wr - v1 * wi;
                x[k1 + 1] = v1 * wr + v0 * wi;
                idx += w_step;
            }
        }

        public void BasicFFT(float[] x, int ix, int pitch, bool inverse)
        {
            int w_step = 1;
            // The inverse is computed as conjugate, forward transform, conjugate. The input is
            // conjugated and scaled by 1/Nb here, and the final stage conjugates back.
            if (inverse)
            {
                float scale = 1 / (float)Nb;
                int ic = ix;
                for (int i = 0; i < Nb; i++)
                {
                    x[ic] *= scale;
                    x[ic + 1] *= -scale;
                    ic += pitch;
                }
            }
            int block = Nb;
            while (block >= 4)
            {
                for (int i = 0; i < Nb; i += block)
                {
                    BasicButterfly(x, ix + pitch * i, pitch, block, w_step);
                }
                block >>= 1;
                w_step <<= 1;
            }
            int k = ix;
            for (int i = 0; i < Nb; i += 2)
            {
                float v0 = x[k];
                float v1 = x[k + 1];
                int k0 = k + pitch;
                float u0 = x[k0];
                float u1 = x[k0 + 1];
                x[k] = v0 + u0;
                x[k0] = v0 - u0;
                if (inverse)
                {
                    x[k + 1] = -v1 - u1;
                    x[k0 + 1] = -v1 + u1;
                }
                else
                {
                    x[k + 1] = v1 + u1;
                    x[k0 + 1] = v1 - u1;
                }
                k = k0 + pitch;
            }

            // Basic permutation/bit reversal
            for (int i = 0; i < Nb; i++)
            {
                int j = pitch * BitReverse(i, Nb) + ix;
                int k0 = pitch * i + ix;
                // Swapping only when j >= k0 moves each pair exactly once. Swapping twice would
                // undo the permutation.
                if (j >= k0)
                {
                    float tmp = x[k0];
                    x[k0] = x[j];
                    x[j] = tmp;

                    tmp = x[k0 + 1];
                    x[k0 + 1] = x[j + 1];
                    x[j + 1] = tmp;
                }
            }
        }

        // An iterated radix 4 decimation FFT followed by post-processing of the result to negate
        //  the negative frequencies for real input data. The array y needs to be (Nx+2) elements
        //  in length.
        private void RealButterfly(float[] x, int i, int m, int w_step)
        {
            // This step is true the first time around.
            float t0 = x[i + 1];
            // This is the k = 0 term. DC and Nyquist are packed into the real and imaginary slots
            // of element 0, which is why the arrays have pitch Nx+2.
            x[i + 1] = x[i] - x[i + m];
            x[i] = x[i] + x[i + m];
            x[i + m] = t0;
            x[i + m + 1] = -x[i + m + 1];
            int j = 2;
            int k = m + m - 2;
            int w_cnt = w_step;

            while (j < m)
            {
                float ur = x[i + j];
                float ui = x[i + j + 1];
                float vr = x[i + m + j];
                float vi = x[i + m + j + 1];

                // Complex product, first w
                float vwr = Wx[w_cnt];
                float vwi = -Wx[Nwx - w_cnt];

                float x0 = vr * vwr - vi * vwi;
                float x1 = vr * vwi + vi * vwr;

                x[i + j] = x0 + ur;
                x[i + j + 1] = x1 + ui;

                // Second w
                x0 = vi * vwi - vr * vwr;
                x1 = vr * vwi + vi * vwr;

                x[i + m + j] = x0 + ur;
                x[i + m + j + 1] = x1 - ui;

                j += 2;
                k -= 2;
                w_cnt += w_step;
            }
            // This reorders the upper half so that it is in the order the next stage expects.
            for (int j1 = m + 2, k1 = m + m - 2; j1 < k1; j1 += 2, k1 -= 2)
            {
                t0 = x[i + j1];
                x[i + j1] = x[i + k1];
                x[i + k1] = t0;
                t0 = x[i + j1 + 1];
                x[i + j1 + 1] = x[i + k1 + 1];
                x[i + k1 + 1] = t0;
            }
        }

        // An iterated radix 4 decimation IFFT for negative frequencies of a real-valued array.
        //  Code does not include divide by zero-th element.
        private void RealUnbutterfly(float[] x, int i, int m, int w_step)
        {
            // This undoes the reordering done at the end of RealButterfly before the inverse
            // butterflies run.
            for (int j = m + 2, k = m + m - 2; j < k; j += 2, k -= 2)
            {
                float s = x[i + j];
                x[i + j] = x[i + k];
                x[i + k] = s;

                s = x[i + j + 1];
                x[i + j + 1] = x[i + k + 1];
                x[i + k + 1] = s;
            }

            int j1 = 2;
            int k1 = m + m - 2;
            int w_cnt = w_step;

            while (j1 < m)
            {
                float ur = x[i + j1];
                float ui = x[i + j1 + 1];
                float vr = x[i + m + j1];
                float vi = x[i + m + j1 + 1];
                x[i + j1] = ur + vr;
                x[i + j1 + 1] = ui - vi;

                float wr = Wx[w_cnt];
                float wi = Wx[Nwx - w_cnt];
                float uvr = ur - vr;
                float uvi = ui + vi;
                x[i + m + j1] = uvr * wr - uvi * wi;
                x[i + m + j1 + 1] = uvr * wi + uvi * wr;

                j1 += 2;
                k1 -= 2;
                w_cnt += w_step;
            }

            float a = x[i];
            float b = x[i + 1];
            x[i] = a + b;
            x[i + 1] = 2f * x[i + m];
            x[i + m] = a - b;
            x[i + m + 1] = -2f * x[i + m + 1];
            return;
        }

        //Function performs in-place FFT of an array of length Nx of values and puts the results
        // in y, assuming that the original array is real valued The length of y does not have to be indentical
        // to the length of x -- the real and imaginary values of only the first wid columns of x are used.
        public void RealFFT(float[] x, int ix, int wid, float[] y, int iy)
        {
            // Call this function to fill real values and zero pad to the length of y.
            int yc = 0;

            // Prepare the Fourier Frequency mapping by this function rather than bit-reversing.
            // The fourier frequencies and and the fourier frequencies x-1 are separated by half
            // the length of the Fourier array. bitr[i] = i for i=0..3 and removed by the mapping.
            // Note: the array data was zero-padded to length NX in order to fill in the FFT.
            for (int i = 0; i < Nx; i += 4)
            {
                float u0 = bitr[i] < wid ? x[ix + bitr[i]] : 0f;
                float u1 = bitr[i + 1] < wid ? x[ix + bitr[i + 1]] : 0f;
                float u2 = bitr[i + 2] < wid ? x[ix + bitr[i + 2]] : 0f;
                float u3 = bitr[i + 3] < wid ? x[ix + bitr[i + 3]] : 0f;

                float v0 = u0 + u1;
                float v1 = u0 - u1;
                float v2 = u2 + u3;
                float v3 = u2 - u3;

                y[iy + yc++] = v0 + v2;
                y[iy + yc++] = v0 - v2;
                y[iy + yc++] = v1;
                y[iy + yc++] = -v3;
            }

            // On the first loop there is no pre-processing, and no branch in the code to compute the
            // rotation factors.
            int w_step = Nx >> 3;   // Actual value of w array is Nx>>2.


            int block = 8;
            while (block <= Nx)
            {
                for (int i = 0; i < Nx; i += block)
                {
                    RealButterfly(y, iy + i, block >> 1, w_step);
                }
                block <<= 1;
                w_step >>= 1;
            }

            // Nyquist is moved out of slot 1 into slot Nx, and the imaginary parts of DC and
            // Nyquist are zeroed. The result is Nx/2+1 complex values.
            y[iy + Nx] = y[iy + 1];
            y[iy + Nx + 1] = 0f;
            y[iy + 1] = 0f;
        }

        public void RealFFT(int[] x, int ix, int wid, float[] y, int iy)
        {
            // Call this function to fill real values and zero pad to the length of y.
            int yc = 0;

            // Prepare the Fourier Frequency mapping by this function rather than bit-reversing.
            // The fourier frequencies and and the fourier frequencies x-1 are separated by half
            // the length of the Fourier array. bitr[i] = i for i=0..3 and removed by the mapping.
            // Note: the array data was zero-padded to length NX in order to fill in the FFT.
            for (int i = 0; i < Nx; i += 4)
            {
                float u0 = bitr[i] < wid ? x[ix + bitr[i]] : 0;
                float u1 = bitr[i + 1] < wid ? x[ix + bitr[i + 1]] : 0;
                float u2 = bitr[i + 2] < wid ? x[ix + bitr[i + 2]] : 0;
                float u3 = bitr[i + 3] < wid ? x[ix + bitr[i + 3]] : 0;

                float v0 = u0 + u1;
                float v1 = u0 - u1;
                float v2 = u2 + u3;
                float v3 = u2 - u3;

                y[iy + yc++] = v0 + v2;
                y[iy + yc++] = v0 - v2;
                y[iy + yc++] = v1;
                y[iy + yc++] = -v3;
            }

            // On the first loop there is no pre-processing, and no branch in the code to compute the
            // rotation factors.
            int w_step = Nx >> 3;   // Actual value of w array is Nx>>2.


            int block = 8;
            while (block <= Nx)
            {
                for (int i = 0; i < Nx; i += block)
                {
                    RealButterfly(y, iy + i, block >> 1, w_step);
                }
                block <<= 1;
                w_step >>= 1;
            }

            y[iy + Nx] = y[iy + 1];
            y[iy + Nx + 1] = 0f;
            y[iy + 1] = 0f;
        }

        public void RealIFFT(int[] x, int ix, int wid, float[] y, int iy)
        {
            // Call this function to convert a Fourier array back to a real valued array in place.
            // First move the Nyquist element next to the zero-th element.
            int w_step = 1;
            // The packed layout that the butterflies expect is restored before inverting.
            y[iy + 1] = y[iy + Nx];

            int block = Nx;


            while (block >= 8)
            {
                for (int i = 0; i < Nx; i += block)
                {
                    RealUnbutterfly(y, iy + i, block >> 1, w_step);
                }
                block >>= 1;
                w_step <<= 1;
            }

            int j = 0;


            float scale = 1f / (float)Nx;
            for (int i = 0; i < Nx; i += 4)
            {
                float v0 = y[iy + j++];
                float v1 = y[iy + j++];
                float v2 = 2f * y[iy + j++];
                float v3 = 2f * y[iy + j++];

                float u0 = v0 + v1;
                float u1 = v0 - v1;
                float u2 = v2;
                float u3 = v3;

                // The result is added to the pixels, not stored over them. The int cast truncates
                // the correction toward zero, and pixels at or beyond wid are left unchanged.
                if (bitr[i] < wid) x[ix + bitr[i]] += (int)(scale * (u0 + u2));
                if (bitr[i + 1] < wid) x[ix + bitr[i + 1]] += (int)(scale * (u0 - u2));
                if (bitr[i + 2] < wid) x[ix + bitr[i + 2]] += (int)(scale * (u1 - u3));
                if (bitr[i + 3] < wid) x[ix + bitr[i + 3]] += (int)(scale * (u1 + u3));
            }
        }


        private void ComplexButterfly(Span<float> x, int i, int block, int w_step)
        {
            float x0 = x[i];
            float x1 = x[i + 1];
            float u0 = x[i + block];
            float u1 = x[i + block + 1];
            x[i] = x0 + u0;
            x[i + 1] = x1 + u1;
            x[i + block] = x0 - u0;
            x[i + block + 1] = x1 - u1;
            int j = 2;
            int w_cnt = w_step;
            // The twiddle angle is split into quarters so that only the cosine table is needed. At
            // w_cnt == Nwy the factor is -i, which is applied as a swap without any
            // multiplication.
            while (w_cnt < Nwy)
            {
                x0 = x[i + j];
                x1 = x[i + j + 1];
                u0 = x[i + block + j];
                u1 = x[i + block + j + 1];
                x[i + j] = x0 + u0;
                x[i + j + 1] = x1 + u1;

                float v0 = x0 - u0;
                float v1 = x1 - u1;

                float wr = Wy[w_cnt];
                float wi = -Wy[Nwy - w_cnt];
                x[i + block + j] = v0 * wr - v1 * wi;
                x[i + block + j + 1] = v1 * wr + v0 * wi;
                j += 2;
                w_cnt += w_step;

            }
            // NWY < W_CNT <= 2*NWY
            x0 = x[i + j];
            x1 = x[i + j + 1];
            u0 = x[i + block + j];
            u1 = x[i + block + j + 1];
            x[i + j] = x0 + u0;
            x[i + j + 1] = x1 + u1;
            x[i + block + j] = x1 - u1;                // Negative times the imaginary part of the twiddle factor
            x[i + block + j + 1] = u0 - x0;
            j += 2;
            w_cnt += w_step;
            while (w_cnt < 2 * Nwy)
            {
                x0 = x[i + j];
                x1 = x[i + j + 1];
                u0 = x[i + block + j];
                u1 = x[i + block + j + 1];
                x[i + j] = x0 + u0;
                x[i + j + 1] = x1 + u1;
                float v0 = x0 - u0;
                float v1 = x1 - u1;
                float wr = -Wy[2 * Nwy - w_cnt];
                float wi = -Wy[w_cnt - Nwy];
                x[i + block + j] = v0 * wr - v1 * wi;
                x[i + block + j + 1] = v1 * wr + v0 * wi;
                j += 2;
                w_cnt += w_step;
            }
        }

        // An iterated radix 4 decimation IFFT/IFFT, i-th bit. Since Nx = 4^m, the last step is not a radix 4 step.
        private void ComplexUnbutterfly(Span<float> x, int i, int block, int w_step)
        {
            float x0 = x[i];
            float x1 = x[i + 1];
            float u0 = x[i + block];
            float u1 = x[i + block + 1];
            x[i] = x0 + u0;
            x[i + 1] = x1 + u1;
            x[i + block] = x0 - u0;
            x[i + block + 1] = x1 - u1;
            int j = 2;
            int w_cnt = w_step;
            while (w_cnt < Nwy)
            {
                x0 = x[i + j];
                x1 = x[i + j + 1];
                u0 = x[i + block + j];
                u1 = x[i + block + j + 1];
                float wr = Wy[w_cnt];
                float wi = Wy[Nwy - w_cnt];
                float v0 = u0 * wr - u1 * wi;
                float v1 = u0 * wi + u1 * wr;
                x[i + j] = x0 + v0;
                x[i + j + 1] = x1 + v1;
                x[i + block + j] = x0 - v0;
                x[i + block + j + 1] = x1 - v1;
                j += 2;
                w_cnt += w_step;

            }
            // NWY < W_CNT <= 2*NWY
            x0 = x[i + j];
            x1 = x[i + j + 1];
            u0 = x[i + block + j];
            u1 = x[i + block + j + 1];
            x[i + j] = x0 - u1;                // Negative times the imaginary part of the twiddle factor
            x[i + j + 1] = x1 + u0;
            x[i + block + j] = x0 + u1;
            x[i + block + j + 1] = x1 - u0;
            j += 2;
            w_cnt += w_step;
            while (w_cnt < 2 * Nwy)
            {
                x0 = x[i + j];
                x1 = x[i + j + 1];
                u0 = x[i + block + j];
                u1 = x[i + block + j + 1];
                float wr= -Wy[2 * Nwy - w_cnt];
                float wi = Wy[w_cnt - Nwy];
                float v0 = u0 * wr - u1 * wi;
                float v1 = u0 * wi + u1 * wr;
                x[i + j] = x0 + v0;
                x[i + j + 1] = x1 + v1;
                x[i + block + j] = x0 - v0;
                x[i + block + j + 1] = x1 - v1;
                j += 2;
                w_cnt += w_step;
            }
        }

        public void ComplexConvoluton(float[] x, int ix, int p, int height, float[] y, int iy)
        {
            // Convert x into the Fourier domain, multiply x by the complex conjugate of y,
            //  and convert the result back into the real domain.

            // Assume 2 * Nx length, Load the two rows alternating.
            Span<float> w = stackalloc float[2 * Ny];
            int j = 0;
            for (int i = 0; i < height; i++)
            {
                w[j++] = x[ix + i * p];
                w[j++] = x[ix + i * p + 1];
            }
            // Rows past the frame height are zero-padded up to Ny.
            for (int i = height; i < Ny; i++)
            {
                w[j++] = 0f;
                w[j++] = 0f;
            }

            // Do the butterflies. First do w=1.
            int w_step = 1;
            int block = Ny;

            while (block >= 8)
            {
                for (int i = 0; i < Ny; i += block)
                {
                    ComplexButterfly(w, 2 * i, block, w_step);
                }
                block >>= 1;
                w_step <<= 1;
            }

            j = 0;
            // Now do the unscrambling, scale by Ny and conjugate while multiplying by y
            for (int i = 0; i < Ny; i += 4)
            {
                float x0 = w[j];
                float x1 = w[j + 1];
                float x2 = w[j + 2];
                float x3 = w[j + 3];
                float x4 = w[j + 4];
                float x5 = w[j + 5];
                float x6 = w[j + 6];
                float x7 = w[j + 7];

                float u0 = x0 + x4;
                float u1 = x1 + x5;
                float u2 = x2 + x6;
                float u3 = x3 + x7;

                float v0 = x0 - x4;
                float v1 = x1 - x5;
                float v2 = x6 - x2;       // Twiddle factor is -i
                float v3 = x3 - x7;

                w[j] = u0 + u2;
                w[j + 1] = u1 + u3;
                w[j + 2] = u0 - u2;
                w[j + 3] = u1 - u3;
                w[j + 4] = v0 + v3;
                w[j + 5] = v1 + v2;
                w[j + 6] = v0 - v3;
                w[j + 7] = v1 - v2;

                j += 8;
            }

            // This is a pointwise product with the filter column, scaled by 1/Ny to normalise the
            // inverse transform that follows.
            float scale = (float)(1.0 / Ny);
            for (int i = 0; i < 2 * Ny; i += 2)
            {
                float r = w[i];
                float im = w[i + 1];
                w[i + 1] = scale * (r * y[iy + i + 1] + im * y[iy + i]);    // y is the convolving function.
                w[i] = scale * (r * y[iy + i] - im * y[iy + i + 1]);
            }

            // Taking real values out of Fourier space always involves computing the conjugate of the
            // inverse transform and scaling by 1/Nx. The negative frequency images must be generated
            // using the optimized conjugate normal order FFT.

            // First the radix 4 butterflies.
            j = 0;
            for (int i = 0; i < Ny; i += 4)
            {
                float x0 = w[j];
                float x1 = w[j + 1];
                float x2 = w[j + 2];
                float x3 = w[j + 3];
                float x4 = w[j + 4];
                float x5 = w[j + 5];
                float x6 = w[j + 6];
                float x7 = w[j + 7];

                float u0 = x0 + x2;
                float u1 = x1 + x3;
                float u2 = x0 - x2;       // Real part of exponential with i.
                float u3 = x1 - x3;

                float v0 = x4 + x6;
                float v1 = x5 + x7;
                float v2 = x4 - x6;       // Twiddle factor is -i
                float v3 = x7 - x5;

                w[j] = u0 + v0;
                w[j + 1] = u1 + v1;
                w[j + 2] = u2 + v3;
                w[j + 3] = u3 + v2;
                w[j + 4] = u0 - v0;
                w[j + 5] = u1 - v1;
                w[j + 6] = u2 - v3;
                w[j + 7] = u3 - v2;

                j += 8;
            }

            // Now continue the rest of the butterflies.
            w_step = Ny >> 3;
            block = 8;
            while (block <= Ny)
            {
                for (int i = 0; i < Ny; i += block)
                {
                    ComplexUnbutterfly(w, 2 * i, block, w_step);
                }
                block <<= 1;
                w_step >>= 1;
            }

            // Plant the Result in the same place
            j = 0;
            // Only the frame's rows are written back. The padded rows are discarded.
            for (int i = 0; i < height; i++)
            {
                x[ix + i * p] = w[j++];
                x[ix + i * p + 1] = w[j++];
            }
        }

        /// <summary>
        /// This is the forward column transform only. It leaves c in the same order that
        /// ComplexConvoluton expects from y.
        /// </summary>
        public void ComplexFFT(float[] x, int ix, int p, int height, float[] c, int ic)
        {
            // Generate c as a copy of x in Fourier space.
            // Assume Nx length, Load the row data.
            int k = 0;
            int i;
            for (i = 0; i < height; i++)
            {
                c[ic + k++] = x[ix + i * p];
                c[ic + k++] = x[ix + i * p + 1];
            }

            // Fill out remainder of the row data.
            for (i = height; i < Ny; i++)
            {
                c[ic + k++] = 0f;
                c[ic + k++] = 0f;
            }

            // Do the butterflies. First do w=1.
            int w_step = 1;
            int block = Ny;

            while (block >= 8)
            {
                for (i = 0; i < Ny; i += block)
                {
                    ComplexButterfly(c, ic + 2 * i, block, w_step);
                }
                block >>= 1;
                w_step <<= 1;
            }

            k = 0;
            // Now do the unscrambling
            for (i = 0; i < Ny; i += 4)
            {
                float x0 = c[ic + k];
                float x1 = c[ic + k + 1];
                float x2 = c[ic + k + 2];
                float x3 = c[ic + k + 3];
                float x4 = c[ic + k + 4];
                float x5 = c[ic + k + 5];
                float x6 = c[ic + k + 6];
                float x7 = c[ic + k + 7];

                float u0 = x0 + x4;
                float u1 = x1 + x5;
                float u2 = x2 + x6;
                float u3 = x3 + x7;

                float v0 = x0 - x4;
                float v1 = x1 - x5;
                float v2 = x6 - x2;       // Twiddle factor is -i
                float v3 = x3 - x7;

                c[ic + k] = u0 + u2;
                c[ic + k + 1] = u1 + u3;
                c[ic + k + 2] = u0 - u2;
                c[ic + k + 3] = u1 - u3;
                c[ic + k + 4] = v0 + v3;
                c[ic + k + 5] = v1 + v2;
                c[ic + k + 6] = v0 - v3;
                c[ic + k + 7] = v1 - v2;

                k += 8;
            }
        }

        // Apply correction for Anti-Blooming in the Gains Adjustment Step
        public void PostProcess(ref IFrame imageFrame)
        {
            Correct(imageFrame);
            ((imageFrame as IFrameMetadata)!)?.SetMetadata(FrameMetadataKeys.BloomingCorrected, ProcessingStatus.Done);
        }
    }
}
