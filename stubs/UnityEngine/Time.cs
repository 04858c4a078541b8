// Stand-in for the Unity engine: Time on a fixed step, so runs repeat and never wait for the clock.
namespace UnityEngine
{
	public static class Time
	{
		public const float Step = 1f / 30f;
		static float scale = 1f;

		public static float deltaTime { get; internal set; }
		static double now, unscaledNow;
		public static float time { get { return (float)now; } }
		public static float realtimeSinceStartup { get { return (float)unscaledNow; } }
		public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
		public static int frameCount { get; internal set; }
		public static float timeScale { get { return scale; } set { scale = value < 0f ? 0f : value; } }
		internal static float levelLoadTime;

		internal static bool Reached(float at) { return now + 1e-5 >= at; }
		internal static void Reset() { deltaTime = 0f; now = 0; unscaledNow = 0; frameCount = 0; scale = 1f; levelLoadTime = 0f; }
		/// <summary>
		/// Frames advance a fixed 1/30 s, scaled except for realtimeSinceStartup; Unity measures
		/// the real time between frames instead.
		/// </summary>
		internal static void NextFrame()
		{
			frameCount++;
			deltaTime = Step * scale;
			now += (double)Step * scale;
			unscaledNow += Step;
		}
	}
}
