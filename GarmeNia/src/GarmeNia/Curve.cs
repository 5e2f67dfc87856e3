/*
 * Encodes a transfer curve as one uint: the kind sits in bits 16–23 and the power is a numerator
 * (bits 8–15) over a denominator (bits 0–7), or, with bit 30 set, a whole power in the low 16
 * bits. ComputeCurve builds a code from a list index and a power through Index2Curve and Custom.
 * CurveIndex, CurvePower and CurvePowerEnabled decode a code. Private helpers convert samples
 * between linear and log, gamma, Cineon-style and parametric encodings.
 */
using System;
using Microsoft.Win32.SafeHandles;
using System.Windows;

namespace GarmeNia
{
	public class Curve {

	public static uint CURVE_TYPE_UNDEF = 0;
	public static uint CURVE_TYPE_LOG = 1;
	public static uint CURVE_TYPE_GAMMA = 2;
	public static uint CURVE_TYPE_ITU709  = 3;
	public static uint CURVE_TYPE_LINEAR  = 4;
	public static uint CURVE_TYPE_CINEON = 5;
	public static uint CURVE_TYPE_PARA = 6;
	public static uint CURVE_TYPE_CINE985 = 7;
	public static uint CURVE_TYPE_CSTYLE = 8;
	public static uint CURVE_TYPE_SLOG = 9;
    public static uint CURVE_TYPE_LOGC = 10;


	/// <summary>
	/// Static fields initialize in textual order, so these presets must follow the kinds they read.
	/// The last two arguments are numerator and denominator, e.g. 100/45 for CURVE_GAMMA_709.
	/// </summary>
	public static uint CURVE_LOG_90 = CURVE_TYPE (CURVE_TYPE_LOG, 90, 1);
	public static uint CURVE_PROTUNE = CURVE_TYPE (CURVE_TYPE_LOG, 113, 1);
	public static uint CURVE_GAMMA_2pt2  = CURVE_TYPE (CURVE_TYPE_GAMMA, 22, 10);
	public static uint CURVE_GAMMA_709  = CURVE_TYPE (CURVE_TYPE_ITU709, 100, 45);
	public static uint CURVE_CINEON_1pt7 = CURVE_TYPE (CURVE_TYPE_CINEON, 17, 10);
	public static uint CURVE_CINE985_1pt7= CURVE_TYPE (CURVE_TYPE_CINE985, 17, 10);
	public static uint CURVE_CINEON_1pt0 = CURVE_TYPE (CURVE_TYPE_CINEON, 1, 1);
	public static uint CURVE_LINEAR = CURVE_TYPE (CURVE_TYPE_LINEAR, 1, 1);
	public static uint CURVE_REDSPACE = CURVE_TYPE (CURVE_TYPE_PARA, 202, 4);
	public static uint CURVE_CSTYLE = CURVE_TYPE (CURVE_TYPE_CSTYLE, 1, 1);
	public static uint CURVE_SLOG = CURVE_TYPE (CURVE_TYPE_SLOG, 1, 1);
    public static uint CURVE_LOGC = CURVE_TYPE(CURVE_TYPE_LOGC, 1, 1);

	public static uint CURVE_DEFAULT = CURVE_GAMMA_2pt2;

	/// <summary>
	/// Powers above 255 are truncated and stored whole via CURVE_TYPE_EXT. Otherwise each fraction
	/// i/j with i and j in 1–255 is tried, denominator in the outer loop, keeping the first closest
	/// and stopping on an exact match. For 2.2 the search passes 9/4 and stops at 11/5; 113 gives
	/// 113/1, equal to CURVE_PROTUNE; 0 or below ends at 1/255.
	/// </summary>
	public static uint Custom (uint a, double p) {

			uint i, j;
			uint n=1, d=1;
			double bestDiff = 1000;

			if (p > 255) {
				return CURVE_TYPE_EXT (a, (uint) (p));
			}


			for (j=1; j<256 && bestDiff > 0; j++) {
				for (i=1; i<256 && bestDiff > 0; i++) {
					double diff;
					double ratio = (double) i / (double) j;
					diff =  Math.Abs(p - ratio);
					if (diff < bestDiff) {
						bestDiff = diff;
						n = i;
						d = j;
					}
				}
			}

			return CURVE_TYPE (a,n,d);

	}


	/// <summary>
	/// Takes log base b of i·(b−1)+1, so 0 maps to 0 and 1 to 1, and mirrors negative inputs;
	/// log2lin inverts it for nonnegative values.
	/// </summary>
	private static float lin2log(float i, float b) {
		return (float) (i >= 0 ? Math.Log10( i * (b - 1.0) + 1.0 ) / Math.Log10( b ) :
										-Math.Log10( -i * (b - 1.0) + 1.0 ) / Math.Log10(b));
	}


