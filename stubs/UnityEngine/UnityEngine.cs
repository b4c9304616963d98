// A stand-in for the Unity engine's UnityEngine assembly, which no package registry serves and which
// cannot run outside the engine. It holds only the members the scripts in src/ call.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Plain base class of the components; nothing calls into it here.
    /// </summary>
    public class MonoBehaviour
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }

    public static class Mathf
    {
        public static float Pow(float f, float p)
        {
            return (float)Math.Pow(f, p);
        }

        public static float Exp(float power)
        {
            return (float)Math.Exp(power);
        }

        public static int Abs(int value)
        {
            return Math.Abs(value);
        }

        public static int Clamp(int value, int min, int max)
        {
            if (value < min)
                return min;
            if (value > max)
                return max;
            return value;
        }

        public static int CeilToInt(float f)
        {
            return (int)Math.Ceiling(f);
        }
    }

    /// <summary>
    /// All rolls come from one shared System.Random.
    /// </summary>
    public static class Random
    {
        static readonly System.Random shared = new System.Random();

        /// <summary>
        /// A number in [0, 1].
        /// </summary>
        public static float value
        {
            get { return (float)shared.NextDouble(); }
        }

        /// <summary>
        /// Excludes the upper bound, e.g. Range(1, 3) gives 1 or 2.
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            return shared.Next(minInclusive, maxExclusive);
        }

        /// <summary>
        /// Includes both bounds.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }
    }
}
