namespace ResultsLib._1D
    {
    using System;
    using System.Linq;
    using System.Windows;
    using EvsaLix.Results;
    using Fenreria.Interfaces.ResultEngine;
    using Fenreria.ResultEngine;

    /// <summary>
    /// A result calculation for the Gaussian for an X direction cross section.
    /// </summary>
    public class Gauss1DX : Calculation1D
        {
        private IResult _gaussHeightX, _gaussWidthX, _gaussCentroidX, _gaussDeltaCentroidX, _gaussDataX;
        private IResult _beamWidthX, _centroidX, _peakX;

        /// <summary>
        /// Constructor
        /// </summary>
        public Gauss1DX()
            {
            DefaultGroup = "gaussian1D";
            _gaussHeightX = AddResult( "gaussHeight1DCounts_XM_", ResultType.Counts );
            _gaussHeightX.Hide();
            _gaussWidthX = AddResult( "gaussWidth1D_XM_", ResultType.Distance1D );
            _gaussCentroidX = AddResult( "gaussCentroid1D_XM_", ResultType.PositionCoordinateX );
            _gaussDeltaCentroidX = AddResult( "gaussDeltaCentroid1D_XM_", ResultType.Distance1D );
            _gaussDataX = AddResult("GaussData1DX", ResultType.ArrayLine);
            _gaussDataX.Hide();
            }

        /// <summary>
        /// Initializes the Dependent Results which Peak, Centroid, and BeamWith for the X dimension.
        /// </summary>
        public override void InitializeDependentResults()
            {
            _beamWidthX = GetDependentResult("BeamWidth1DX");
            _peakX = GetDependentResult("Peak1DX");
            _centroidX = GetDependentResult("centroid1DX");
            }

        /// <summary>
        /// Performs the Calculate. Calculates the key gaussian values for the X dimension.
        /// The calculations are a bit complicated and are performed in  static method Gauss1DX.CalcGauss.
        /// </summary>
        public override void Calculate()
            {
            CalcGauss(HorizontalLine, _beamWidthX, _centroidX, _peakX, _gaussWidthX, _gaussCentroidX, _gaussHeightX, _gaussDeltaCentroidX,
                _gaussDataX, HorizontalLine.Start.X);
            }

        /// <summary>
        /// Calculates the Gauss used in X and Y calculations
        /// </summary>            
        public static void CalcGauss(IScanLine line, IResult beamWidth, IResult centroid, IResult peak, IResult gaussWidth, IResult gaussCentroid,
                        IResult gaussHeight, IResult deltaCentroid, IResult gaussData, double offset)
            {
            double centroidVal = centroid.Value.Value;
            // The starting guess takes the height from the peak, the center from the centroid, and
            // half the beam width as the width coefficient. That coefficient is the 1/e² radius in
            // the model peak·exp(-2x²/w²), so a beam width of 40 starts at w = 20.
            double[] fittedCoefficients = new double[3] { peak.Value.Value, centroidVal, beamWidth.Value.Value / 2.0 };

            double[,] calcFrame;
            // The fitter keeps this array rather than a copy, so the fitted values are read back
            // from fittedCoefficients itself after Fit. The tolerance of 0.001 replaces the
            // fitter's default.
            LevenbergMarquardtFitter1D mrq = new LevenbergMarquardtFitter1D(fittedCoefficients, line, 0.001);
            mrq.Fit();
            calcFrame = mrq.CalcFrame;

            // Correct the width for lines that are neither horizontal nor vertical
            double deltaX = Math.Abs(line.End.X - line.Start.X);
            double deltaY = Math.Abs(line.End.Y - line.Start.Y);
            if (!(deltaX == 0 || deltaY == 0))
                {
                // Only the width is corrected. Height and center stay in samples along the line.
                fittedCoefficients[2] = fittedCoefficients[2] * Math.Sqrt(deltaX * deltaX + deltaY * deltaY) / Math.Max(deltaX, deltaY);
                }

            // Assign fitted values to calculation results
            gaussWidth.Value = fittedCoefficients[2] * 2.0;
            gaussHeight.Value = fittedCoefficients[0];
            // The offset turns the sample index into image coordinates, so start X 100 and a
            // fitted center of 25.3 give 125.3. The delta below uses sample indices on both sides,
            // so it needs no offset.
            gaussCentroid.Value = fittedCoefficients[1] + offset;
            deltaCentroid.Value = fittedCoefficients[1] - centroidVal;

            // Create Line Plot Data
            int count = line.Count;
            // The fit read the line to its end, so rewind it before pairing each model value with
            // its image point.
            line.Reset();

            int[] ordinates = new int[count];
            Point[] points = new Point[count];
            int clippedValue = 0;

            for (int i = 0; i < count; ++i)
                {
                // Column 3 of the frame is the model value, rounded to whole counts.
                clippedValue = (int)Math.Round(calcFrame[i, LevenbergMarquardtFitter1D.INDEX_VALUE]);
                ordinates[i] = clippedValue >= 0 ? clippedValue : int.MaxValue; // if < 0, use maxvalue so it is out of plot
                points[i] = line.CurrentPoint;
                line.Advance();
                }
            gaussData.OValue = new ArrayLine(ordinates, points);
            }
        }

    /// <summary>
    /// Class for the Gaussian fit
    /// </summary>
    public class LevenbergMarquardtFitter1D
        {
        // Constants        
        private const int NDONE = 1;
        /// <summary>
        /// Fit stops after ITMAX passes even without convergence. NDONE is how many small-change
        /// steps trigger the final pass.
        /// </summary>
        private const int ITMAX = 25;

        // Members
        private int _lineCount;
        private int _nParameters, _nChangeableParameters;
        private bool[] _isParameterChangeable;
        private double[] _fittedCoefficients;       // input as estimate, output as result
        private double[,] _covarianceMatrix;
        private double[,] _curvatureMatrix;
        private double _chiSquared;
        private double[,] _calcFrame;

        // Constants for CalcFrame
        public const int INDEX_HEIGHT = 0;
        /// <summary>
        /// These are the column positions of CalcFrame as funcs fills them: the partials for
        /// height, centroid and width, then the model value.
        /// </summary>
        public const int INDEX_CENTROID = 1;
        public const int INDEX_WIDTH = 2;
        public const int INDEX_VALUE = 3;
        private IScanLine  _line;

        /// <summary>
        /// A new frame is allocated by every model evaluation, so it holds the frame for the
        /// coefficients of the most recent call.
        /// </summary>
        public double[,] CalcFrame { get { return _calcFrame; } }
        private double _tolerance = 0.1;

        /// <summary>
        /// Fit Marqueret
        /// </summary>
        /// <param name="fittedCoefficients">The Fitted Coefficients</param>
        /// <param name="line">The IScanLine to calculate</param>
        /// <param name="tolerance">Tolerance</param>
        public LevenbergMarquardtFitter1D(double[] fittedCoefficients, IScanLine line, double tolerance)
            {
            _line = line;
            _tolerance = tolerance;
            _lineCount = line.Count;
            _nParameters = fittedCoefficients.Length;
            _isParameterChangeable = new bool[_nParameters];

            _curvatureMatrix = new double[_nParameters, _nParameters];
            // The caller's array is kept by reference, and Fit writes its results into it.
            _fittedCoefficients = fittedCoefficients;
            _covarianceMatrix = new double[_nParameters, _nParameters];

            // All coefficients start free, and Hold fixes one.
            for (int i = 0; i < _nParameters; ++i)
                {
                _isParameterChangeable[i] = true;
                }

            }

        /// <summary>
        /// Hold the given coefficient to the given value.
        /// </summary>
        /// <param name="index"> coeficcient index to be held </param>
        /// <param name="value"> constant value</param>
        public void Hold(int index, double value)
            {
            // Hold and Free take effect at the next Fit, which counts the free coefficients when
            // it starts.
            _isParameterChangeable[index] = false;
            _fittedCoefficients[index] = value;
            }

        /// <summary>
        /// Free a fixed coefficient. Do nothing if it is free already.
        /// </summary>
        /// <param name="index"></param>
        public void Free(int index)
            {
            _isParameterChangeable[index] = true;
            }

        /// <summary>
        ///Levenberg-Marquardt method, attempting to reduce the value chiSquared of a fit between a set
        /// of data points and a nonlinear function. On input, fittedCoefficients contains the coefficients to be adjusted,
        ///stored in positions where _isParameterChangeable is true; the remaining array elements contain constant values.
        /// </summary>
        /// <returns> Iteration count </returns>
        public int Fit()
            {
            // al is the damping factor λ. Each accepted step divides it by 10, and each rejected
            // step multiplies it by 10 and restores the previous χ².
            int j, k, l, itst = 0;
            double al = 0.001;
            double ochisq;
            double[] atry = new double[_nParameters];
            double[] da = new double[_nParameters];
            double[] beta = new double[_nParameters];

            // number of free coefficients
            _nChangeableParameters = 0;
            for (j = 0; j < _nParameters; j++)
                {
                if (_isParameterChangeable[j])
                    {
                    _nChangeableParameters++;
                    }
                }

            double[,] oneda = new double[_nChangeableParameters, 1];
            double[,] covar = new double[_nChangeableParameters, _nChangeableParameters];

            // Initialization
            mrqcof(_fittedCoefficients, _curvatureMatrix, da);
            for (j = 0; j < _nParameters; ++j)
                {
                atry[j] = _fittedCoefficients[j];
                }
            ochisq = _chiSquared;

            for (k = 0; k < ITMAX; ++k)
                {
                // converged: final pass
                if (itst == NDONE)
                    {
                    // λ = 0 makes the next solve a plain normal-equations solve, and its inverse
                    // is kept as the covariance before returning.
                    al = 0.0;
                    }

                for (j = 0; j < _nChangeableParameters; ++j)
                    {
                    // covariance matrix to be the curvature matrix
                    for (l = 0; l < _nChangeableParameters; ++l)
                        {
                        _covarianceMatrix[j, l] = _curvatureMatrix[j, l];
                        }
                    // augment its diagonal elements
                    _covarianceMatrix[j, j] = _curvatureMatrix[j, j] * (1 + al);

                    for (l = 0; l < _nChangeableParameters; ++l)
                        {
                        covar[j, l] = _covarianceMatrix[j, l];
                        }
                    oneda[j, 0] = da[j];
                    }
                // attempt to solve the matrix
                gaussj(covar, oneda);
                // Copy the inverse back and take the solution as the step for the free
                // coefficients.
                for (j = 0; j < _nChangeableParameters; ++j)
                    {
                    for (l = 0; l < _nChangeableParameters; ++l)
                        {
                        _covarianceMatrix[j, l] = covar[j, l];
                        }
                    beta[j] = oneda[j, 0];
                    }
                if (al == 0.0)
                    {
                    covsrt(_covarianceMatrix);
                    covsrt(_curvatureMatrix);
                    return k;
                    }

                // Map the compact step onto the full coefficient list. Held coefficients keep
                // their values.
                for (j = 0, l = 0; l < _nParameters; ++l)
                    {
                    if (_isParameterChangeable[l])
                        {
                        atry[l] = _fittedCoefficients[l] + beta[j++];
                        }
                    }
                // The covariance matrix and beta serve as scratch space for the trial curvature
                // and gradient. They replace the accepted ones only if χ² improves.
                mrqcof(atry, _covarianceMatrix, beta);
                // This is the small-change test. With tolerance 0.001 and χ² = 5,000,000 the limit
                // is 5,000, and below χ² = 1 the limit stays at 0.001. A change this small counts
                // toward NDONE whether or not the step is accepted.
                if (Math.Abs(_chiSquared - ochisq) < Math.Max(_tolerance, _tolerance * _chiSquared))
                    {
                    ++itst;
                    }
                if (_chiSquared < ochisq)
                    {
                    al *= 0.1;
                    ochisq = _chiSquared;
                    for (j = 0; j < _nChangeableParameters; ++j)
                        {
                        for (l = 0; l < _nChangeableParameters; ++l)
                            {
                            _curvatureMatrix[j, l] = _covarianceMatrix[j, l];
                            }
                        da[j] = beta[j];
                        }
                    for (l = 0; l < _nParameters; ++l)
                        {
                        _fittedCoefficients[l] = atry[l];
                        }
                    }
                else
                    {
                    al *= 10.0;
                    _chiSquared = ochisq;
                    }
                }

            // This is reached only when ITMAX passes run out, and the matrices are then left
            // unsorted.
            return k;
            }

        /// <summary>
        /// Evaluates the curvature Matrix and the chiSquared at current values of the parameters A.
        /// </summary>
        private void mrqcof(double[] a, double[,] alpha, double[] beta)
            {
            int i, k, l, j, m;
            double ymod = 0.0;
            double wt, sig2i, dy;
            double[] dyda = new double[_nParameters];

            // Only the lower triangle is accumulated, and it is mirrored after the loop.
            for (j = 0; j < _nChangeableParameters; ++j)
                {
                for (k = 0; k <= j; ++k)
                    {
                    alpha[j, k] = 0.0;
                    }
                beta[j] = 0.0;
                }
            _chiSquared = 0.0;
            try
                {
                _calcFrame = new double[_lineCount, 4];
                }
            catch (OutOfMemoryException)
                {
                }
            if (_calcFrame == null)
                {
                GC.Collect();
                _calcFrame = new double[_lineCount, 4];
                }
            // funcs fills the model and its partials and reads the line to its end, so the line is
            // rewound afterwards.
            funcs(a, _calcFrame, _line);
            _line.Reset();
            int size = a.Length;
            for (i = 0; i < _lineCount; i++)
                {
                double v = _line.GetValueAndAdvance();
                ymod = _calcFrame[i, INDEX_VALUE];
                dy = v - ymod;
                for (j = 0; j < size; ++j)
                    {
                    dyda[j] = _calcFrame[i, j];
                    }
                for (j = 0, k = 0; k < size; ++k)
                    {
                    if (_isParameterChangeable[k])
                        {
                        wt = dyda[k];
                        for (l = 0, m = 0; m <= k; ++m)
                            {
                            if (_isParameterChangeable[m])
                                {
                                alpha[j, l++] += wt * dyda[m];
                                }
                            }
                        beta[j++] += dy * wt;
                        }
                    }
                // χ² is an unweighted sum of squared residuals, so every sample counts equally.
                _chiSquared += dy * dy;
                }
            for (j = 1; j < _nChangeableParameters; j++)
                {
                for (k = 0; k < j; k++)
                    {
                    alpha[k, j] = alpha[j, k];
                    }
                }
            }

        /// <summary>
        /// Expands in storage the covariance matrix a, by inserting rows and columns of zeroes.
        /// </summary>
        /// <param name="covar"></param>
        private void covsrt(double[,] covar)
            {
            // With every coefficient free, both loops leave the matrix unchanged. Otherwise held
            // coefficients get zero rows and columns, and the compact entries move to their full
            // positions.
            int k = _nChangeableParameters;
            int j;

            for (j = _nChangeableParameters; j < _nParameters; ++j)
                {
                for (int i = 0; i < j + 1; ++i)
                    {
                    covar[i, j] = covar[j, i] = 0.0;
                    }
                }
            k = _nChangeableParameters - 1;
            for (j = _nParameters - 1; j >= 0; --j)
                {
                if (_isParameterChangeable[j])
                    {
                    for (int i = 0; i < _nParameters; ++i)
                        {
                        Swap(ref covar[i, k], ref covar[i, j]);
                        }
                    for (int i = 0; i < _nParameters; ++i)
                        {
                        Swap(ref covar[k, i], ref covar[j, i]);
                        }
                    k--;
                    }
                }
            }

        /// <summary>
        /// Linear equation solution by Gauss-Jordan elimination. 
        /// On input, a is the curvature matrix. On output, a is replaced by its inverse,
        /// and column vector b is replaced by the corresponding set of solution vectors.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        private void gaussj(double[,] a, double[,] b)
            {
            int irow = 0;
            int icol = 0;
            int i, rowIndex, columnIndex, l, ll;
            double big, dum, piv;
            int arows = a.GetLength(0);
            int bcols = b.GetLength(1);
            int[] indxc = new int[arows];
            int[] indxr = new int[arows];
            int[] ipiv = new int[arows];

            for (i = 0; i < arows; ++i)
                {
                ipiv[i] = 0;
                }
            // This uses full pivoting. Each pass picks the largest remaining element among unused
            // rows and columns, and ipiv marks the columns already used.
            for (i = 0; i < arows; i++)
                {
                big = 0.0;
                for (rowIndex = 0; rowIndex < arows; rowIndex++)
                    {
                    if (ipiv[rowIndex] != 1)
                        {
                        for (columnIndex = 0; columnIndex < arows; columnIndex++)
                            {
                            if (ipiv[columnIndex] == 0 && Math.Abs(a[rowIndex, columnIndex]) >= big)
                                {
                                big = Math.Abs(a[rowIndex, columnIndex]);
                                irow = rowIndex;
                                icol = columnIndex;
                                }

                            }
                        }
                    }
                ++(ipiv[icol]);

                if (irow != icol)
                    {
                    for (l = 0; l < arows; ++l)
                        {
                        Swap(ref a[irow, l], ref a[icol, l]);
                        }
                    for (l = 0; l < bcols; ++l)
                        {
                        Swap(ref b[irow, l], ref b[icol, l]);
                        }
                    }
                indxr[i] = irow;
                indxc[i] = icol;
                // A zero pivot means the matrix is singular, and the method returns with a and b
                // only partly reduced.
                if (a[icol, icol] == 0.0)
                    {
                    return;
                    }
                piv = 1.0 / a[icol, icol];
                a[icol, icol] = 1.0;
                for (l = 0; l < arows; l++)
                    {
                    a[icol, l] *= piv;
                    }
                for (l = 0; l < bcols; l++)
                    {
                    b[icol, l] *= piv;
                    }
                for (ll = 0; ll < arows; ll++)
                    {
                    if (ll != icol)
                        {
                        dum = a[ll, icol];
                        a[ll, icol] = 0.0;
                        for (l = 0; l < arows; l++)
                            {
                            a[ll, l] -= a[icol, l] * dum;
                            }
                        for (l = 0; l < bcols; l++)
                            {
                            b[ll, l] -= b[icol, l] * dum;
                            }
                        }
                    }
                }
            // Undo the column interchanges in reverse order of pivoting to recover the inverse.
            for (l = arows - 1; l >= 0; l--)
                {
                if (indxr[l] != indxc[l])
                    {
                    for (ll = 0; ll < arows; ll++)
                        {
                        Swap(ref a[ll, indxr[l]], ref a[ll, indxc[l]]);
                        }
                    }
                }
            }

        /// <summary>
        /// Another version of method gaussj without right-hand side vectors.
        /// On output, a is replaced by its matrix inverse.
        /// </summary>
        /// <param name="a"></param>
        private void gaussj(double[,] a)
            {
            // b has zero columns, so only the inverse is produced.
            double[,] b = new double[a.GetLength(0), 0];
            gaussj(a, b);
            }

        // C# does not have C's macro
        private static void Swap<T>(ref T lhs, ref T rhs)
            {
            T temp = lhs;
            lhs = rhs;
            rhs = temp;
            }

        /// <summary>
        /// Calculate the model values and their partial derivatives
        /// </summary>
        private void funcs(double[] a, double[,] calcFrame, IScanLine line)
            {
            int j;

            int size = a.Length;
            double peak = a[0];
            double centroid = a[1];
            double width = a[2];

            // A zero width would divide by zero, so the frame is left as allocated, with all
            // zeros.
            if (width == 0.0)
                {
                return;
                }
            int k = 0;

            double oneOverWidth = 1.0 / width;
            double oneOverWidth_2 = oneOverWidth * oneOverWidth;
            double oneOverWidth_3 = oneOverWidth * oneOverWidth_2;
            double expity = 0;
            double x = 0;
            line.Reset();
            for (j = 0; j < _lineCount; j++)
                {
                double counts = (double)line.GetValueAndAdvance();
                // x is measured in sample indices from the center. For example, peak 1000, width
                // 10 and x = 10 give exponent -2 and a model value of about 135.3.
                x = k - centroid;
                double x_x = x * x;
                double exponent = -2.0 * x_x * oneOverWidth_2;
                expity = Math.Exp(exponent);
                calcFrame[k, INDEX_WIDTH] = 4.0 * peak * x_x * oneOverWidth_3 * expity;    //partial of v WRT width
                calcFrame[k, INDEX_CENTROID] = 4.0 * peak * x * oneOverWidth_2 * expity;        //partial deriv of v WRT centroid
                calcFrame[k, INDEX_HEIGHT] = expity;                        //partial of v WRT height
                calcFrame[k, INDEX_VALUE] = peak * expity;
                ++k;
                }
            }



        }
    }
