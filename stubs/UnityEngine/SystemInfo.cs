// Stand-in for the Unity engine: SystemInfo (a stable device id for this machine).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class SystemInfo
	{
		static string deviceId;

		public static string deviceUniqueIdentifier
		{
			get
			{
				if (deviceId != null) return deviceId;
				string seed = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
				return deviceId = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(seed))).ToLowerInvariant();
			}
		}
		/// <summary>
		/// This, the graphics device name and the operating system are fixed strings, whereas Unity
		/// reports the running device's own values.
		/// </summary>
		public static string deviceModel { get { return "Stand-in Android device"; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static string graphicsDeviceName { get { return "Stand-in graphics"; } }
		public static string operatingSystem { get { return "Android OS 4.4.2 / API-19 (stand-in)"; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
	}
}
