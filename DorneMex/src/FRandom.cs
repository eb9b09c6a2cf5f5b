/*
 * Static helpers around one shared System.Random, created in the static constructor. They provide
 * scaled and sign-randomized floats, inclusive-bound integers, random element picks and a shuffle
 * that empties its source.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorneMex
{
    public static class FRandom
    {
        private static Random rnd;
        public static Random Rnd { get { return rnd; } }
        static FRandom()
        {
            rnd = new Random();
        }

        public static float RndFloat()
        {
            return (float)rnd.NextDouble();
        }
        public static float RndFloat(float max)
        {
            return (float)rnd.NextDouble() * max;
        }
        public static float RndFloat(float min, float max)
        {
            // The result falls in [min, max) because NextDouble is below 1. For example, min 2,
            // max 6 and a draw of 0.5 give 4.
            return min + (float)rnd.NextDouble()*(max - min);
        }

        /// <summary>
        /// The magnitude comes from RndFloat(min, max) and the sign from a coin flip. Min 1, max 3
        /// yields either [1, 3) or (-3, -1].
        /// </summary>
        public static float RndFloatPosNeg(float min, float max)
        {
            float posNeg = 1f;
            if (rnd.NextDouble() < 0.5)
                posNeg = -1f;

            return posNeg*RndFloat(min, max);
        }

        public static float RndFloat(float min, float max, bool posNeg)
        {
            if (posNeg)
                return RndFloatPosNeg(min, max);
            else
                return RndFloat(min, max);
        }

        public static int RndInt(int max)
        {
            // The upper bound is inclusive: RndInt(3) returns 0, 1, 2 or 3.
            return rnd.Next(max + 1);
        }

        public static T Select<T>(IList<T> list)
        {
            // For an empty list, Next(0) returns 0 and the index access then throws.
            int i = rnd.Next(list.Count);
            return list[i];
        }

        public static T Select<T>(T[] arr)
        {
            int i = rnd.Next(arr.Length);
            return arr[i];
        }

        public static T RandomChoice<T>(this List<T> list)
        {
            return Select(list);
        }

        public static T RandomChoice<T>(this T[] arr)
        {
            return Select(arr);
        }

        /// <summary>
        /// Returns a new List holding the elements in random order; the source List is left empty.
        /// </summary>
        public static List<T> DestructiveShuffle<T>(this List<T> list)
        {
            List<T> newList = new List<T>(list.Count);
            while (list.Count > 0)
            {
                int i = rnd.Next(list.Count);
                newList.Add(list[i]);
                list.RemoveAt(i);
            }

            return newList;
        }
    }
}
