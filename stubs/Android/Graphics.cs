// Stands in for Android.Graphics, Drawables, Text, Text.Style and the view animations: drawing is a no-op canvas, bitmaps keep their size, animations run to their end at once.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Phone;
using Android.Views;
using Java.Lang;
using Android.Graphics;

namespace Android.Graphics
{
	/// <summary>
	/// Imitates Android's graphics, text, span and animation classes. Canvas draws nothing and only
	/// records texts, lines and arc sweeps into drawn. Bitmaps keep only their size. Animations and
	/// animators run to their end synchronously and fire their start and end events before the call
	/// returns.
	/// </summary>
	public struct Color
	{
		readonly int argb;
		public Color(int argb) { this.argb = argb; }
		public byte A => (byte)(argb >> 24);
		public byte R => (byte)(argb >> 16);
		public byte G => (byte)(argb >> 8);
		public byte B => (byte)argb;
		public static Color Argb(int a, int r, int g, int b) => new Color((a & 255) << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255));
		public static Color Rgb(int r, int g, int b) => Argb(255, r, g, b);
		public static implicit operator int(Color c) => c.argb;
		public static readonly Color Black = new Color(unchecked((int)0xFF000000)), Blue = new Color(unchecked((int)0xFF0000FF)), Gray = new Color(unchecked((int)0xFF888888)),
			Green = new Color(unchecked((int)0xFF00FF00)), LightGray = new Color(unchecked((int)0xFFCCCCCC)), Red = new Color(unchecked((int)0xFFFF0000)),
			Transparent = new Color(0), White = new Color(-1);
		public static void ColorToHSV(Color color, float[] hsv)
		{
			float r = color.R / 255f, g = color.G / 255f, b = color.B / 255f, max = System.Math.Max(r, System.Math.Max(g, b)), min = System.Math.Min(r, System.Math.Min(g, b)), d = max - min;
			float h = d == 0 ? 0 : max == r ? 60 * ((g - b) / d % 6) : max == g ? 60 * ((b - r) / d + 2) : 60 * ((r - g) / d + 4);
			hsv[0] = h < 0 ? h + 360 : h; hsv[1] = max == 0 ? 0 : d / max; hsv[2] = max;
		}
		public static Color HSVToColor(float[] hsv)
		{
			float h = hsv[0] % 360, s = hsv[1], v = hsv[2], c = v * s, x = c * (1 - System.Math.Abs(h / 60 % 2 - 1)), m = v - c;
			float[] p = h < 60 ? new[] { c, x, 0f } : h < 120 ? new[] { x, c, 0f } : h < 180 ? new[] { 0f, c, x } : h < 240 ? new[] { 0f, x, c } : h < 300 ? new[] { x, 0f, c } : new[] { c, 0f, x };
			return Rgb((int)System.Math.Round((p[0] + m) * 255), (int)System.Math.Round((p[1] + m) * 255), (int)System.Math.Round((p[2] + m) * 255));
		}
	}
	public class Bitmap : Java.Lang.Object
	{
		public sealed class CompressFormat : Java.Lang.Object
		{
			public static readonly CompressFormat Jpeg = new CompressFormat(), Png = new CompressFormat();
		}
		public sealed class Config : Java.Lang.Object
		{
			public static readonly Config Argb8888 = new Config();
		}
		Bitmap(int w, int h) { Width = w; Height = h; }
		public int Width { get; }
		public int Height { get; }
		public int ByteCount => Width * Height * 4;
		public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);
		public static Bitmap CreateBitmap(Bitmap src) => new Bitmap(src.Width, src.Height);
		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter) => new Bitmap(width, height);
		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(dstWidth, dstHeight);
		// nothing is drawn, so the image goes out as a blank PNG of the bitmap's size
		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			void Chunk(string type, byte[] data)
			{
				var b = new byte[data.Length + 4];
				System.Text.Encoding.ASCII.GetBytes(type).CopyTo(b, 0);
				data.CopyTo(b, 4);
				uint crc = 0xFFFFFFFF;
				foreach (var x in b) { crc ^= x; for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1)); }
				stream.Write(Be(data.Length)); stream.Write(b); stream.Write(Be((int)~crc));
			}
			// Format and quality are ignored, so a Jpeg request also writes these PNG bytes, with
			// every pixel zero.
			stream.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			var ihdr = new byte[13];
			Be(Width).CopyTo(ihdr, 0); Be(Height).CopyTo(ihdr, 4); ihdr[8] = 8; ihdr[9] = 6;
			Chunk("IHDR", ihdr);
			var raw = new MemoryStream();
			using (var z = new System.IO.Compression.ZLibStream(raw, System.IO.Compression.CompressionLevel.Fastest, true))
				z.Write(new byte[(Width * 4 + 1) * Height]);
			Chunk("IDAT", raw.ToArray());
			Chunk("IEND", new byte[0]);
			return true;
		}
		static byte[] Be(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
		public void EraseColor(Color c) { }
		public void Recycle() { }
		internal static Bitmap Read(byte[] data)
		{
			// the size from a PNG's header; other data gives a small blank image
			if (data == null || data.Length < 24 || data[1] != 'P') return new Bitmap(100, 100);
			int Int(int o) => data[o] << 24 | data[o + 1] << 16 | data[o + 2] << 8 | data[o + 3];
			return new Bitmap(Int(16), Int(20));
		}
	}
	public class BitmapFactory : Java.Lang.Object
	{
		public class Options : Java.Lang.Object
		{
			public Bitmap.Config InPreferredConfig { get; set; }
		}
		/// <summary>
		/// Offset and length are ignored, and bytes that are not a PNG give a 100 by 100 bitmap,
		/// where Android returns null.
		/// </summary>
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => Bitmap.Read(data);
		public static Bitmap DecodeFile(string pathName) => File.Exists(pathName) ? Bitmap.Read(File.ReadAllBytes(pathName)) : null;
		public static Bitmap DecodeFile(string pathName, Options opts) => DecodeFile(pathName);
		/// <summary>
		/// Every resource decodes to 64 by 64, whatever its image.
		/// </summary>
		public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => Bitmap.CreateBitmap(64, 64, Bitmap.Config.Argb8888);
	}
	public class Matrix : Java.Lang.Object
	{
		/// <summary>
		/// Nothing is rotated, so CreateBitmap with this matrix keeps the requested width and
		/// height even for a quarter turn, where Android would swap them.
		/// </summary>
		public bool PostRotate(float degrees) => true;
	}
	public class Canvas : Java.Lang.Object
	{
		readonly Bitmap bitmap;
		public Canvas(Bitmap bitmap) { this.bitmap = bitmap; }
		internal List<string> drawn; // what the phone reads off a view it draws: texts, lines and arcs
		public int Width => bitmap?.Width ?? 0;
		public int Height => bitmap?.Height ?? 0;
		public bool IsHardwareAccelerated => false;
		public bool ClipPath(Path path) => true;
		public void DrawArc(RectF oval, float startAngle, float sweepAngle, bool useCenter, Paint paint) => drawn?.Add("arc " + sweepAngle.ToString("0"));
		public void DrawARGB(int a, int r, int g, int b) { }
		public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) { }
		public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) { }
		public void DrawCircle(float cx, float cy, float radius, Paint paint) { }
		public void DrawColor(Color color) { }
		public void DrawColor(Color color, PorterDuff.Mode mode) { }
		public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) => drawn?.Add("line");
		public void DrawLines(float[] pts, Paint paint) { for (int i = 0; i < pts.Length / 4; i++) drawn?.Add("line"); }
		public void DrawPath(Path path, Paint paint) { }
		public void DrawRect(RectF rect, Paint paint) { }
		public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint) { }
		public void DrawText(string text, float x, float y, Paint paint) => drawn?.Add(text);
		public void DrawText(ICharSequence text, int start, int end, float x, float y, Paint paint) { }
	}
	[Flags] public enum PaintFlags { AntiAlias = 1, UnderlineText = 8 }
	public enum TypefaceStyle { Normal = 0, Bold = 1 }
	public class Typeface : Java.Lang.Object { }
	public class Paint : Java.Lang.Object
	{
		public sealed class Align : Java.Lang.Object { public static readonly Align Center = new Align(), Left = new Align(), Right = new Align(); }
		public sealed class Style : Java.Lang.Object { public static readonly Style Fill = new Style(), FillAndStroke = new Style(), Stroke = new Style(); }
		public class FontMetricsInt : Java.Lang.Object { }
		public Paint() { }
		public Paint(PaintFlags flags) { AntiAlias = flags.HasFlag(PaintFlags.AntiAlias); }
		public int Alpha { get; set; } = 255;
		public bool AntiAlias { get; set; }
		public Color Color { get; set; }
		public float StrokeWidth { get; set; }
		public Align TextAlign { get; set; }
		public float TextSize { get; set; } = 12;
		public float Ascent() => -0.8f * TextSize;
		public float Descent() => 0.2f * TextSize;
		/// <summary>
		/// Widths are estimated at 0.55 of the text size per character rather than taken from font
		/// metrics: "hello" at size 12 measures 5 × 12 × 0.55 = 33.
		/// </summary>
		public float MeasureText(string text) => (text?.Length ?? 0) * TextSize * 0.55f;
		public float MeasureText(ICharSequence text, int start, int end) => (end - start) * TextSize * 0.55f;
		public void GetTextBounds(string text, int start, int end, Rect bounds) { bounds.Left = 0; bounds.Top = (int)Ascent(); bounds.Right = (int)MeasureText(text.Substring(start, end - start)); bounds.Bottom = (int)Descent(); }
		public void SetStyle(Style style) { }
		public Xfermode SetXfermode(Xfermode xfermode) => xfermode;
	}
	public class Path : Java.Lang.Object
	{
		public sealed class Direction : Java.Lang.Object { public static readonly Direction Ccw = new Direction(), Cw = new Direction(); }
		public sealed class FillType : Java.Lang.Object { public static readonly FillType InverseWinding = new FillType(); }
		public Path() { }
		public Path(Path src) { }
		public void SetFillType(FillType ft) { }
		public void AddCircle(float x, float y, float radius, Direction dir) { }
		public void AddRoundRect(float left, float top, float right, float bottom, float rx, float ry, Direction dir) { }
		public void Close() { }
		public void LineTo(float x, float y) { }
		public void MoveTo(float x, float y) { }
		public void QuadTo(float x1, float y1, float x2, float y2) { }
	}
	public class Point : Java.Lang.Object
	{
		public int X { get; set; }
		public int Y { get; set; }
	}
	public class PointF : Java.Lang.Object
	{
		public PointF(float x, float y) { X = x; Y = y; }
		public float X { get; set; }
		public float Y { get; set; }
	}
	public class PorterDuff : Java.Lang.Object
	{
		public sealed class Mode : Java.Lang.Object { public static readonly Mode Clear = new Mode(), Multiply = new Mode(), SrcIn = new Mode(); }
	}
	public class ColorFilter : Java.Lang.Object { }
	public class PorterDuffColorFilter : ColorFilter
	{
		public PorterDuffColorFilter(Color color, PorterDuff.Mode mode) { }
	}
	public class Xfermode : Java.Lang.Object { }
	public class PorterDuffXfermode : Xfermode
	{
		public PorterDuffXfermode(PorterDuff.Mode mode) { }
	}
	public sealed class Rect : Java.Lang.Object
	{
		public Rect() { }
		public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public int Left, Top, Right, Bottom;
		public int Width() => Right - Left;
		public int Height() => Bottom - Top;
	}
	public sealed class RectF : Java.Lang.Object
	{
		public RectF(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public float Left, Top, Right, Bottom;
	}
}

