using System;
using System.Collections.Generic;

namespace StandardPure
{
    /// <summary>
    /// Подбор высоты строк корзины в мм макета и перевод её в пиксели превью.
    /// </summary>
    public static class BasketLineSizing
    {
        /// <summary>
        /// Inclusive bounds in layout millimetres that a basket line height is meant to stay
        /// within.
        /// </summary>
        public const double MinMm = 9;
        public const double MaxMm = 15;
        /// <summary>
        /// Preview pixels per millimetre to use when PxPerMm returns null; the value is 96 divided
        /// by 25.4.
        /// </summary>
        public const double FallbackPxPerMm = 3.7795275590551185;

        /// <summary>
        /// Масштаб превью, [пиксели превью/мм макета]. null — размеры превью
        /// и макета не согласуются.
        /// </summary>
        public static double? PxPerMm(int pxWidth, int pxHeight, int mmWidth, int mmHeight)
        {
            // Any non-positive size means the preview and the layout cannot be matched, so null is
            // returned and no division by zero can happen.
            if (pxWidth <= 0 || pxHeight <= 0 || mmWidth <= 0 || mmHeight <= 0)
            {
                return null;
            }

            // Only layout heights from 90 to 1000 mm inclusive are accepted.
            if (mmHeight < 90 || mmHeight > 1000)
            {
                return null;
            }

            double pxPerMmVertical = (double)pxHeight / mmHeight;
            // The vertical scale must be from 2 to 8 px per mm. For example, a 1123 px preview of
            // a 297 mm page gives about 3.78.
            if (pxPerMmVertical < 2 || pxPerMmVertical > 8)
            {
                return null;
            }

            double aspectPx = (double)pxWidth / pxHeight;
            double aspectMm = (double)mmWidth / mmHeight;
            // The two aspect ratios may differ by at most 15 percent relative to each other. Only
            // the vertical scale is returned, so a small horizontal mismatch is tolerated.
            if (Math.Abs((aspectMm / aspectPx) - 1) > 0.15)
            {
                return null;
            }

            return pxPerMmVertical;
        }

        public static int ToPx(double mm, double pxPerMm)
        {
            // Never returns less than 1 px, so even a zero or negative size stays visible.
            return Math.Max(1, (int)Math.Round(mm * pxPerMm));
        }

        /// <summary>
        /// Наибольшая высота h в пределах [min, max], при которой sum(max(natural, h))
        /// не превосходит available. natural — натуральные высоты строк, min и max —
        /// общие пределы высоты для всей группы.
        /// </summary>
        public static int Solve(IReadOnlyList<int> natural, int available, int min, int max)
        {
            // Swapped limits collapse to min rather than throwing.
            if (max < min)
            {
                max = min;
            }

            if (natural == null || natural.Count == 0)
            {
                // With no lines nothing can overflow, so the largest height wins.
                return max;
            }

            // Even the minimum overflows, so min is returned anyway and the result can exceed
            // available.
            if (Total(natural, min) > available)
            {
                return min;
            }
            if (Total(natural, max) <= available)
            {
                return max;
            }
            int low = min;
            int high = max;
            // Invariant: Total at low fits and Total at high does not. Total never decreases as
            // the height grows, so the search converges. For natural {10, 20}, available 45 and
            // limits 9..30, the result is 22.
            while (high - low > 1)
            {
                int middle = low + ((high - low) / 2);
                if (Total(natural, middle) <= available)
                {
                    low = middle;
                }
                else
                {
                    high = middle;
                }
            }
            return low;
        }

        /// <summary>
        /// A long sum avoids int overflow across many lines.
        /// </summary>
        private static long Total(IReadOnlyList<int> natural, int height)
        {
            long sum = 0;
            for (int i = 0; i < natural.Count; i++)
            {
                sum += Math.Max(natural[i], height);
            }
            return sum;
        }
    }
}
