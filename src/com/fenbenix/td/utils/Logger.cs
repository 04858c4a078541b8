/*
 * Lazily created singleton that filters messages by LogLevels flags and passes them to Unity's
 * Debug log. The static methods check the level filter first, then the on switch, which starts
 * from GlobalEventManager's DebugMode when that exists. The constructor also registers a Unity log
 * callback that hands exceptions to AndroidUtils.
 */
using System;

using UnityEngine;

namespace com.fenbenix.td.utils
{
	public class Logger
	{
		public bool onDevice = false;
		public bool isEditor;

		public bool on = false;

		private LogLevels _levelFilter;
		public LogLevels levelFilter
		{
			get { return _levelFilter; }
			set { _levelFilter = value; }
		}

		private static Logger s_Instance;
		public static Logger instance
		{
			get
			{
				if (s_Instance == null)
				{
					s_Instance = new Logger();
				}
				return s_Instance;
			}
		}

		/// <summary>
		/// Creates the instance if needed, so it always returns true.
		/// </summary>
		public static bool Exists()
		{
			if (s_Instance == null)
			{
				s_Instance = new Logger();
			}
			return s_Instance != null;
		}

		public void OnDestroy()
		{
			// The next access to instance then constructs a fresh Logger with default settings.
			s_Instance = null;
		}

		private Logger()
		{
			// Starts with Info, Warning and Error all enabled.
			_levelFilter = FlagsHelper.Set(_levelFilter, LogLevels.All);
			if (null != GlobalEventManager.Instance) {
				on = GlobalEventManager.Instance.DebugMode;
			}
			Application.RegisterLogCallback(LogCallback);
		}

		public void SetLevelFilter(LogLevels newFilter)
		{
			// Replaces the filter rather than adding to it: SetLevelFilter(LogLevels.Error) leaves
			// only errors.
			_levelFilter = FlagsHelper.Clear(_levelFilter);
			_levelFilter = FlagsHelper.Set(_levelFilter, newFilter);
		}

		public static void LogInfo(string message)
		{
			if (FlagsHelper.IsSet(instance.levelFilter, LogLevels.Info))
			{
				Log(message, LogLevels.Info);
			}
		}

		public static void LogWarning(string message)
		{
			if (FlagsHelper.IsSet(instance.levelFilter, LogLevels.Warning))
			{
				Log(message, LogLevels.Warning);
			}
		}

		public static void LogError(string message)
		{
			if (FlagsHelper.IsSet(instance.levelFilter, LogLevels.Error))
			{
				Log(message, LogLevels.Error);
			}
		}

		public static void Log(string message, LogLevels logLevel)
		{
			if (!instance.on)
			{
				return;
			}

			if (logLevel == LogLevels.Info)
			{
				Debug.Log(message);
			}
			else if (logLevel == LogLevels.Warning)
			{
				Debug.LogWarning(message);
			}
			else if (logLevel == LogLevels.Error)
			{
				Debug.LogError(message);
			}
		}

		public static void Assert(bool condition, string message)
		{
			// Logs message as an error when condition is true.
			if (condition)
			{
				LogError(message);
			}
		}

		private void LogCallback(string condition, string stackTrace, LogType type)
		{
			if (type == LogType.Exception)
			{
				AndroidUtils.ExcheptionToBugSence(string.Format("\nCondition: {0}\n Stack:\n{1}", condition, stackTrace));
			}
		}
	}

	[System.Flags]
	public enum LogLevels
	{
		/// <summary>
		/// Single-bit values so they combine; All equals 7.
		/// </summary>
		Info = 1 << 0,
		Warning = 1 << 1,
		Error = 1 << 2,

		All = Info | Warning | Error
	}
}