namespace Android.Graphics.Drawables
{
	public enum ShapeType { Rectangle = 0 }
	public class Drawable : Java.Lang.Object
	{
		internal string name;
		internal int level;
		public virtual int IntrinsicWidth => 64;
		public virtual int IntrinsicHeight => 64;
		public virtual void Draw(Canvas canvas) { }
		/// <summary>
		/// Bounds are not kept, and the intrinsic size is 64 by 64 for every drawable here.
		/// </summary>
		public void SetBounds(int left, int top, int right, int bottom) { }
		public bool SetLevel(int level) { this.level = level; return true; }
		public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
		public void SetColorFilter(ColorFilter colorFilter) { }
		public override string ToString() => (name ?? GetType().Name) + (level != 0 ? " level " + level : "");
	}
	public class ColorDrawable : Drawable
	{
		internal readonly Color color;
		public ColorDrawable(Color color) { this.color = color; }
		public override string ToString() => name ?? "#" + ((int)color).ToString("X8");
	}
	public class BitmapDrawable : Drawable
	{
		internal readonly Bitmap bitmap;
		public BitmapDrawable(Bitmap bitmap) { this.bitmap = bitmap; name = "bitmap " + bitmap.Width + "x" + bitmap.Height; }
	}
	public class AnimationDrawable : Drawable
	{
		internal bool running;
		public void Start() => running = true;
	}
	public class GradientDrawable : Drawable
	{
		public void SetColor(int argb) { }
		public void SetCornerRadii(float[] radii) { }
		public void SetShape(ShapeType shape) { }
	}
}

