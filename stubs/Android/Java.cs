// Stands in for the Java runtime classes of Mono.Android (Java.Lang, Java.IO, Java.Nio, Java.Util, Java.Interop) and Org.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Runtime;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		public Object() { }
		protected Object(IntPtr handle, JniHandleOwnership transfer) { }
		public void Dispose() { Dispose(true); }
		/// <summary>
		/// Disposing releases nothing here, while Mono.Android frees the object's JNI reference on
		/// Dispose.
		/// </summary>
		protected virtual void Dispose(bool disposing) { }
		public static implicit operator Object(int value) => new Integer(value);
		public static explicit operator int(Object value) => ((Number)value).IntValue();
	}
	public interface ICharSequence : IEnumerable<char> { }
	public sealed class String : Object, ICharSequence
	{
		readonly string s;
		public String(string s) { this.s = s; }
		public override string ToString() => s;
		public IEnumerator<char> GetEnumerator() => s.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => s.GetEnumerator();
		public override bool Equals(object o) => o is String x && x.s == s;
		public override int GetHashCode() => s.GetHashCode();
	}
	public abstract class Number : Object
	{
		public abstract int IntValue();
	}
	public sealed class Integer : Number
	{
		readonly int v;
		public Integer(int value) { v = value; }
		public override int IntValue() => v;
		/// <summary>
		/// Convert.ToInt32 takes only radix 2, 8, 10 or 16 and throws ArgumentException for any
		/// other, whereas Java takes 2 to 36; with radix 16 it also reads a full 32-bit hex string
		/// as a negative value where Java throws NumberFormatException.
		/// </summary>
		public static int ParseInt(string s, int radix) => Convert.ToInt32(s, radix);
		public override string ToString() => v.ToString();
		public override bool Equals(object o) => o is Integer i && i.v == v;
		public override int GetHashCode() => v;
	}
	public sealed class Boolean : Object
	{
		internal readonly bool v;
		public Boolean(bool value) { v = value; }
		public static readonly Boolean True = new Boolean(true);
		public static implicit operator Boolean(bool value) => new Boolean(value);
		public override string ToString() => v ? "true" : "false";
	}
	public static class Math
	{
		public static double Ceil(double a) => System.Math.Ceiling(a);
		public static int Min(int a, int b) => System.Math.Min(a, b);
	}
	public class Runtime : Object
	{
		static readonly Runtime rt = new Runtime();
		public static Runtime GetRuntime() => rt;
		/// <summary>
		/// Fixed at 512 MiB (512 shifted left by 20), unlike Android, which reports the VM's heap
		/// limit; TotalMemory below also counts the .NET managed heap, not the Java heap.
		/// </summary>
		public long MaxMemory() => 512L << 20;
		public long TotalMemory() => GC.GetTotalMemory(false);
	}
	public class Throwable : System.Exception
	{
		public Throwable() { }
		public Throwable(string message) : base(message) { }
		public void PrintStackTrace() => Console.Error.WriteLine(this);
	}
	public class Exception : Throwable
	{
		public Exception() { }
		public Exception(string message) : base(message) { }
	}
	public class RuntimeException : Exception
	{
		public RuntimeException() { }
		public RuntimeException(string message) : base(message) { }
	}
	public class IllegalArgumentException : RuntimeException
	{
		public IllegalArgumentException() { }
		public IllegalArgumentException(string message) : base(message) { }
	}
	public class IndexOutOfBoundsException : RuntimeException { }
	public class ArrayIndexOutOfBoundsException : IndexOutOfBoundsException { }
	public class Error : Throwable { }
	public class OutOfMemoryError : Error { }
}

namespace Java.IO
{
	public class IOException : Java.Lang.Exception { }
	public class File : Java.Lang.Object
	{
		public File(string path) { Path = path; }
		public File(File parent, string child) { Path = System.IO.Path.Combine(parent.Path, child); }
		public string Path { get; }
		public string AbsolutePath => System.IO.Path.GetFullPath(Path);
		public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);
		public bool Mkdirs() { if (Exists()) return false; System.IO.Directory.CreateDirectory(Path); return true; }
		public override string ToString() => Path;
	}
}

