namespace GarmeNia {

    public class Conversions {

        public static double[] Mbradford
            = new double[] { 0.8951, 0.2664, -0.1614, -0.7502, 1.7135, 0.0367, 0.0389, -0.0685, 1.0296 };

        public static double[] Mbradford_inv
            = new double[] { 0.9869929, -0.1470543, 0.1599627, 0.4323053, 0.5183603, 0.0492912, -0.0085287, 0.0400428, 0.9684867 };
        public static double[] Mrgb2xyz
            = new double[] { 41.24, 35.76, 18.05, 21.26, 71.52, 7.22, 1.93, 11.92, 95.05 };
        public static double[] Mxyz2rgb
            = new double[] { 0.03241, -0.0153740, -0.004986, -0.009692, 0.01876, 0.000416, 0.000556, -0.00204, 0.01057 };

        public static double[] diag(double[] a) {
            double[] outp = new double[9];
            for (int j = 0; j < 9; j++) outp[j] = 0.0;
            outp[0] = a[0];
            outp[4] = a[1];
            outp[8] = a[2];
            return outp;
        }

        public static double[] matmult(double[] a, double[] b) {
            double[] r = new double[9];
            for (int i = 0; i < 3; ++i) {
                for (int j = 0; j < 3; ++j)
                    r[i * 3 + j] = 0.0f;
                for (int j = 0; j < 3; ++j)
                    for (int k = 0; k < 3; ++k)
                        r[i * 3 + j] += (a[3 * i + k] * b[3 * k + j]);
            }
            return r;
        }

        public static double[] arrmult(double[] a, double[] b) {
            double[] r = new double[3];
            for (int j = 0; j < 3; ++j) {
                r[j] = 0.0f;
                for (int k = 0; k < 3; ++k)
                    r[j] += (a[j * 3 + k] * b[k]);
            }
            return r;
        }

        public static double[] yxy2xyz(double Y, double x, double y) {
            double val1, val3;
            val1 = x * Y / y;
            val3 = (1 - x - y) * Y / y;
            double[] outp = new double[3] { val1, Y, val3 };
            return outp;
        }

        public static void k2xy(double kelvin, ref double x, ref double y) {
            if (kelvin < 1667.0) x = y = 0.33;
            else if (kelvin <= 2222) {
                x = -(2.661239e8 / System.Math.Pow(kelvin, 3))
                    - (234358.0 / System.Math.Pow(kelvin, 2))
                    + (877.6956 / kelvin)
                    + 0.17991;
                y = -1.1063814 * System.Math.Pow(x, 3)
                    - 1.3481102 * System.Math.Pow(x, 2)
                    + 2.18555832 * x
                    - 0.20219683;
            }
            else if (kelvin <= 4000) {
                x = -(2.661239e8 / System.Math.Pow(kelvin, 3))
                    - (234358.0 / System.Math.Pow(kelvin, 2))
                    + (877.6956 / kelvin)
                    + 0.17991;

                y = -0.9549476 * System.Math.Pow(x, 3)
                    - 1.37418593 * System.Math.Pow(x, 2)
                    + 2.09137015 * x
                    - 0.16748867;
            }
            else if (kelvin <= 25000) {
                x = -(3.0258469e9 / System.Math.Pow(kelvin, 3))
                    + (2.1070379e6 / System.Math.Pow(kelvin, 2))
                    + (222.6347 / kelvin)
                    + 0.24039;
                y = 3.081758 * System.Math.Pow(x, 3)
                    - 5.8733867 * System.Math.Pow(x, 2)
                    + 3.75112997 * x
                    - 0.37001483;
            }
            else
                x = y = 0.33;

        }

        public static void kt2xy(double kelvin, double tint, ref double x, ref double y) {
            double fudge = 0.08;
            k2xy(kelvin, ref x, ref y);
            y -= (fudge * tint / 100.0);
            x += ((fudge / 2.0) * tint / 100.0);
        }

        public static int FindInterpIndex(double val) {
            int x = 0;
            int n = ConversionsData.revidx.Length;
            if (val < ConversionsData.revidx[0]) val = ConversionsData.revidx[0];
            if (val > ConversionsData.revidx[n - 1]) val = ConversionsData.revidx[n - 1];
            for (int i = 0; i < n - 1; ++i) {
                if ((ConversionsData.revidx[i] <= val) && (ConversionsData.revidx[i + 1] >= val)) {
                    x = i;
                }
            }
            return x;
        }

        public static void GetTableVal(ref double[] val, int x, int y, int z) {
            for (int i = 0; i < 3; i++)
                val[i] = ConversionsData.revtable[x, y, z, i];
        }