namespace Android.Text
{
	[Flags] public enum InputTypes { ClassText = 1, ClassNumber = 2, TextFlagCapSentences = 16384, TextVariationEmailAddress = 32 }
	[Flags] public enum SpanTypes { ExclusiveExclusive = 33, InclusiveInclusive = 18 }
	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after) { Text = text; Start = start; BeforeCount = before; AfterCount = after; }
		public IEnumerable<char> Text { get; }
		public int Start { get; }
		public int BeforeCount { get; }
		public int AfterCount { get; }
	}
	public interface ISpanned : ICharSequence { }
	public static class Html
	{
		/// <summary>
		/// Every tag is dropped together with its formatting, and a br tag gives no line break, as
		/// it would on Android.
		/// </summary>
		public static ISpanned FromHtml(string source) => new SpannableString(System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(source ?? "", "<[^>]*>", "")));
	}
	public interface IInputFilter { }
	public class InputFilterAllCaps : Java.Lang.Object, IInputFilter { }
	public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
	{
		internal readonly int max;
		public InputFilterLengthFilter(int max) { this.max = max; }
	}
	public class SpannableString : Java.Lang.Object, ISpanned
	{
		readonly string s;
		internal readonly List<(Java.Lang.Object what, int start, int end)> spans = new List<(Java.Lang.Object, int, int)>();
		public SpannableString(string source) { s = source ?? ""; }
		// as on Android, a span must lie within the text
		public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
		{
			if (start < 0 || end > s.Length || end < start)
				throw new IndexOutOfBoundsException();
			spans.Add((what, start, end));
		}
		public override string ToString() => s;
		public IEnumerator<char> GetEnumerator() => s.GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => s.GetEnumerator();
	}
	public class TextPaint : Paint { }
	public abstract class Layout : Java.Lang.Object
	{
		public enum Alignment { AlignNormal = 0 }
		internal int height;
		public int Height => height;
		public void Draw(Canvas c) { }
	}
	public class StaticLayout : Layout
	{
		public StaticLayout(string source, TextPaint paint, int width, Alignment align, float spacingmult, float spacingadd, bool includepad)
		{
			int perLine = System.Math.Max(1, (int)(width / System.Math.Max(1f, paint.MeasureText("x"))));
			// Estimates the height instead of breaking lines: width 100 at text size 12 fits 100 /
			// 6.6 = 15 characters a line, so 40 characters give 40 / 15 + 1 = 3 lines, or 36 ×
			// spacingmult + spacingadd.
			height = (int)((source.Length / perLine + 1) * paint.TextSize * spacingmult + spacingadd);
		}
	}
	public static class TextUtils
	{
		public sealed class TruncateAt : Java.Lang.Object { public static readonly TruncateAt End = new TruncateAt(); }
	}
}

