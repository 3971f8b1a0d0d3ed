/*
 * Small numeric and formatting helpers, mostly extension methods. The Return... methods substitute
 * a given value when the input is zero, not positive, or at or above a threshold, and the shorter
 * variants delegate to ReturnXWhenLessOrEq or ReturnXWhen0. Int100ToDecimal and DecimalToInt100
 * convert between an amount and its count of hundredths. The string helpers format a rate and an
 * amount, or map booleans to word pairs and back.
 */
using System;
using System.Linq;

namespace StandardPure
{
    public static class MathHelper
    {
        /// <param name="bankers">Банковское округление. Если 0 - банковское округление не используется</param>
        /// <param name="alwaysDown">Округлять всегда вниз независимо от дробной части</param>
        public static decimal RoundBankers(decimal value, decimal bankers, bool alwaysDown)
        {
            // A step of 0 or less turns rounding off.
            if (bankers <= 0)
            {
                return value;
            }
            // Rounds value to a multiple of bankers. With value 12.34 and bankers 0.5, 12.34 / 0.5
            // = 24.68; rounding gives 25, so 12.5, while alwaysDown floors to 24, so 12.0. Floor
            // goes toward negative infinity, so -12.34 gives -12.5 with alwaysDown.
            return alwaysDown
                 ? Math.Floor(value / bankers) * bankers
                 : Math.Round(value / bankers, MidpointRounding.AwayFromZero) * bankers;
        }

        /// <summary>
        /// Возвращает true, если целая часть /меньше/больше, чем value
        /// </summary>
        public static bool ContainsFraction(decimal value)
        {
            // Truncate drops the fraction toward zero: for -2.5 it gives -2, so the fraction is
            // -0.5, and GetFraction keeps that sign.
            decimal t = decimal.Truncate(value);
            return (value - t != 0);
        }
        public static decimal GetFraction(decimal value)
        {
            decimal t = decimal.Truncate(value);
            return value - t;
        }

        public static decimal Int100ToDecimal(this int valueInt)
        {
            // 150 gives 1.50; the M literal keeps the division in decimal.
            return valueInt / 100.00M;
        }

        public static int DecimalToInt100(this decimal valueDecimal)
        {
            // The cast truncates toward zero, so 1.239 gives 123 and -1.239 gives -123.
            return (int)(valueDecimal * 100);
        }

        public static decimal? ReturnNullWhen0(this decimal d)
        {
            if (d == 0)
            {
                return null;
            }
            return d;
        }

        public static decimal Return1When0(this decimal d)
        {
            if (d == 0)
            {
                return 1;
            }
            return d;
        }

        public static decimal ReturnXWhenLessOrEq(this decimal d, decimal xValue, decimal lessOrEqValue)
        {
            if (d <= lessOrEqValue)
            {
                return xValue;
            }
            return d;
        }

        public static decimal Return1When0orNegative(this decimal d)
        {
            return d.ReturnXWhenLessOrEq(1, 0);
        }

        public static int ReturnXWhen0(this int d, int xValue)
        {
            if (d == 0)
            {
                return xValue;
            }
            return d;
        }

        public static int Return1When0(this int d)
        {
            return ReturnXWhen0(d, 1);
        }

        public static int ReturnXWhenLessOrEq(this int d, int xValue, int lessOrEqValue)
        {
            if (d <= lessOrEqValue)
            {
                return xValue;
            }
            return d;
        }

        public static int ReturnXWhen0orNegative(this int d, int xValue)
        {
            return d.ReturnXWhenLessOrEq(xValue, 0);
        }


        public static int Return1When0orNegative(this int d)
        {
            return d.ReturnXWhenLessOrEq(1, 0);
        }

        /// <summary>
        /// Возвращает X, когда d >= greaterOrEqValue 
        /// </summary>
        public static int ReturnXWhenGreaterOrEq(this int d, int xValue, int greaterOrEqValue)
        {
            // Values below greaterOrEqValue pass through and the rest become xValue; d 12 with
            // threshold 10 and xValue 10 gives 10.
            if (d < greaterOrEqValue)
            {
                return d;
            }
            return xValue;
        }

        public static bool IsNegative0(this double x)
        {
            // +0.0 and -0.0 both equal 0.0, so the sign is found by division: 1 / -0.0 is negative
            // infinity, and 1 / +0.0 is positive infinity.
            return (x == 0.0) && double.IsNegativeInfinity(1 / x);
        }

        public static double Return0WhenNegative0(this double x)
        {
            return (IsNegative0(x) ? 0.0 : x);
        }

        public static decimal ReturnReversed(this decimal x, bool makeReversed = true)
        {
            return (makeReversed ? -x : x);
        }

        public static string RateAndBruttoToString(decimal rate, decimal brutto, 
                                                   string bruttoPrefix = null)
        {
            // 0.###% multiplies by 100 and keeps up to three decimals, and N2 uses the current
            // culture, so rate 0.125 with brutto 1500 gives "12.5% (1,500.00)" under an English
            // culture. A zero rate drops the percent part, and a zero brutto as well gives null.
            if (rate != 0)
            {
                return $"{rate:0.###%} ({bruttoPrefix}{brutto:N2})";
            }
            return brutto != 0
                 ? $"{bruttoPrefix}{brutto:N2}"
                 : null;
        }

        public static string RateOrBruttoToString(decimal? rate, decimal? brutto)
        {
            // With both values present, RateAndBruttoToString runs without a prefix, so zero for
            // both still gives null. With one value present, only that one is formatted, and with
            // neither the result is null.
            if (rate != null && brutto != null)
            {
                return RateAndBruttoToString(rate.Value, brutto.Value);
            }
            if (rate == null)
            {
                return (brutto != null)
                     ? $"{brutto:N2}"
                     : null;
            }
            return $"{rate:0.###%}";
        }

        public static T MinFromList<T>(params T[] values)
        {
            return values.Min();
        }

        public static T MaxFromList<T>(params T[] values)
        {
            return values.Max();
        }

        public static decimal Abs(this decimal d) => Math.Abs(d);

        public static decimal Round(this decimal d, int decimals) => Math.Round(d, decimals);

        public static decimal Min(this decimal val1, int val2) => Math.Min(val1, val2);

        public static decimal Max(this decimal val1, int val2) => Math.Max(val1, val2);

        public static string ToYesNoString(this bool value, string yesStr = "yes", string noStr = "no")
        {
            return (value == true) ? yesStr : noStr;
        }
        public static string ToYesNoString(this bool? value, string yesStr = "yes", 
                                           string noStr = "no", string nullStr = null)
        {
            if (value == null)
            {
                return nullStr;
            }
            return (value == true ) ? yesStr : noStr;
        }
        public static string ToEnabledDisabledString(this bool value, string yesStr = "enabled", string noStr = "disabled")
        {
            return value.ToYesNoString(yesStr, noStr);
        }
        public static string ToSuccessFailureString(this bool value, string yesStr = "success", string noStr = "failure")
        {
            return value.ToYesNoString(yesStr, noStr);
        }

        public static bool? ToBoolNullable(this string value, string yesStr = "yes", string noStr = "no")
        {
            // String == is ordinal and case-sensitive, so with the defaults "Yes" gives null, not
            // true.
            if (value == yesStr)
            {
                return true;
            }
            if (value == noStr)
            {
                return false;
            }
            return null;
        }

    }

}
