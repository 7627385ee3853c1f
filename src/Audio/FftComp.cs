/*
 * Computes a single-sided magnitude spectrum of a fixed-length window taken from a sample buffer.
 * The constructor fixes the window length n and its base-2 bit count. ComputeFft copies the window
 * into real and imaginary work arrays, runs the butterfly stages in place, puts the results into
 * natural order with BitRev, and writes scaled magnitudes for the first n/2 bins. BitRev and
 * ComputeFft both keep their working values in instance fields.
 */
using System;
using System.Linq;

namespace PrisaZo.Audio
{
    /// <summary>
    /// Encapsulates a Fourier Transform
    /// </summary>
    class FftComp
    {
        private int n, n2, nu, nu1, j2, j1, k;
        private float[] xre, xim;
        private float tr, ti, p, arg, c, s;

        public FftComp(int iLengthOfBufferToFft)
        {
            n = iLengthOfBufferToFft;
            // This is a truncated base-2 logarithm: n = 1024 gives nu = 10, which is both the
            // number of butterfly stages and the number of bits BitRev reverses.
            nu = (int)( Math.Log(n) / Math.Log(2) );
            xre = new float[n];
            xim = new float[n];
        }

        /// <summary>
        /// Sets out a float[] array of FFT of the specified buffer and returns the maximum magnitude
        /// </summary>
        public float ComputeFft(short[] x, int iOffset, float[] iFft)
        {
            n2 = n / 2;
            nu1 = nu - 1;

            for (int i = 0; i < n; i++)
            {
                // Reading wraps modulo the source length, so a window that starts near the end of
                // x continues from its start.
                xre[i] = x[(i + iOffset) % x.Length];
                xim[i] = 0;
            }

            int l;
            int lIndex = 0;
            
            for (l = 0; l < nu; l++)
            {
                while (lIndex < n)
                {
                    for (int i = 1; i <= n2; ++i)
                    {
                        // The twiddle exponent comes from the bit-reversed high bits of the index.
                        // After each stage, nu1 drops by one and n2 halves.
                        p = BitRev(lIndex >> nu1);

                        arg = 2.0f * (float)Math.PI * p / n;
                        c = (float)Math.Cos(arg);
                        s = (float)Math.Sin(arg);

                        tr = xre[lIndex + n2] * c + xim[lIndex + n2] * s;
                        ti = xim[lIndex + n2] * c - xre[lIndex + n2] * s;

                        xre[lIndex + n2] = xre[lIndex] - tr;
                        xim[lIndex + n2] = xim[lIndex] - ti;

                        xre[lIndex] += tr;
                        xim[lIndex] += ti;

                        lIndex++;
                    }
                    lIndex += n2;
                }

                lIndex = 0;
                nu1--;
                n2 /= 2;
            }

            lIndex = 0;

            while (lIndex < n)
            {
                int r = BitRev(lIndex);
                if (r > lIndex)
                {
                    tr = xre[lIndex];
                    ti = xim[lIndex];

                    xre[lIndex] = xre[r];
                    xim[lIndex] = xim[r];

                    xre[r] = tr;
                    xim[r] = ti;

                }
                lIndex++;
            }

            // Bin 0 is divided by n only. Bins 1 to n/2-1 are doubled, so iFft needs at least n/2
            // entries.
            iFft[0] = (float)Math.Sqrt(xre[0] * xre[0] + xim[0] * xim[0]) / n;

            // Max value
            float max = iFft[0];

            for (int i = 1; i < n / 2; i++)
            {
                iFft[i] = (2 * (float)Math.Sqrt(xre[i] * xre[i] + xim[i] * xim[i])) / n;

                max = Math.Max(max, iFft[i]);
            }

            return max;
        }

        /// <summary>
        /// Reverses the lowest nu bits of the given index
        /// </summary>
        private int BitRev(int j)
        {
            j1 = j;
            k = 0;

            for (int i = 1; i <= nu; ++i)
            {
                j2 = j1 / 2;
                // j1 - 2*j2 is the lowest bit of j1, which is appended to k; with nu = 3, j = 6
                // (110) yields k = 3 (011).
                k = 2 * k + j1 - 2 * j2;
                j1 = j2;
            }

            return k;
        }
    }
}
