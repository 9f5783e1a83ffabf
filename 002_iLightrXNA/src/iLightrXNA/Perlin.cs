/*
 * Gradient noise in one, two and three dimensions, with octave sums. The permutation table p and
 * gradient tables g1, g2 and g3 are filled from the instance's own Random by _init, which runs on
 * the first noise call through the start flag. For each coordinate, _setup finds the lattice cell
 * and the fractional offsets. The corner gradients are dotted with those offsets and blended along
 * an s-curve. The public methods add n octaves, multiplying the coordinates by beta each time and
 * dividing each term by a scale that grows by alpha.
 */
using System;


namespace iLightrXNA
{
	internal class Perlin
	{
        /// <summary>
        /// Lattice size 256; BM masks cell indices into 0..255.
        /// </summary>
        private const int B = 0x100;
        private const int BM = 0xff;
        
        /// <summary>
        /// Added before truncation so that inputs down to -4096 stay positive and the int cast acts
        /// as floor. For example, -0.25 becomes 4095.75, which gives cell 4095 &amp; 255 = 255 and
        /// fraction 0.75.
        /// </summary>
        private const int N = 0x1000;
        
        private const int NP = 12;
        private const int NM = 0xfff;

        /// <summary>
        /// Sized 2B+2 so that sums such as p[i + by0], with both parts up to 255, stay in range.
        /// _init copies the first half into the second.
        /// </summary>
        private int[] p = new int[B + B + 2];
        private double[,] g3 = new double[B + B + 2, 3];
        private double[,] g2 = new double[B + B + 2, 2];
        private double[] g1 = new double[B + B + 2 ];
        /// <summary>
        /// Cleared by the first noise call, which then fills the tables.
        /// </summary>
        private bool start = true;

        private static double s_curve(double t) {
            // Computes 3t²-2t³: 0, 0.5 and 1 map to themselves, and the slope is zero at both
            // ends.
            return t * t * (3d - 2d * t);
        }

        private static double _lerp(double t, double a, double b) {
            return a + t * (b - a);
        }

        private void _setup(int i, ref int b0, ref int b1, ref double r0, ref double r1, double[] vec) {
            // Worked case: 3.7 gives t = 4099.7, b0 = 3, b1 = 4, r0 = 0.7 and r1 = -0.3.
            double t = vec[i] + N;
            b0 = ((int) t) & BM;
            b1 = (b0 + 1) & BM;
            r0 = t - (int) t;
            r1 = r0 - 1d;
        }
        private Random rand = new Random();

        private static double at2(double rx, double ry, int i, double[,] q) {
            return rx * q[i,0] + ry * q[i,1];
        }

        private static double at3(double rx, double ry, double rz,int i, double[,] q) {
            return rx * q[i,0] + ry * q[i,1] + rz * q[i,2];
        }

        private double _noise1(double arg)
        {
            int bx0 = 0, bx1 = 0;
            double rx0 = 0, rx1 = 0;
            double[] vec = new double[1];
            vec[0] = arg;
            if (start)
            {
                start = false;
                _init();
            }
            _setup(0, ref bx0, ref bx1, ref rx0, ref rx1, vec);

            double sx = s_curve(rx0);
            // Each end's gradient times the signed distance to that end, so the noise is 0 at
            // every integer input.
            double u = rx0 * g1[(p[bx0])];
            double v = rx1 * g1[(p[bx1])];
            return _lerp(sx, u, v);           
        }

        private double _noise2(double[] vec)
        {
            int bx0 = 0, bx1 = 0, by0 = 0, by1 = 0, b00, b10, b01, b11;
            double rx0 = 0, rx1 = 0, ry0 = 0, ry1 = 0;
            if (start)
            {
                start = false;
                _init();
            }
            _setup(0, ref bx0, ref bx1, ref rx0, ref rx1, vec);
            _setup(1, ref by0, ref by1, ref ry0, ref ry1, vec);

            double sy, sx;
            // Hashes the x cell, then adds the y cell. The largest index is 255 + 255 = 510, which
            // fits the 514-entry table.
            int i = p[bx0], j = p[bx1];
            b00 = p[i + by0];
            b10 = p[j + by0];
            b01 = p[i + by1];
            b11 = p[j + by1];
            sx = s_curve(rx0);
            sy = s_curve(ry0);

            double u, v;
            
            u = _lerp(sx, at2(rx0, ry0, b00, g2), at2(rx1, ry0, b10, g2));
            v = _lerp(sx, at2(rx0, ry1, b01, g2), at2(rx1, ry1, b11, g2));

            return _lerp(sy, u, v);
        }

