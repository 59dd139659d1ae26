// Stand-in for UnityEngine.Debug: log lines go to Debug.onLog when the host sets it, else to the console.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		// Receives every log line ("Error: ..." / "Warning: ..." / "Exception: ..." prefixes mark the kind).
		public static Action<string> onLog;

		static void Write(string line)
		{
			if (onLog != null) onLog(line);
			else Console.WriteLine(line);
		}

		public static void Log(object message) { Write(message?.ToString() ?? "Null"); }
		public static void LogWarning(object message) { Write("Warning: " + message); }
		public static void LogError(object message) { Write("Error: " + message); }
		public static void LogException(Exception exception) { Write("Exception: " + exception); }
	}
}
