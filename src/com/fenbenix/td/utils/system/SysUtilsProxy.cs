/*
 * Singleton holding a memory snapshot taken when it is first created, plus Android-only checks of
 * whether a local or remote notification launched the app.
 */
using System;
using UnityEngine;

namespace com.fenbenix.td.utils.system
{
	public class SysUtilsProxy
	{
		private const string JavaClass = "com.fenbenix.pwdefenders.SysUtils";
		private const long Megabyte = 1048576;

		private static SysUtilsProxy _instance;

		public TDSysInfo sysInfo;

		public static SysUtilsProxy Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new SysUtilsProxy();
					// _instance is already set here, so the Instance read inside GetMemoryInfo
					// returns it instead of recursing.
					GetMemoryInfo();
				}
				return _instance;
			}
		}

		public static void GetMemoryInfo()
		{
			long total = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
			long used = Environment.WorkingSet;
			TDSysInfo info = new TDSysInfo();
			info.memUsed = (used / Megabyte).ToString();
			// Sizes are whole megabytes: 2048 MB available and 300 MB in use give memFree 1748;
			// use above the total clamps to 0.
			info.memFree = (Math.Max(0, total - used) / Megabyte).ToString();
			info.memTotal = (total / Megabyte).ToString();
			Instance.sysInfo = info;
		}

		public static bool CheckActivatedByLocalNotification()
		{
			return Call("wasActivatedByLocalNotification");
		}

		public static bool CheckActivatedByRemoteNotification()
		{
			return Call("wasActivatedByRemoteNotification");
		}

		private static bool Call(string method)
		{
			if (Application.platform != RuntimePlatform.Android)
				return false;
			return new AndroidJavaClass(JavaClass).CallStatic<bool>(method);
		}
	}
}