        private double _noise3(double[] vec) {
            int bx0 = 0, bx1 = 0, by0 = 0, by1 = 0, bz0 = 0, bz1 = 0;
            double rx0 = 0, rx1 = 0, ry0 = 0, ry1 = 0, rz0 = 0, rz1 = 0;

            if(start) {
                start = false;
                _init();
            }
            _setup(0, ref bx0, ref bx1, ref rx0, ref rx1, vec);
            _setup(1, ref by0, ref by1, ref ry0, ref ry1, vec);
            _setup(2, ref bz0, ref bz1, ref rz0, ref rz1, vec);

            int i = p[bx0];
            int j = p[bx1];

            int b00 = p[i + by0];
            int b10 = p[j + by0];
            int b01 = p[i + by1];
            int b11 = p[j + by1];

            double t  = s_curve(rx0);
            double sy = s_curve(ry0);
            double sz = s_curve(rz0);

            double a, b, c, d;
            double u;

            double sx;
            
            // b00 and the others are p entries, so at most 255; adding bz0 keeps the index at 510
            // or below.
            a = at3(rx0, ry0, rz0, b00 + bz0, g3);
            b = at3(rx1, ry0, rz0, b10 + bz0, g3);
            sx = _lerp(t, a, b);

            a = at3(rx0, ry1, rz0, b01 + bz0, g3);
            b = at3(rx1, ry1, rz0, b11 + bz0, g3);
            u = _lerp(t, a, b);

            // d blends the z0 face along y, and c below does the same for the z1 face. The last
            // lerp blends the two along z.
            d = _lerp(sy, sx, u);

            a = at3(rx0, ry0, rz1, b00 + bz1, g3);
            b = at3(rx1, ry0, rz1, b10 + bz1, g3);
            sx = _lerp(t, a, b);

            a = at3(rx0, ry1, rz1, b01 + bz1, g3);
            b = at3(rx1, ry1, rz1, b11 + bz1, g3);
            u = _lerp(t, a, b);

            c = _lerp(sy, sx, u);

            return _lerp(sz, d, c);
        }

        private void _normalize2(double[,] v, int i) {
            // Scales a gradient to unit length.
            double s = Math.Sqrt(v[i, 0] * v[i, 0] + v[i, 1] * v[i, 1]);
            v[i, 0] = v[i, 0] / s;
            v[i, 1] = v[i, 1] / s;
        }

        private void _normalize3(double[,] v, int i) {
            double s = Math.Sqrt(v[i, 0] * v[i, 0] + v[i, 1] * v[i, 1] + v[i, 2] * v[i, 2]);
            v[i, 0] = v[i, 0] / s;
            v[i, 1] = v[i, 1] / s;
            v[i, 2] = v[i, 2] / s;
        }

        private void _init() {
            int i, j, k;
            for(i = 0; i < B; i++) {
            	p[i] = i;

                // Next() % 512 gives 0..511, so after the shift and divide the values lie in [-1,
                // 1) in steps of 1/256.
                g1[i] = (double) ((rand.Next() % (B + B)) - B) / B;

                g2[i, 0] = (double) ((rand.Next() % (B + B)) - B) / B;

                g2[i, 1] = (double) ((rand.Next() % (B + B)) - B) / B;

                g3[i,0] = (double) ((rand.Next() % (B + B)) - B) / B;
                g3[i,1] = (double) ((rand.Next() % (B + B)) - B) / B;
                g3[i,2] = (double) ((rand.Next() % (B + B)) - B) / B;

                _normalize2(g2, i);

                _normalize3(g3, i);
            }

            // Swaps each entry from 255 down to 1 with a random index in 0..255.
            for(i = B - 1; i > 0; i--) {
                k = p[i];
                p[i] = p[j = rand.Next() % B];
                p[j] = k;
            }

            // Copies entries 0..257 into 256..513 so lookups past 255 wrap to the same values.
            for(i = 0; i < B + 2; i++) {
                p[B + i] = p[i];
                g1[B + i] = g1[i];
                for(j = 0; j < 2; j++) {
                    g2[B+i,j] = g2[i,j];

                }
                for(j = 0; j < 3; j++) {
                    g3[B+i,j] = g3[i,j];
                }
            }

        }

        /// <summary>
        /// With alpha 2, beta 2 and n 3 the result is noise(x) + noise(2x)/2 + noise(4x)/4. When n
        /// is 0 or less it returns 0. The local p hides the table field.
        /// </summary>
        public double PerlinNoise1D(double x, double alpha, double beta, int n) {
            int i;
            double val;
            double sum = 0;
            double p = x;
            double scale = 1;

            for(i = 0; i < n; i++) {
                val = _noise1(p);
                sum += val / scale; scale *= alpha;
                p *= beta;
            }
            return sum;

        }

        /// <summary>
        /// Same octave sum in 2D; the point array is scaled in place after each octave.
        /// </summary>
        public double PerlinNoise2D(double x, double y, double alpha, double beta, int n)
        {
        	int i;
            double val;
    double sum = 0;
    double[] p = new double[2];
    double scale = 1;
    p[0]=x;p[1]=y;

    for ( i = 0; i < n; i++ ) {
        val = _noise2(p);
        sum += val / scale;
        scale *= alpha;
        p[0] *= beta;p[1]*=beta;
    }

    return sum;
    }
        /// <summary>
        /// Same octave sum in 3D, with all three coordinates scaled by beta.
        /// </summary>
        public double PerlinNoise3D(double x,double y,double z,double alpha,double beta,int n)
    {
        int i;
        double val;
    double sum = 0;
    double[] p = new double[3];
    double scale = 1;
    p[0]=x;p[1]=y;p[2]=z;

    for ( i = 0; i < n; i++ ) {
        val = _noise3(p);
        sum += val / scale;
        scale *= alpha;
        p[0] *= beta;p[1]*=beta;p[2]*=beta;
    }
    return sum;
    }
	}
}