namespace Java.Nio
{
	public class Buffer : Java.Lang.Object
	{
		internal int pos;
		public Buffer Position(int newPosition) { pos = newPosition; return this; }
	}
	public sealed class ByteOrder : Java.Lang.Object
	{
		static readonly ByteOrder native = new ByteOrder();
		public static ByteOrder NativeOrder() => native;
	}
	public class ByteBuffer : Buffer
	{
		internal byte[] data;
		public static ByteBuffer AllocateDirect(int capacity) => new ByteBuffer { data = new byte[capacity] };
		/// <summary>
		/// The byte order argument is ignored, and AsFloatBuffer and AsShortBuffer make fresh
		/// arrays that share nothing with these bytes, whereas Java's views write through to the
		/// same memory.
		/// </summary>
		public ByteBuffer Order(ByteOrder bo) => this;
		public FloatBuffer AsFloatBuffer() => new FloatBuffer { data = new float[data.Length / 4] };
		public ShortBuffer AsShortBuffer() => new ShortBuffer { data = new short[data.Length / 2] };
	}
	public class FloatBuffer : Buffer
	{
		internal float[] data;
		public FloatBuffer Put(float[] src) { src.CopyTo(data, pos); pos += src.Length; return this; }
	}
	public class ShortBuffer : Buffer
	{
		internal short[] data;
		public ShortBuffer Put(short[] src) { src.CopyTo(data, pos); pos += src.Length; return this; }
	}
}

namespace Java.Util
{
	public sealed class Locale : Java.Lang.Object
	{
		public static Locale Default => new Locale();
		public string Language => "pl";
		public string ToLanguageTag() => "pl-PL";
	}
}

namespace Java.Util.Regex
{
	public sealed class Pattern : Java.Lang.Object
	{
		internal System.Text.RegularExpressions.Regex re;
		/// <summary>
		/// Unlike Java, null input counts as empty instead of throwing, and only the leftmost .NET
		/// match is checked for covering the whole input, so a pattern such as a|ab fails on ab
		/// where Java's matches() succeeds.
		/// </summary>
		public Matcher Matcher(string input) => new Matcher { ok = re.Match(input ?? "") is var m && m.Success && m.Length == (input ?? "").Length };
	}
	public sealed class Matcher : Java.Lang.Object
	{
		internal bool ok;
		public bool Matches() => ok;
	}
}

// namespaces the part opens with a using but takes nothing from
namespace Java.Util.Logging { public class Logger : Java.Lang.Object { } }
namespace Java.Net { public class URLEncoder : Java.Lang.Object { } }
namespace Org.Json { public class JSONObject : Java.Lang.Object { } }

namespace Java.Interop
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ExportAttribute : Attribute
	{
		public ExportAttribute(string name) { }
	}
}

namespace Javax.Microedition.Khronos.Egl
{
	public abstract class EGLConfig : Java.Lang.Object { }
}

namespace Javax.Microedition.Khronos.Opengles
{
	public interface IGL10
	{
		void GlClear(int mask);
		void GlClearColor(float r, float g, float b, float a);
		void GlColor4f(float r, float g, float b, float a);
		void GlDisableClientState(int array);
		void GlDrawArrays(int mode, int first, int count);
		void GlDrawElements(int mode, int count, int type, Java.Nio.Buffer indices);
		void GlEnableClientState(int array);
		void GlFrustumf(float left, float right, float bottom, float top, float zNear, float zFar);
		void GlLineWidth(float width);
		void GlLoadIdentity();
		void GlMatrixMode(int mode);
		void GlVertexPointer(int size, int type, int stride, Java.Nio.Buffer pointer);
		void GlViewport(int x, int y, int width, int height);
	}
	public static class GL10
	{
		public const int GlColorBufferBit = 0x4000, GlDepthBufferBit = 0x100, GlFloat = 0x1406, GlLineStrip = 3, GlModelview = 0x1700,
			GlProjection = 0x1701, GlTriangles = 4, GlUnsignedShort = 0x1403, GlVertexArray = 0x8074;
	}
}