        public static void GetColorTempFromWB(ref double kelvin, ref double tint, double r, double g, double b) {
            int r0, r1, g0, g1, b0, b1;
            r0 = FindInterpIndex(r);
            r1 = r0 + 1;
            g0 = FindInterpIndex(g);
            g1 = g0 + 1;
            b0 = FindInterpIndex(b);
            b1 = b0 + 1;

            double[] val = new double[3];
            double[] v000 = new double[3], v001 = new double[3], v010 = new double[3], v011 = new double[3], v100 = new double[3], v101 = new double[3], v110 = new double[3], v111 = new double[3];
            GetTableVal(ref v000, r0, g0, b0);
            GetTableVal(ref v001, r0, g0, b1);
            GetTableVal(ref v010, r0, g1, b0);
            GetTableVal(ref v011, r0, g1, b1);
            GetTableVal(ref v100, r1, g0, b0);
            GetTableVal(ref v101, r1, g0, b1);
            GetTableVal(ref v110, r1, g1, b0);
            GetTableVal(ref v111, r1, g1, b1);

            double xd = (r - ConversionsData.revidx[r0]) / (ConversionsData.revidx[r1] - ConversionsData.revidx[r0]);
            double yd = (g - ConversionsData.revidx[g0]) / (ConversionsData.revidx[g1] - ConversionsData.revidx[g0]);
            double zd = (b - ConversionsData.revidx[b0]) / (ConversionsData.revidx[b1] - ConversionsData.revidx[b0]);

            double c000 = (1 - xd) * (1 - yd) * (1 - zd);
            double c001 = (1 - xd) * (1 - yd) * zd;
            double c010 = (1 - xd) * yd * (1 - zd);
            double c011 = (1 - xd) * yd * zd;
            double c100 = xd * (1 - yd) * (1 - zd);
            double c101 = xd * (1 - yd) * zd;
            double c110 = xd * yd * (1 - zd);
            double c111 = xd * yd * zd;

            for (int i = 0; i < 3; i++) {
                val[i] = c000 * v000[i] + c001 * v001[i] + c010 * v010[i] + c011 * v011[i] + c100 * v100[i] + c101 * v101[i] + c110 * v110[i] + c111 * v111[i];
            }
            if ((!double.IsNaN(val[0])) && (!double.IsNaN(val[1])) && (!double.IsNaN(val[2]))) {
                kelvin = val[0];
                tint = val[1];
            }
        }

        public static void GetWBFromColorTemp(ref double r, ref double g, ref double b, double kelvin, double tint) {
            double outscale = 1.0;
            double mx, my, inScale;
            mx = my = 0.0;
            //Use Daylight balance as source point, this is the balance at
            //1, 1, 1 in camera RGB space
            double clrmin = 0.4, clrmax = 10.0;
            double a = (r + g + b) / 3.0;
            k2xy(6500, ref mx, ref my);
            double[] dayMp = yxy2xyz(100.0, mx, my);

            kt2xy(kelvin, tint, ref mx, ref my);
            double[] currMp = yxy2xyz(100.0, mx, my);

            double[] tmp1 = arrmult(Mbradford, currMp);
            double[] tmp2 = arrmult(Mbradford, dayMp);

            for (int i = 0; i < 3; i++)
                tmp2[i] = tmp2[i] / tmp1[i];

            double[] matsrc = diag(tmp2);

            double[] Rmat = matmult(Mbradford_inv, matmult(matsrc, Mbradford));
            double[] wbold = new double[3] { 1, 1, 1 };
            double[] tmp = arrmult(Mrgb2xyz, wbold);
            double[] wbnew = arrmult(Mxyz2rgb, arrmult(Rmat, tmp));

            inScale = (wbnew[0] + wbnew[1] + wbnew[2]) / 3.0;
            for (int i = 0; i < 3; i++)
                wbnew[i] *= a / inScale;

            r = ((wbnew[0] < clrmin) ? clrmin : (wbnew[0] > clrmax) ? clrmax : wbnew[0]);
            g = ((wbnew[1] < clrmin) ? clrmin : (wbnew[1] > clrmax) ? clrmax : wbnew[1]);
            b = ((wbnew[2] < clrmin) ? clrmin : (wbnew[2] > clrmax) ? clrmax : wbnew[2]);
            r *= outscale;
            g *= outscale;
            b *= outscale;

            if (System.Math.Abs(r - 1.0) < 2e-4) r = 1.0;
            if (System.Math.Abs(g - 1.0) < 2e-4) g = 1.0;
            if (System.Math.Abs(b - 1.0) < 2e-4) b = 1.0;
        }
    }

}
