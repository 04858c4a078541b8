using UnityEngine;

namespace com.fenbenix.td.utils.flurry
{
	/// <summary>
	/// Holds a single lazily created instance, built under a lock so that concurrent first calls to
	/// Instance get the same object.
	/// </summary>
	public class FlurryProxy
	{
		private static FlurryProxy _instance;
		private FlurryProxy() { }
	
		private static readonly object _sync = new object();
	
		public static FlurryProxy Instance
		{
			get
			{
				lock (_sync)
				{
					if (_instance == null)
						_instance = new FlurryProxy();
					return _instance;
				}
			}
		}

		public static void FlurryLogEvent(string eventName)
		{
            if (Application.platform == RuntimePlatform.IPhonePlayer)
			return;
		}
	}
}
