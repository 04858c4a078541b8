// Stand-in for the Unity engine: UnityEngine.Random (seeded, so runs repeat).
using System;

namespace UnityEngine
{
	public static class Random
	{
		static int s_Seed;
		static System.Random s_Rng = new System.Random(0);

		public static int seed
		{
			get { return s_Seed; }
			set { s_Seed = value; s_Rng = new System.Random(value); }
		}

		/// <summary>
		/// Never returns 1.0 (nor max from the float Range below), whereas Unity's float results
		/// are inclusive at both ends.
		/// </summary>
		public static float value { get { return (float)s_Rng.NextDouble(); } }

		public static float Range(float min, float max) { return min + (max - min) * (float)s_Rng.NextDouble(); }

		public static int Range(int min, int max)
		{
			if (min == max)
				return min;
			return min < max ? s_Rng.Next(min, max) : max + 1 + s_Rng.Next(0, min - max);
		}
	}
}
