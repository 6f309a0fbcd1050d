/*
 * Provides tolerant comparisons for doubles and points, a NaN test made on the raw bits of the
 * value, and a check for closeness to one.
 */
using System;
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Devart.Wpf.Controls
{
	[SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors")]
	internal static class DoubleUtils
	{
		public static bool AreClose(double value1, double value2)
		{
			if (value1 == value2)
			{
				return true;
			}
			// The tolerance grows with the magnitude of the inputs, and the +10 keeps a floor near
			// zero. Example: 0 and 1e-15 give eps of about 2.2e-15 and delta -1e-15, so they count
			// as close.
			double eps = (Math.Abs(value1) + Math.Abs(value2) + 10.0) * 2.2204460492503131E-16;
			double delta = value1 - value2;
			return (-eps < delta) && (eps > delta);
		}

		public static bool AreClose(Point point1, Point point2)
		{
			return (DoubleUtils.AreClose(point1.X, point2.X) && DoubleUtils.AreClose(point1.Y, point2.Y));
		}

		public static bool IsNaN(double value)
		{
			NanUnion union = default(NanUnion);
			union.DoubleValue = value;
			// The top 12 bits hold the sign and the exponent. NaN has all exponent bits set, with
			// either sign, and a non-zero 52-bit mantissa. An all-zero mantissa with those bits
			// would be infinity.
			ulong num = union.UintValue & 0xfff0000000000000L;
			ulong num2 = union.UintValue & 0xfffffffffffffL;
			return (((num == 0x7ff0000000000000L) || (num == 0xfff0000000000000L)) && (num2 != ((ulong)0L)));
		}

		public static bool IsOne(double value)
		{
			// The allowed error is ten times the double machine epsilon.
			return (Math.Abs((double)(value - 1.0)) < 2.2204460492503131E-15);
		}

		[StructLayout(LayoutKind.Explicit)]
		private struct NanUnion
		{
			[FieldOffset(0)]
			internal double DoubleValue;
			[FieldOffset(0)]
			internal ulong UintValue;
		}
	}
}
