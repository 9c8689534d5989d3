using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Rennotra.Math
{
    public static class Math
    {
        static readonly string[] suffixes = { "K", "M", "B", "T" };

        /// <summary>
        /// Below 1000 the whole number; from 1000 on, at most one decimal and a suffix, cut off
        /// rather than rounded: 1500 gives "1.5K", 1000 "1K", 2000000 "2M", 999999 "999.9K".
        /// </summary>
        public static string GetNumberWithSuffix(double number)
        {
            number = System.Math.Floor(number);
            if (number < 1000)
            {
                return number.ToString("F0", CultureInfo.InvariantCulture);
            }

            int suffix = 0;
            double unit = 1000;
            while (suffix < suffixes.Length - 1 && number >= unit * 1000)
            {
                unit *= 1000;
                suffix++;
            }

            // Counted in tenths of the unit, so the cut is exact for whole numbers.
            double tenths = System.Math.Floor(number / (unit / 10));
            return (tenths / 10).ToString("0.#", CultureInfo.InvariantCulture) + suffixes[suffix];
        }

        public static bool IsInteger(double value)
        {
            return value == System.Math.Floor(value);
        }

        public static bool IsOdd(int value)
        {
            return value % 2 != 0;
        }

        public static bool IsEven(int value)
        {
            return value % 2 == 0;
        }
    }

    public static class Rand
    {
        /// <summary>
        /// count distinct indexes in [min, max), fewer if the range is smaller; the same seed gives
        /// the same ones.
        /// </summary>
        public static List<int> GetRandomIndexes(int count, int max, int min, int seed)
        {
            List<int> pool = new List<int>();
            for (int i = min; i < max; i++)
            {
                pool.Add(i);
            }

            System.Random random = new System.Random(seed);
            List<int> indexes = new List<int>();
            while (indexes.Count < count && pool.Count > 0)
            {
                int pick = random.Next(pool.Count);
                indexes.Add(pool[pick]);
                pool.RemoveAt(pick);
            }
            return indexes;
        }

        public static float MinusOrPlusOne()
        {
            return UnityEngine.Random.value < 0.5f ? -1f : 1f;
        }
    }

    public static class Curves
    {
        /// <summary>
        /// Ease-in-out from (0, 0) to (1, 1).
        /// </summary>
        public static AnimationCurve CreateSmoothCurve()
        {
            return new AnimationCurve(new Keyframe(0, 0, 0, 0), new Keyframe(1, 1, 0, 0));
        }
    }
}
