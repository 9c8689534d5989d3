// Stand-in for the Unity engine's Random (UnityEngine): one shared generator that InitState reseeds
// (EngineHost.Reset does so), with the engine's Range rules.

namespace UnityEngine
{
    public static class Random
    {
        static System.Random generator = new System.Random(0);

        /// <summary>Reseeds the shared generator; the same seed gives the same sequence.</summary>
        public static void InitState(int seed)
        {
            generator = new System.Random(seed);
        }

        /// <summary>An int in [min, max); min when max is not above min.</summary>
        public static int Range(int min, int max)
        {
            if (max <= min)
            {
                return min;
            }
            return generator.Next(min, max);
        }

        /// <summary>A float in [min, max], both ends included.</summary>
        public static float Range(float min, float max) => min + (max - min) * value;

        /// <summary>A float in [0, 1], both ends included.</summary>
        public static float value => (float)(generator.Next(0, 16777217) / 16777216.0);

        /// <summary>A point inside the sphere of radius 1.</summary>
        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f)
                    {
                        return p;
                    }
                }
            }
        }
    }
}