	/// <summary>
	/// Sign-preserving power, so negative samples mirror positive ones; lin2gam uses 1/p, e.g.
	/// lin2gam(0.25, 2) = 0.5.
	/// </summary>
	private static float  gam2lin (double i, double p) {
		return (float) (i >= 0 ?  Math.Pow (i, p) : -Math.Pow (-i, p));
	}
	private static float lin2gam (double i, double p) {
		double inv_p = (float) (1 / p);
		return (float) (i >= 0 ? Math.Pow(i, inv_p ) : -Math.Pow(-i, inv_p));
	}



	/// <summary>
	/// Delta is added before log10 so an input of 0 stays finite, and cineon2lin subtracts it after
	/// exponentiating, so the two are inverse for inputs above −delta; lin2cine985 has the same
	/// form.
	/// </summary>
	private static float lin2cineon(double i, float p) {

		double delta = Math.Pow( 10, -589.9999999999999 * (p/1.7)  * .002 * 1.0f/0.6 );
		i += delta;
		return (float) (0.6695992179863147 + (float)( Math.Log10(i) / ((p/1.7)*0.002 * 1.0f/0.6) ) / 1023.0);

	}
	private static float cineon2lin(double i, float p) {
		float delta = (float) Math.Pow(10, -589.9999999999999 * (p/1.7) * .002 * 1.0f/0.6 );
		return (float) Math.Pow( 10, (i - 0.6695992179863147) * 1023.0 * (p/1.7) * .002 * 1.0f/0.6 ) - delta;

	}

	private static float lin2cine985(double i, float p) {

		double delta = Math.Pow( 10, (0 - 890) * (p/1.7)  * .002 * 1.0f/0.6 );
		i += delta;
		return (float) (0.9628543499511242 + (float)( Math.Log10(i) / ((p/1.7)*0.002 * 1.0f/0.6) ) / 1023.0);

	}
	private static float cine9852lin(double i, float p) {
		float delta = (float) Math.Pow(10, (0 - 890) * (p/1.7) * .002 * 1.0f/0.6 );
		return (float) Math.Pow( 10, (i - 0.9628543499511242) * 1023.0 * (p/1.7) * .002 * 1.0f/0.6 ) - delta;

	}


	private static float para2lin(float i, int gain, int power) {

		if(i >= 1.0f)
			return (1.0f + (float) Math.Pow(( i  -1.0),  ( 1.0 / (power * 256.0)))) * gain;

		// mirror around 1.0 for values less than 1.0
		return (1.0f -  (float) Math.Pow((1.0-i), ( 1.0  / (power * 256.0)))) * gain;

	}

	/// <summary>
	/// Raises 1 − i/gain to the power power·256 (1024 for power 4); para2lin takes the matching
	/// root and rescales by gain.
	/// </summary>
	private static float lin2para(float i, int gain, int power) {

		return (1.0f -  (float) Math.Pow((1.0 - ( i / gain)), (power * 256)));

	}


	private static float log2lin(float i, float b) {
		return (float) ( (Math.Pow(b, i) - 1.0) / (b - 1.0) );
	}





	private static uint CURVE_TYPE(uint a, uint b, uint c) {
		return (a << 16) | (b << 8) | c;
	}



	// extended, pure digits for source and/or dest

	private static uint CURVE_TYPE_EXT(uint a, uint b)  {
		// Sets bit 30 (0x4000 << 16), which CurvePower tests before reading the low 16 bits back.
		return ((a | 0x4000) << 16) | b;
	}



	/// <summary>
	/// Exact preset matches come first, so log 90 gets 9 before the kind check would give 5. Other
	/// codes, including extended ones and ones carrying inputCurveNegative bits, fall back on bits
	/// 16–23, and unknown kinds give 0.
	/// </summary>
	public static int CurveIndex(uint curve) {

		if ( curve == Curve.Custom(Curve.Index2Curve(0), 2.2) )
			return 0;

		if ( curve == Curve.Custom(Curve.Index2Curve(1), 113) )
			return 1;

		if ( curve == Curve.Custom(Curve.Index2Curve(2), 1.7) )
			return 2;

		if ( curve == Curve.Custom(Curve.Index2Curve(3), 1.7) )
			return 3;

		if ( curve == Curve.Custom(Curve.Index2Curve(4), 1.0) )
			return 4;

		if ( curve == Curve.Custom(Curve.Index2Curve(1), 90) )
			return 9;

		if ( curve == Curve.CURVE_REDSPACE )
			return 10;

		if ( curve == Curve.CURVE_CSTYLE )
			return 11;

		if ( curve == Curve.CURVE_SLOG  )
			return 12;

		if ( curve == Curve.CURVE_LOGC  )
			return 13;

		if ((curve&0xff0000) >> 16 == (Curve.CURVE_TYPE_LOG)  )
			return 5;

		if ((curve&0xff0000) >> 16 == (Curve.CURVE_TYPE_GAMMA)  )
			return 6;

        if ((curve&0xff0000) >> 16 == (Curve.CURVE_TYPE_CINEON)  )
			return 7;

        if ((curve&0xff0000) >> 16 == (Curve.CURVE_TYPE_CINE985)  )
            return 8;

		return 0;
	}

