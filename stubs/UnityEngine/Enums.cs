// Stand-in for the Unity engine: engine-wide enumerations.
namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
	public enum Space { World, Self }
	public enum LogType { Error, Assert, Warning, Log, Exception }
	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
		WindowsEditor = 7, IPhonePlayer = 8, Android = 11
	}
	/// <summary>
	/// Only a few languages here, whereas Unity's SystemLanguage lists many more.
	/// </summary>
	public enum SystemLanguage { Chinese = 6, English = 10, French = 14, German = 15, Russian = 30, Spanish = 34, Ukrainian = 39, Unknown = 42 }
}
