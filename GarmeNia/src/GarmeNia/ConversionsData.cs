using System;

namespace GarmeNia
{
    /// <summary>
    /// The reverse white-balance table that Conversions.GetColorTempFromWB interpolates in.
    /// revidx holds the gain values of the grid, the same for red, green and blue.
    /// revtable[r, g, b] holds, for the gains revidx[r], revidx[g], revidx[b], the colour
    /// temperature and tint that Conversions.GetWBFromColorTemp turns into those gains, and the
    /// mean gain. A cell that no temperature and tint reach holds NaN.
    /// The table is worked out once from GetWBFromColorTemp itself.
    /// </summary>
    public static class ConversionsData
    {
        // The gain range GetWBFromColorTemp clamps to, with the steps growing by a fixed factor.
        private const double minGain = 0.4;
        private const double maxGain = 10.0;
        private const int gridSize = 49;

        // The temperatures k2xy models, and the tints that keep the chromaticity inside the
        // diagram.
        private const double minKelvin = 1667.0;
        private const double maxKelvin = 25000.0;
        private const double maxTint = 200.0;

        public static double[] revidx;
        public static double[,,,] revtable;

        static ConversionsData()
        {
            double step = Math.Pow(maxGain / minGain, 1.0 / (gridSize - 1));
            revidx = new double[gridSize];
            for (int i = 0; i < gridSize; i++)
            {
                revidx[i] = minGain * Math.Pow(step, i);
            }

            // Temperature and tint depend only on the ratios of the gains, and with the steps
            // growing by a fixed factor those depend only on the differences of the indices.
            // So each difference pair is solved once, on the cell farthest from the ends of the
            // range, where the clamping in GetWBFromColorTemp is least in the way.
            int span = 2 * gridSize - 1;
            double[,] kelvinByRatio = new double[span, span];
            double[,] tintByRatio = new double[span, span];
            for (int dg = 0; dg < span; dg++)
            {
                for (int db = 0; db < span; db++)
                {
                    int low = Math.Min(0, Math.Min(dg, db) - (gridSize - 1));
                    int high = Math.Max(0, Math.Max(dg, db) - (gridSize - 1));
                    int x = (gridSize - 1 - low - high) / 2;
                    double kelvin = double.NaN, tint = double.NaN;
                    if (high - low < gridSize &&
                        !Solve(revidx[x], revidx[x + dg - (gridSize - 1)], revidx[x + db - (gridSize - 1)], out kelvin, out tint))
                    {
                        kelvin = tint = double.NaN;
                    }
                    kelvinByRatio[dg, db] = kelvin;
                    tintByRatio[dg, db] = tint;
                }
            }

            revtable = new double[gridSize, gridSize, gridSize, 3];
            for (int x = 0; x < gridSize; x++)
            {
                for (int y = 0; y < gridSize; y++)
                {
                    for (int z = 0; z < gridSize; z++)
                    {
                        revtable[x, y, z, 0] = kelvinByRatio[y - x + gridSize - 1, z - x + gridSize - 1];
                        revtable[x, y, z, 1] = tintByRatio[y - x + gridSize - 1, z - x + gridSize - 1];
                        revtable[x, y, z, 2] = (revidx[x] + revidx[y] + revidx[z]) / 3.0;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the temperature and tint for which GetWBFromColorTemp, given gains of the same
        /// mean, gives r, g, b, by Newton steps from daylight. Works in mired (1e6 / kelvin), in
        /// which the gains change more evenly. False when the steps leave the modelled range or do
        /// not reach the gains.
        /// </summary>
        private static bool Solve(double r, double g, double b, out double kelvin, out double tint)
        {
            double mean = (r + g + b) / 3.0;
            double mired = 1e6 / 6500.0;
            double t = 0.0;
            kelvin = 1e6 / mired;
            tint = t;
            double error = double.MaxValue;

            for (int iteration = 0; iteration < 50; iteration++)
            {
                double fr, fb;
                Gains(mean, mired, t, out fr, out fb);
                double er = fr - r, eb = fb - b;
                error = Math.Max(Math.Abs(er), Math.Abs(eb));
                kelvin = 1e6 / mired;
                tint = t;
                if (error < 1e-6 * mean)
                {
                    break;
                }

                const double hm = 0.5, ht = 0.5;
                double fr1, fb1, fr2, fb2;
                Gains(mean, mired + hm, t, out fr1, out fb1);
                Gains(mean, mired, t + ht, out fr2, out fb2);
                double a11 = (fr1 - fr) / hm, a12 = (fr2 - fr) / ht;
                double a21 = (fb1 - fb) / hm, a22 = (fb2 - fb) / ht;
                double det = a11 * a22 - a12 * a21;
                if (det == 0.0 || double.IsNaN(det))
                {
                    return false;
                }
                double dm = (a22 * er - a12 * eb) / det;
                double dt = (a11 * eb - a21 * er) / det;

                // Long steps are shortened, so a step cannot jump across the model's range.
                double scale = Math.Max(Math.Abs(dm) / 50.0, Math.Abs(dt) / 50.0);
                if (scale > 1.0)
                {
                    dm /= scale;
                    dt /= scale;
                }
                mired -= dm;
                t -= dt;

                if (mired < 1e6 / maxKelvin || mired > 1e6 / minKelvin || Math.Abs(t) > maxTint)
                {
                    return false;
                }
            }
            // GetWBFromColorTemp rounds gains within 2e-4 of 1 to 1, so near those the gains
            // are met only that closely.
            return error < 5e-4;
        }

        // The red and blue gains GetWBFromColorTemp gives from gains whose mean is mean. Green
        // follows from the mean.
        private static void Gains(double mean, double mired, double tint, out double r, out double b)
        {
            double g = mean;
            r = b = mean;
            Conversions.GetWBFromColorTemp(ref r, ref g, ref b, 1e6 / mired, tint);
        }
    }
}