namespace Android.Text.Method
{
	public interface IMovementMethod { }
	public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
	{
		public static IMovementMethod Instance { get; } = new LinkMovementMethod();
	}
}

namespace Android.Text.Style
{
	public abstract class CharacterStyle : Java.Lang.Object { }
	public abstract class ClickableSpan : CharacterStyle
	{
		public abstract void OnClick(View widget);
	}
	public class ForegroundColorSpan : CharacterStyle
	{
		public ForegroundColorSpan(Color color) { }
	}
	public class StyleSpan : CharacterStyle
	{
		public StyleSpan(TypefaceStyle style) { }
	}
	public abstract class ReplacementSpan : CharacterStyle
	{
		public abstract void Draw(Canvas canvas, ICharSequence text, int start, int end, float x, int top, int y, int bottom, Paint paint);
		public abstract int GetSize(Paint paint, ICharSequence text, int start, int end, Paint.FontMetricsInt fm);
	}
}

namespace Android.Views.Animations
{
	public enum Dimension { Absolute = 0, RelativeToSelf = 1, RelativeToParent = 2 }
	public class Transformation : Java.Lang.Object { }
	public abstract class Animation : Java.Lang.Object
	{
		public class AnimationEndEventArgs : EventArgs { }
		public class AnimationStartEventArgs : EventArgs { }
		public long Duration { get; set; }
		public bool FillAfter { get; set; }
		public bool FillEnabled { get; set; }
		public bool HasEnded { get; private set; }
		public event EventHandler<AnimationStartEventArgs> AnimationStart;
		public event EventHandler<AnimationEndEventArgs> AnimationEnd;
		protected virtual void ApplyTransformation(float interpolatedTime, Transformation t) { }
		public virtual bool WillChangeBounds() => false;
		// no frames are drawn: the animation reaches its end at once
		internal void Run(View v)
		{
			HasEnded = false;
			AnimationStart?.Invoke(this, new AnimationStartEventArgs());
			ApplyTransformation(1f, new Transformation());
			HasEnded = true;
			AnimationEnd?.Invoke(this, new AnimationEndEventArgs());
		}
	}
	internal sealed class XmlAnimation : Animation { }
	public class RotateAnimation : Animation
	{
		public RotateAnimation(float fromDegrees, float toDegrees, Dimension pivotXType, float pivotXValue, Dimension pivotYType, float pivotYValue) { }
	}
	public class ScaleAnimation : Animation
	{
		public ScaleAnimation(float fromX, float toX, float fromY, float toY, float pivotX, float pivotY) { }
	}
	public static class AnimationUtils
	{
		public static Animation LoadAnimation(Context context, int id)
		{
			var x = Droid.Res.Xml(id);
			// Only the duration is read from the XML, so the loaded animation changes nothing on
			// the view.
			long.TryParse((string)x.Attribute(System.Xml.Linq.XName.Get("duration", "http://schemas.android.com/apk/res/android")), out var d);
			return new XmlAnimation { Duration = d };
		}
	}
}

