// Stands in for the maker's library TTools (logs, password store, usage measurement).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TTools.Log
{
	public static class Logs
	{
		// The callers spell one level several ways; those spellings are one value here.
		public enum LogLevel
		{
			Verbose, Debug, DEBUG = Debug, Info, INFO = Info, Normal, Warn, Warning = Warn, WARNING = Warn,
			Error, ERROR = Error, E = Error, Critical, FATAL
		}

		[Flags]
		public enum EFormatFlags { FF_None = 0, FF_ThreadName = 1, FF_MethodMangledName = 2, FF_Time = 4, FF_Level = 8, FF_All = 15 }

		class Target
		{
			public int Id;
			public Action<string> Delegate;
			public string Dir, Name, Ext, Sep = "", TimeFmt = "yyyy-MM-dd HH:mm:ss";
			public LogLevel Min;
			public EFormatFlags Flags = EFormatFlags.FF_All;
		}

		static readonly List<Target> Targets = new List<Target>();
		public static bool NoTimeInFilename;

		public static void AddNewDelegateLog(Action<string> log, string sep, bool withTime, bool withLevel, LogLevel min, string quote) =>
			AddNewDelegateLog(0, log, sep, withTime, withLevel, min, quote);

		public static void AddNewDelegateLog(int id, Action<string> log, string sep, bool withTime, bool withLevel, LogLevel min, string quote)
		{
			var f = (withTime ? EFormatFlags.FF_Time : 0) | (withLevel ? EFormatFlags.FF_Level : 0);
			lock (Targets) Targets.Add(new Target { Id = id, Delegate = log, Sep = sep ?? "", Min = min, Flags = f });
		}

		public static void AddNewFileLog(string dir, string name, string ext, LogLevel min, EFormatFlags flags, string sep, string timeFmt) =>
			AddNewFileLog(0, dir, name, ext, min, flags, sep, timeFmt);

		public static void AddNewFileLog(int id, string dir, string name, string ext, LogLevel min, EFormatFlags flags, string sep, string timeFmt)
		{
			Directory.CreateDirectory(dir);
			lock (Targets) Targets.Add(new Target { Id = id, Dir = dir, Name = name, Ext = ext, Min = min, Flags = flags, Sep = sep ?? "", TimeFmt = timeFmt });
		}

		public static void Log(LogLevel level, string text) => Log(0, level, text);
		public static void Log(LogLevel level, Exception ex) => Log(0, level, ex?.ToString());
		public static void Log(LogLevel level, Exception ex, string text) => Log(0, level, text + " " + ex);
		public static void Log(byte id, LogLevel level, Exception ex) => Log(id, level, ex?.ToString());

		public static void Log(byte id, LogLevel level, string text)
		{
			lock (Targets)
			{
				foreach (var t in Targets)
				{
					if (t.Id != id || level < t.Min) continue;
					var sb = new StringBuilder();
					if (t.Flags.HasFlag(EFormatFlags.FF_Time)) sb.Append(DateTime.Now.ToString(t.TimeFmt)).Append(' ').Append(t.Sep);
					if (t.Flags.HasFlag(EFormatFlags.FF_Level)) sb.Append(level).Append(' ').Append(t.Sep);
					if (t.Flags.HasFlag(EFormatFlags.FF_ThreadName)) sb.Append('[').Append(Environment.CurrentManagedThreadId).Append("] ");
					sb.Append(text);
					if (t.Delegate != null)
						t.Delegate(sb.ToString());
					else
						File.AppendAllText(Path.Combine(t.Dir, t.Name + (NoTimeInFilename ? "" : DateTime.Now.ToString("_yyyyMMdd")) + "." + t.Ext), sb + Environment.NewLine);
				}
			}
		}
	}
}

namespace TTools
{
	// Keeps the saved password out of plain sight in the preferences; it is not a cipher.
	public static class PsswdSupport
	{
		public static string Encrypt(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? ""));

		public static string Decrypt(string text)
		{
			try { return Encoding.UTF8.GetString(Convert.FromBase64String(text ?? "")); }
			catch (FormatException) { return ""; }
		}
	}
}

namespace TTools.Transmisja { internal class NamespaceMarker { } }

namespace TTools.Measurement.MyCarMeasurement
{
	// Usage analytics: nothing is recorded.
	public static class MyCarMeasurement
	{
		public static void Initialize(string cid, string appVersion, string userAgent, string language, bool debug) { }

		public static class Page { public static void PickPage(string path, string name) { } }
		public static class Screen { public static void PickScreen(string name, string resolution, string viewport) { } }
		public static class Exception { public static void PickException(string description, bool fatal) { } }
	}
}