	/// <summary>
	/// Indices 5–8 repeat the kinds of 0–3 with a power that Index2CurvePowerEnabled lets vary;
	/// unknown indices give gamma.
	/// </summary>
	public static uint Index2Curve(int index) {
		switch (index) {
		case 0: return CURVE_TYPE_GAMMA;
		case 1: return CURVE_TYPE_LOG;
		case 2: return CURVE_TYPE_CINEON;
		case 3: return CURVE_TYPE_CINE985;
		case 4: return CURVE_TYPE_LINEAR;
		case 5: return CURVE_TYPE_LOG;
		case 6: return CURVE_TYPE_GAMMA;
		case 7: return CURVE_TYPE_CINEON;
        case 8: return CURVE_TYPE_CINE985;
        case 9: return CURVE_TYPE_LOG;
		case 10: return CURVE_TYPE_PARA;
		case 11: return CURVE_TYPE_CSTYLE;
		case 12: return CURVE_TYPE_SLOG;
        case 13: return CURVE_TYPE_LOGC;

		}
		return CURVE_TYPE_GAMMA;
	}



	public static double Index2CurvePower(int index) {

		switch (index) {
		case 0: return 2.2;
		case 1: return 113;
		case 2: return 1.7;
		case 3: return 1.7;
		case 4: return 1;
		case 5: return 90;
		case 6: return 2.2;
		case 7: return 1.7;
        case 8: return 1.7;
		case 9: return 90;
		case 10: return 1;
		case 11: return 1;
		case 12: return 1;
		case 13: return 1;

		}
		return 1;
	}


	public static bool Index2CurvePowerEnabled(int index) {

		switch (index) {
		case 5: return true; // log
		case 6: return true; // gamma
		case 7: return true; // cineon
		case 8: return true; // cineon985
		}
		return false;
	}


	/// <summary>
	/// Named presets return their nominal power and the four fixed kinds return 0. Otherwise an
	/// extended code returns its stored integer and any other code returns numerator over
	/// denominator, e.g. 11/5 gives 2.2.
	/// </summary>
	public static double CurvePower(uint curve) {

		if(curve == CURVE_GAMMA_2pt2)
			return 2.2;

		if(curve == CURVE_PROTUNE)
			return 113;

        if(curve == CURVE_LOG_90)
            return 90;

		if(curve == CURVE_CINEON_1pt7)
			return 1.7;

        if (curve == CURVE_CINE985_1pt7)
            return 1.7;

		if(curve == CURVE_LINEAR)
			return 1;

		if (curve == CURVE_REDSPACE)
			return 0;

		if (curve == CURVE_CSTYLE)
			return 0;

	    if (curve == CURVE_SLOG)
			return 0;

        if (curve == CURVE_LOGC)
            return 0;


		if(((curve&0x40000000)) != 0)
			return curve & 0xffff;

		return (double) ((curve>>8)&0xff) / (double) ((curve)&0xff);

	}

	/// <summary>
	/// Only the kind decides, except that exact matches of the two fixed log presets return false.
	/// </summary>
	public static bool CurvePowerEnabled(uint curve) {


		if (curve == CURVE_PROTUNE)
			return false;
        if (curve == CURVE_LOG_90)
            return false;

		if(((curve&0xff0000) >> 16) == (CURVE_TYPE_LOG ))
			return true;

		if(((curve&0xff0000) >> 16) == (CURVE_TYPE_GAMMA ))
			return true;

        if(((curve&0xff0000) >> 16) == (CURVE_TYPE_CINEON ))
            return true;

        if(((curve&0xff0000) >> 16) == (CURVE_TYPE_CINE985 ))
            return true;


		return false;

	}


	/// <summary>
	/// Index 10 returns CURVE_REDSPACE without inputCurveNegative, since Custom would pack power 1
	/// as 1/1, not 202/4.
	/// </summary>
	public static uint ComputeCurve(int inputCurve, uint inputCurveNegative, double inputCurvePower) {

		uint curve;

		if (inputCurve == 10)
			return CURVE_REDSPACE;

		curve = Curve.Custom( Curve.Index2Curve(inputCurve) , inputCurvePower)   | inputCurveNegative;

		return curve;

	}


	}
}
