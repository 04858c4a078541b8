// Stand-in for the Unity engine: Debug (logs to the console, stderr, and to Application's log callback).
using System;

namespace UnityEngine
{
	public class UnityException : Exception
	{
		public UnityException(string message) : base(message) { }
	}

	public static class Debug
	{
		public static void Log(object message) { Write(message, LogType.Log); }
		public static void LogWarning(object message) { Write(message, LogType.Warning); }
		public static void LogError(object message) { Write(message, LogType.Error); }
		public static void LogException(Exception exception) { Write(exception, LogType.Exception); }

		internal static void Write(object message, LogType type)
		{
			string text = message is Exception e ? e.GetType().Name + ": " + e.Message : message == null ? "Null" : message.ToString();
			// Only exceptions get a trace here; Unity by default also records the calling stack
			// for plain logs.
			string trace = message is Exception ex ? ex.StackTrace ?? "" : "";
			Console.Error.WriteLine((type == LogType.Log ? text : type + ": " + text) + (trace.Length > 0 ? "\n" + trace : ""));
			Application.LogCallback cb = Application.logCallback;
			if (cb != null) cb(text, trace, type);
		}
	}
}