namespace Android.Animation
{
	public abstract class Animator : Java.Lang.Object
	{
		public event EventHandler AnimationStart;
		public event EventHandler AnimationEnd;
		internal long duration;
		public virtual Animator SetDuration(long duration) { this.duration = duration; return this; }
		/// <summary>
		/// AnimationEnd has fired before Start returns, where Android ends the animation on a later
		/// frame.
		/// </summary>
		public virtual void Start() { AnimationStart?.Invoke(this, EventArgs.Empty); Finish(); AnimationEnd?.Invoke(this, EventArgs.Empty); }
		internal virtual void Finish() { }
	}
	public class ValueAnimator : Animator
	{
		public class AnimatorUpdateEventArgs : EventArgs
		{
			public AnimatorUpdateEventArgs(ValueAnimator animation) { Animation = animation; }
			public ValueAnimator Animation { get; }
		}
		internal int[] ints;
		public event EventHandler<AnimatorUpdateEventArgs> Update;
		public Java.Lang.Object AnimatedValue { get; internal set; }
		public static ValueAnimator OfInt(params int[] values) => new ValueAnimator { ints = values };
		public override Animator SetDuration(long duration) { base.SetDuration(duration); return this; }
		internal override void Finish()
		{
			// Update fires once, carrying only the last value.
			if (ints != null) AnimatedValue = ints[ints.Length - 1];
			Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
		}
	}
	public sealed class ObjectAnimator : ValueAnimator
	{
		Java.Lang.Object target; string property; float[] floats;
		public static ObjectAnimator OfFloat(Java.Lang.Object target, string propertyName, params float[] values) => new ObjectAnimator { target = target, property = propertyName, floats = values };
		internal override void Finish()
		{
			// Only translationY is set, and any other property name is ignored, where Android sets
			// it through the matching setter.
			if (target is View v && property == "translationY") v.TranslationY = floats[floats.Length - 1];
			base.Finish();
		}
	}
	public sealed class AnimatorSet : Animator
	{
		readonly List<Animator> items = new List<Animator>();
		public void PlayTogether(params Animator[] items) => this.items.AddRange(items);
		public override Animator SetDuration(long duration) { base.SetDuration(duration); return this; }
		internal override void Finish() { foreach (var a in items) a.Start(); }
	}
}
