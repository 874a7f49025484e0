namespace ResultsLib.Gaussian
{
    using Fenreria.Interfaces.ResultEngine;
    using System;
    using System.Threading.Tasks;
    using System.Windows;

    /// <summary>
    /// Levenberg-Marquardt fit of a rotated two-dimensional Gaussian with five parameters in INDEX_
    /// order: height, X centroid, X half width, Y centroid, Y half width. The caller's coefficient
    /// array is updated in place. Only pixels covered by the line segments are evaluated or fitted.
    /// </summary>
    public class Fitmrq
    {
        // Definitions to create Gaussian profile data array
        public const int INDEX_HEIGHT = 0;      // Height - in counts
        public const int INDEX_CENTROIDX = 1;    // X centroid - in pixels
        public const int INDEX_WIDTHX = 2;      // WidthX - in microns
        public const int INDEX_CENTROIDY = 3;   // Y centroid - in pixels
        public const int INDEX_WIDTHY = 4;      // WidthY - in microns
        /// <summary>
        /// Slot 5 holds the model value. Slots 0 to 4 hold the per-pixel terms that mrqcof uses as
        /// derivatives for the matching parameter.
        /// </summary>
        public const int INDEX_VALUE = 5;       // Gaussian fit value - in counts

        /// <summary>
        /// Once the chi-squared change falls below tolerance, NDONE such iterations must occur
        /// before the final zero-lambda pass.
        /// </summary>
        private const int NDONE = 4; /* Number of extra its. after convergence */
        /// <summary>
        /// Without convergence, fit stops after ITMAX iterations and returns 25, keeping the last
        /// accepted parameters.
        /// </summary>
        private const int ITMAX = 25; /* Maximum number of iterations. */

        private int _nParameters; // total number of parameters
        private int _nChangeableParameters; // can be held constant, few is possible ?
        private bool[] _isParameterChangeable; // is parameter changeable ?
        private double[] _fittedCoefficients; // coefficients of the fit
        private double[,] _covarianceMatrix;
        private double[,] _curvatureMatrix;
        private double _angle; // orientation angle (radians) for rotated gaussian
        private double _chiSquared; // slight statistic quality indicator                                  

        private ILineCollection _lines; // Line we perform the fit on
        private double _tolerance = 0.000001; // fit tolerance

        private double[,,] _calcFrame;
        public double[,,] CalcFrame
        {
            get
            {
                return _calcFrame;
            }
        }

        public Fitmrq(double[] fittedCoefficients, double angle, ILineCollection lines,
            double tolerance, int frameWidth, int frameHeight)
        {
            _fittedCoefficients = fittedCoefficients;
            _angle = angle;
            _lines = lines;
            _tolerance = tolerance;
            _nParameters = fittedCoefficients.Length; // total number of parameters

            _isParameterChangeable = new bool[_nParameters]; // process parameters

            _curvatureMatrix = new double[_nParameters, _nParameters];
            _covarianceMatrix = new double[_nParameters, _nParameters];

            // The third dimension holds the six slots named by the INDEX_ constants.
            _calcFrame = new double[frameWidth, frameHeight, 6];

            for (int k = 0; k < _nParameters; k++)
            {
                // Nothing in this class clears these flags. All five parameters are therefore
                // always fitted, and covsrt leaves the matrices in their order.
                _isParameterChangeable[k] = true; // initally true for all
            }
        }

        /// <summary>
        /// fit - this routine has been borrowed and edited from NRC
        /// Levenberg-Marquardt method, attempting to follow the code described
        /// in "Numerical Recipes in C", 2nd Ed. Cambridge U. Press.
        /// This function takes x data, y data and the initial guesses for slope, intercept, sigma
        /// and fits using Marquardt's method. On OUTPUT _fittedParameters contains the fitted values
        /// covarianceMatrix ... the diagonal elements of this array will contain the variances in the fitting
        /// parameters, the off diagonal elements contain the cross- variances between the fitted parameters.
        /// the varium "chiSquared" returns the chi squared probability that the data are fit by the current
        /// gauss_fitted_paVectors
        /// </summary>
        public int fit()
        {
            int j, k, l;
            int its = 0;
            int done = 0;
            // alamda starts at 0.001. It is divided by 10 after each accepted step and multiplied
            // by 10 after each rejected one.
            double alamda = 0.001, chiq, ochisq;
            Double[] parameterGuess = new Double[_nParameters];
            Double[] atry = new Double[_nParameters], da = new Double[_nParameters];

            _nChangeableParameters = 0;
            for (j = 0; j < _nParameters; j++)
            {
                if (_isParameterChangeable[j])
                {
                    _nChangeableParameters++;
                }
            }

            // gaussj takes a two-dimensional right-hand side, so the step vector is carried as a
            // single-column matrix.
            double[,] temp = new double[_nChangeableParameters, 1];
            double[,] covarSym = new double[_nChangeableParameters, _nChangeableParameters]; // alpha 

            // Evaluates the starting guess. This fills _curvatureMatrix and da and sets
            // _chiSquared, which becomes the first reference value.
            mrqcof(_fittedCoefficients, _curvatureMatrix, da); // Initialization, derivatives. Load design matrix.


            for (j = 0; j < _nParameters; j++)
            {
                parameterGuess[j] = _fittedCoefficients[j]; // Initialize parameter guess values
            }

            ochisq = _chiSquared; // copy last chiSquared

            for (its = 0; its < ITMAX; its++)
            { //Evaluate alpha and beta. 
              //And calculate X
                if (done == NDONE)
                {
                    // With zero lambda the matrix inverted on this pass is the unscaled curvature,
                    // so _covarianceMatrix ends up as the covariance estimate.
                    alamda = 0; /* Last pass. Use zero alamda.*/
                }
                for (j = 0; j < _nChangeableParameters; j++) //Alter linearized fitting matrix, by augmenting diagonal elements.
                {
                    for (k = 0; k < _nChangeableParameters; k++)
                    {
                        _covarianceMatrix[j, k] = _curvatureMatrix[j, k];
                    }
                    // Scaling the diagonal by 1 + lambda moves the step between a Gauss-Newton
                    // step (small lambda) and a short gradient step (large lambda).
                    _covarianceMatrix[j, j] = _curvatureMatrix[j, j] * (1.0 + alamda);

                    for (k = 0; k < _nChangeableParameters; k++)
                    {
                        covarSym[j, k] = _covarianceMatrix[j, k]; // copy curve to covsym array
                    }

                    temp[j, 0] = da[j];
                }

                // Afterwards covarSym holds the inverse and temp holds the step. A zero pivot
                // makes gaussj return early with both only partly reduced.
                gaussj(covarSym, temp); // Matrix solution. break up for multidimensional array

                for (j = 0; j < _nChangeableParameters; j++)
                {
                    for (k = 0; k < _nChangeableParameters; k++)
                    {
                        _covarianceMatrix[j, k] = covarSym[j, k];
                    }

                    atry[j] = temp[j, 0]; // needed because gausj is expecting y to be double[][] where in this case it gets double[].
                }

                if (done == NDONE)
                {
                    covsrt(_covarianceMatrix);
                    covsrt(_curvatureMatrix);
                    /* Convergence. Clean up. */
                    return its;
                }
                // The step vector lists changeable parameters only, so l walks the step while j
                // walks all parameters.
                for (l = 0, j = 0; j < _nParameters; j++)
                {
                    if (_isParameterChangeable[j]) // if this parameter can be adjusted
                    {
                        parameterGuess[j] = _fittedCoefficients[j] + atry[l++];
                    }
                }

                //Did the trial succeed?
                mrqcof(parameterGuess, _covarianceMatrix, atry); // evaluate function equation and create temp arrays covarSym and atry
                // This counts towards convergence whether or not the trial is then accepted.
                // Example: with tolerance 0.001 and chi-squared 5,000,000, the threshold is 5000.
                if (Math.Abs(_chiSquared - ochisq) < Math.Max(_tolerance, _tolerance * _chiSquared))
                {
                    /* period to stop iterations after convergence detected. */
                    done++;
                }


                if (_chiSquared < ochisq) // Success, accept the new solution.
                {
                    alamda *= 0.1;
                    ochisq = _chiSquared;
                    for (j = 0; j < _nChangeableParameters; j++)
                    {
                        for (k = 0; k < _nChangeableParameters; k++)
                        {
                            _curvatureMatrix[j, k] = _covarianceMatrix[j, k];
                        }
                        da[j] = atry[j];
                    }

                    for (l = 0, j = 0; j < _nParameters; j++)
                    {
                        _fittedCoefficients[j] = parameterGuess[j];
                    }
                }
                else // Failure, increase alambda and return
                {
                    alamda *= 10.0;
                    // On a rejected trial, chi-squared returns to the accepted value. The next
                    // pass rebuilds its matrices from the unchanged _curvatureMatrix and da.
                    _chiSquared = ochisq;
                }

            } // end its

            return its;
        }

        /// <summary>
        /// fits gaussian parameterization to data set
        /// </summary>
        /// <param name="a"></param>
        /// <param name="alpha"></param>
        /// <param name="beta"></param>
        private void mrqcof(double[] a, double[,] alpha, double[] beta)
        {
            int i, j, k, l, m;

            double sig2i, dy;
            double[] dyda = new double[_nParameters];
            // For the changeable parameters, alpha sums products of derivatives and beta sums
            // residual times derivative, with every pixel weighted 1. _chiSquared becomes the sum
            // of squared residuals. Only the lower triangle of alpha is zeroed and summed.
            for (j = 0; j < _nChangeableParameters; j++)
            {
                for (k = 0; k <= j; k++)
                {
                    alpha[j, k] = 0.0; // Initialize (symmetric) alpha
                }
                beta[j] = 0.0; // and beta.
            }

            _chiSquared = 0.0;
            // Must run first: it fills _calcFrame with model values and derivative terms for a,
            // which the loop below reads.
            funcsRot(a, _calcFrame);

            int numberOfParameters = a.Length;
            int[] data = _lines.Data;
            int frameWidth = _lines.FrameWidth;
            // Loop over data
            foreach (var line in _lines.Lines)
            {
                Point start = line.Start;
                int y = (int)start.Y;
                int endSegment = (int)line.End.X + 1;
                for (int i2 = (int)start.X; i2 < endSegment; i2++)
                {
                    // Measured data is row-major with _lines.FrameWidth as the stride, while
                    // _calcFrame is indexed [x, y].
                    dy = (data[y * frameWidth + i2] - _calcFrame[i2, y, INDEX_VALUE]); // diff data from data vector - curve from temp function 
                    for (j = 0; j < numberOfParameters; j++)
                    {
                        dyda[j] = _calcFrame[i2, y, j];
                    }

                    for (l = 0, m = 0; m < numberOfParameters; m++)
                    {
                        if (_isParameterChangeable[m])
                        {
                            sig2i = dyda[m]; //i.e. 1/(sigma**2) * dyda

                            //Curvature matrix, only changeable parameters needed. 
                            for (k = 0, j = 0; j <= m; j++)
                            {
                                if (_isParameterChangeable[j])
                                {
                                    alpha[l, k++] += sig2i * dyda[j]; //+= is ok because alpha is zeroed above.
                                }
                            }
                            beta[l++] += dy * sig2i;
                        }
                    }
                    _chiSquared += dy * dy; //chi squared value
                } // end for each row
            }

            // Mirrors the lower triangle summed above into the upper one, so gaussj sees a full
            // symmetric matrix.
            for (j = 1; j < _nChangeableParameters; j++) // Fill in the symmetric side... fills in lower triangle, but this is OK
            {
                for (k = 0; k < j; k++)
                {
                    alpha[k, j] = alpha[j, k];
                }
            }
        }

        /// <summary>
        /// Expand in storage a covariance matrix. This table was built with only two "changeable" parameters,
        /// i.e. fitting paramaters. Given that number of parameters, expand the matrix in place.
        /// </summary>
        /// <param name="covar"></param>
        private void covsrt(double[,] covar)
        {
            // Spreads a square block sized by the changeable count over the full matrix. Rows and
            // columns of fixed parameters are zeroed, then changeable ones are swapped back to
            // their own indices, starting from the last. With all parameters changeable, every
            // swap is with itself.
            int j;
            /*extend covar to _nParameters by _nParameters. Same as NR covsrt but with zero based indexing*/
            for (int i = _nChangeableParameters; i < _nParameters; i++)
            {
                for (j = 0; j < i + 1; j++)
                {
                    covar[i, j] = covar[j, i] = 0.0;
                }
            }

            //Rearrange to put paramaters back into the right order
            int k = _nChangeableParameters - 1;
            for (j = _nParameters - 1; j >= 0; j--)
            {
                if (_isParameterChangeable[j])
                {
                    for (int i = 0; i < _nParameters; i++)
                    {
                        Swap(ref covar[i, k], ref covar[i, j]);
                    }
                    for (int i = 0; i < _nParameters; i++)
                    {
                        Swap(ref covar[k, i], ref covar[j, i]);
                    }
                    k--;
                }
            }

        }

        /// <summary>
        /// solution of linear system by gauss jordan elimination
        /// Solves A X = B for a matrix A. On input, a is a matrix of coefficients or 
        /// "design matrix". A is destroyed in the computation. b (singular columns) on input is the
        /// right hand side vector of equations to be solved. On Input, vector b must contain the
        /// right hand side B. On output, A is replaced by its matrix inverse, and b is replaced by
        /// vector x. Matrix a is n by m physycal and mp is n by p physical.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        private void gaussj(double[,] a, double[,] b)
        {
            // Gauss-Jordan elimination with full pivoting. a is replaced by its inverse and b by
            // the solution.
            int i, icol = 0, irow = 0, j, k, l, ll;
            double big, dum, pivinv;

            /* n by n matrix is passed in as a which is only changeable parameters squared */

            // The integers used for pivoting (swapping [row,column] colums)
            int[] indexc = new int[a.GetLength(0)];
            int[] indexr = new int[a.GetLength(0)];

            // The array used to avoid re-pivoting
            int[] ipiv = new int[a.GetLength(0)];

            j = 0;
            while (j < a.GetLength(0))
            {
                ipiv[j++] = 0;
            }

            for (i = 0; i < a.GetLength(0); i++)
            { /* Main loop over the columns to be reduced. */
                big = 0.0;
                for (j = 0; j < a.GetLength(0); j++)
                { /* This is the pivoting part of the code. */
                    if (ipiv[j] != 1)
                    {
                        for (k = 0; k < a.GetLength(0); k++)
                        {
                            if (ipiv[k] == 0)
                            {
                                // Using >= with big starting at 0 means some unused entry is
                                // always chosen, even an all-zero one. The zero check below
                                // handles that case.
                                if (Math.Abs(a[j, k]) >= big)
                                {
                                    big = Math.Abs(a[j, k]);
                                    irow = j;
                                    icol = k;
                                }
                            }
                        }
                    }
                }

                // Marks the column as used so it is not chosen as a pivot again.
                ++(ipiv[icol]);

                /* We now have the pivot element, so we interchange rows, if needed,
                 * to put the pivot element on the diagonal.  The columns are not
                 * physically interchanged, only relabeled: indxc[i], the column of
                 * the ith pivot element, is the ith column that is reduced, while
                 * indxr[i] is the row in which that pivot element was originally
                 * located.  If indxr[i] != indxc[i] there is an implied column
                 * interchange.  With this form of bookkeeping, the solution b's will
                 * end up in the correct order, and the inverse matrix will be
                 * scrambled by columns.
                 */
                if (irow != icol)
                {

                    for (l = 0; l < a.GetLength(0); l++)
                    {
                        Swap(ref a[irow, l], ref a[icol, l]);
                    }

                    for (l = 0; l < b.GetLength(1); l++)
                        Swap(ref b[irow, l], ref b[icol, l]);
                }

                indexr[i] = irow;
                indexc[i] = icol;

                // For a singular matrix it returns at once, leaving a and b partly reduced, and no
                // error is reported.
                if (a[icol, icol] == 0.0)
                {
                    return; /* Singular */
                }

                pivinv = 1.0 / a[icol, icol];

                a[icol, icol] = 1.0;

                for (l = 0; l < a.GetLength(0); l++)
                {
                    a[icol, l] *= pivinv;
                }

                for (l = 0; l < b.GetLength(1); l++)
                {
                    b[icol, l] *= pivinv;
                }

                for (ll = 0; ll < a.GetLength(0); ll++)
                { /* Next, we reduce the rows... */
                    if (ll != icol)
                    { /* ...except for the pivot one, of course. */
                        dum = a[ll, icol];
                        a[ll, icol] = 0.0;
                        for (l = 0; l < a.GetLength(0); l++)
                        {
                            a[ll, l] -= a[icol, l] * dum;
                        }
                        for (l = 0; l < b.GetLength(1); l++)
                        {
                            b[ll, l] -= b[icol, l] * dum;
                        }
                    }
                }
            }

            /* right here. This is the end of the main loop over columns of
             * the reduction.  It only remains to unscramble the solution in
             * view of the column interchanges.  We do this by interchanging
             * pairs of columns in the reverse order that the permutation was
             * built up.
             */
            for (l = a.GetLength(0) - 1; l >= 0; l--)
            {
                if (indexr[l] != indexc[l])
                {
                    for (k = 0; k < a.GetLength(0); k++)
                    {
                        Swap(ref a[k, indexr[l]], ref a[k, indexc[l]]);
                    }
                }
            }
        }

        /// <summary>
        /// Perform gauss jordan elision algorithm.
        /// </summary>
        /// <param name="a"></param>
        private void gaussj(double[,] a)
        {
            // b has no columns, so only a is inverted.
            double[,] b = new double[a.GetLength(0), 0];
            gaussj(a, b);
        }

        private static void Swap<T>(ref T lhs, ref T rhs)
        {
            T temp;
            temp = lhs;
            lhs = rhs;
            rhs = temp;
        }

        private void funcsRot(double[] matrix, double[,,] calcFrame)
        {
            double matrix0 = matrix[0];
            double matrix1 = matrix[1];
            double matrix2 = matrix[2];
            double matrix3 = matrix[3];
            double matrix4 = matrix[4];

            // These terms are computed once per call so that each pixel costs a single Exp. The
            // exponent is -4 times the quadratic form of the rotated ellipse.
            double sinangle = Math.Sin(_angle);
            double sin2angle = Math.Sin(2 * _angle);
            double sinsq = sinangle * sinangle;
            double cos2angle = Math.Cos(_angle);
            double cossq = cos2angle * cos2angle;
            double temp1 = cossq / (2.0 * matrix2 * matrix2) + sinsq / (2.0 * matrix4 * matrix4);
            double temp6 = -sin2angle / (4.0 * matrix2 * matrix2) + sin2angle / (4.0 * matrix4 * matrix4);
            double temp4 = sinsq / (2.0 * matrix2 * matrix2) + cossq / (2.0 * matrix4 * matrix4);
            double wx3 = matrix2 * matrix2 * matrix2;
            double wy3 = matrix4 * matrix4 * matrix4;
            double temp7 = 4.0 * sinsq / wy3;
            double temp8 = 4.0 * cossq / wx3;
            double temp9 = 4.0 * sin2angle / wy3;
            double temp10 = 4.0 * sin2angle / wx3;


            // Each line writes only its own row segment of calcFrame, so the parallel writes stay
            // apart as long as line segments do not overlap.
            Parallel.ForEach(_lines.Lines, (ILineDef line) =>
            {
                
                Point start = line.Start;
                int y = (int)start.Y;
                double bottom = y - matrix3;
                double temp11 = temp4 * bottom * bottom;
                double temp12 = temp6 * bottom * 2.0;
                double temp13 = temp6 * bottom * 8.0;
                double temp14 = temp4 * bottom;
                double temp15 = temp14 * 8.0;
                double temp16 = 4.0 * sinsq * bottom * bottom / wx3; // 4*(sin**2)*(b**2)/wX**3
                double temp17 = 4.0 * cossq * bottom * bottom / wy3; // 4*(cos**2)*(b**2)/wY**3
                int endSegment = (int)line.End.X + 1;
                for (int j = (int)start.X; j < endSegment; j++) // Loop over data
                {
                    double deltaX = j - matrix1;
                    double deltaXsquared = deltaX * deltaX;
                    // On axis, with bottom 0 and deltaX equal to the half width w, the value is
                    // height times e^-2, about 0.135 times height. The width parameter is
                    // therefore the 1/e² radius.
                    double tempFactor = matrix0 * Math.Exp(-4 * (temp1 * deltaXsquared + temp12 * deltaX + temp11));
                    calcFrame[j, y, INDEX_VALUE] = tempFactor; // Value
                        // The centroid slots are the derivative of the value with respect to that
                        // centroid.
                        calcFrame[j, y, INDEX_CENTROIDX] = tempFactor * (temp13 + 8 * temp1 * deltaX); // x centroid
                        calcFrame[j, y, INDEX_CENTROIDY] = tempFactor * (8 * temp6 * deltaX + temp15); // y centroid
                        calcFrame[j, y, INDEX_WIDTHX] = tempFactor * (temp16 + temp8 * deltaXsquared - temp10 * deltaX * bottom); // x width
                        calcFrame[j, y, INDEX_WIDTHY] = tempFactor * (temp17 + temp7 * deltaXsquared + temp9 * deltaX * bottom); // y width
                        // Dividing out the height gives the derivative of the value with respect
                        // to height.
                        calcFrame[j, y, INDEX_HEIGHT] = tempFactor / matrix0; // height
                } // end j loop
            });
        }
    }
}
