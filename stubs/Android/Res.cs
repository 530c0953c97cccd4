// Stands in for Android's resource system: ids from the app's generated Resource class, values and files from its Resources/ folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Phone;

namespace Android.Content.Res
{
	/// <summary>
	/// Resolves resource ids and values for the app: it reflects over the generated Resource class
	/// to map ids to names both ways, and reads the XML under the Resources folder beside the app
	/// assembly. The layout inflater and attribute sets both use these lookups.
	/// </summary>
	public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }
	public class Configuration : Java.Lang.Object
	{
		public Orientation Orientation { get; set; } = Orientation.Portrait;
	}

	public class Resources : Java.Lang.Object
	{
		internal readonly Dictionary<int, (string kind, string name)> ids = new Dictionary<int, (string, string)>();
		internal readonly Dictionary<(string kind, string name), int> byName = new Dictionary<(string, string), int>();
		readonly Dictionary<(string kind, string name), XElement> values = new Dictionary<(string, string), XElement>();
		internal readonly string dir;
		public Configuration Configuration { get; } = new Configuration();
		public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

		internal Resources(Assembly app)
		{
			dir = Path.Combine(Path.GetDirectoryName(app.Location), "Resources");
			var r = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
			if (r != null)
				foreach (var k in r.GetNestedTypes())
					foreach (var f in k.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(int)))
					{
						int id = (int)f.GetRawConstantValue();
						if (k.Name != "Styleable") ids[id] = (k.Name, f.Name);
						byName[(k.Name, f.Name)] = id;
					}
			if (Directory.Exists(Path.Combine(dir, "values")))
				foreach (var file in Directory.GetFiles(Path.Combine(dir, "values"), "*.xml"))
					foreach (var e in XDocument.Load(file).Root.Elements())
					{
						var kind = e.Name.LocalName switch { "string" => "String", "color" => "Color", "dimen" => "Dimension", "string-array" => "Array", "array" => "Array", "integer-array" => "Array", _ => null };
						if (kind != null) values[(kind, (string)e.Attribute("name"))] = e;
					}
		}

		internal (string kind, string name) Name(int id) => ids.TryGetValue(id, out var n) ? n : (null, null);
		internal string IdName(int id) => ids.TryGetValue(id, out var n) && n.kind == "Id" ? n.name : null;

		XElement Value(int id, string kind)
		{
			var n = Name(id);
			if (n.kind == kind && values.TryGetValue(n, out var e)) return e;
			throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
		}

		// "@string/x", "@color/x", "@dimen/x" references and the literal text of an attribute or value
		internal int RefId(string value)
		{
			if (value == null || !value.StartsWith("@")) return 0;
			if (value == "@android:id/text1") return Resource.Id.Text1;
			var p = value.TrimStart('@', '+').Split('/');
			if (p.Length != 2) return 0;
			var kind = p[0] switch { "string" => "String", "color" => "Color", "dimen" => "Dimension", "drawable" => "Drawable", "layout" => "Layout", "id" => "Id", "anim" => "Animation", "array" => "Array", "mipmap" => "Drawable", _ => p[0] };
			return byName.TryGetValue((kind, p[1]), out var id) ? id : 0;
		}
		internal string Text(string value)
		{
			if (value == null) return null;
			if (value.StartsWith("@string/")) { var id = RefId(value); return id == 0 ? value : GetString(id); }
			return Unescape(value);
		}
		static string Unescape(string s)
		{
			s = s.Trim();
			if (s.Length > 1 && s[0] == '"' && s[s.Length - 1] == '"') s = s.Substring(1, s.Length - 2);
			return s.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\@", "@");
		}
		internal int ColorValue(string v)
		{
			if (v.StartsWith("@")) return GetColor(RefId(v));
			v = v.TrimStart('#');
			if (v.Length <= 4) v = string.Concat(v.Select(c => new string(c, 2)));
			uint c = uint.Parse(v, NumberStyles.HexNumber);
			if (v.Length == 6) c |= 0xFF000000;
			return unchecked((int)c);
		}
		internal float DimenValue(string v)
		{
			if (v.StartsWith("@")) return GetDimension(RefId(v));
			var unit = new string(v.SkipWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
			float n = float.Parse(v.Substring(0, v.Length - unit.Length), CultureInfo.InvariantCulture);
			// Units other than dp, dip, sp and pt, such as in and mm, are taken as raw pixels
			// here. Also, pt scales by density times 160 here, where Android scales it by the
			// display's xdpi.
			return unit switch { "dp" or "dip" => n * DisplayMetrics.Density, "sp" => n * DisplayMetrics.ScaledDensity, "pt" => n * DisplayMetrics.Density * 160 / 72, _ => n };
		}

		public string GetString(int id) => Unescape(Value(id, "String").Value);
		public string[] GetStringArray(int id) => Value(id, "Array").Elements("item").Select(i => Text(i.Value)).ToArray();
		public Android.Graphics.Color GetColor(int id) => new Android.Graphics.Color(ColorValue(Value(id, "Color").Value.Trim()));
		public float GetDimension(int id) => DimenValue(Value(id, "Dimension").Value.Trim());
		/// <summary>
		/// Math.Round makes 2.5 give 2 and 0.3 give 0. Android adds 0.5 and truncates, which gives
		/// 3 for 2.5, and it turns any small nonzero size into at least 1 pixel.
		/// </summary>
		public int GetDimensionPixelSize(int id) => (int)Math.Round(GetDimension(id));
		/// <summary>
		/// defPackage is ignored here. A qualified name such as "package:type/name", which Android
		/// accepts, finds nothing here and gives 0.
		/// </summary>
		public int GetIdentifier(string name, string defType, string defPackage)
		{
			var kind = defType switch { "string" => "String", "color" => "Color", "dimen" => "Dimension", "drawable" => "Drawable", "layout" => "Layout", "id" => "Id", "array" => "Array", "anim" => "Animation", _ => defType };
			return name != null && byName.TryGetValue((kind, name), out var id) ? id : 0;
		}
		public Android.Graphics.Drawables.Drawable GetDrawable(int id)
		{
			var n = Name(id);
			if (n.kind == "Color") return new Android.Graphics.Drawables.ColorDrawable(new Android.Graphics.Color(GetColor(id)));
			if (n.kind != "Drawable") throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
			var file = File(id);
			Android.Graphics.Drawables.Drawable d = file != null && file.EndsWith(".xml") && XDocument.Load(file).Root.Name.LocalName == "animation-list"
				? new Android.Graphics.Drawables.AnimationDrawable() : new Android.Graphics.Drawables.Drawable();
			d.name = n.name;
			return d;
		}
		// the file of a layout, drawable or anim id, by the name the code uses
		internal string File(int id)
		{
			var n = Name(id);
			var folder = n.kind switch { "Layout" => "layout", "Drawable" => "drawable", "Animation" => "anim", _ => null };
			if (folder == null || !Directory.Exists(dir)) return null;
			foreach (var d in Directory.GetDirectories(dir, folder + "*"))
				foreach (var f in Directory.GetFiles(d, n.name + ".*"))
					if (Path.GetFileName(f).Split('.')[0] == n.name) return f;
			return null;
		}
		internal XElement Xml(int id)
		{
			if (id == Resource.Layout.SimpleListItem1 || id == Resource.Layout.SimpleSpinnerDropDownItem) return new XElement("TextView", new XAttribute("id", "@android:id/text1"));
			var f = File(id) ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
			return XDocument.Load(f).Root;
		}

		public class NotFoundException : Android.Util.AndroidRuntimeException
		{
			public NotFoundException(string message) : base(message) { }
		}
	}

	public class TypedArray : Java.Lang.Object
	{
		readonly Android.Util.IAttributeSet set;
		readonly int[] attrs;
		internal TypedArray(Android.Util.IAttributeSet set, int[] attrs) { this.set = set; this.attrs = attrs; }
		string Raw(int index)
		{
			var n = Droid.Res.Name(attrs[index]).name;
			return n == null ? null : (set as Attrs)?.Get(n);
		}
		public int GetInt(int index, int defValue) => int.TryParse(Raw(index), out var v) ? v : defValue;
		public void Recycle() { }
	}
}

namespace Android.Util
{
	public class AndroidRuntimeException : Java.Lang.RuntimeException
	{
		public AndroidRuntimeException(string message) : base(message) { }
	}
}

namespace Android.Phone
{
	// the attributes of one layout element
	internal sealed class Attrs : Java.Lang.Object, Android.Util.IAttributeSet
	{
		internal readonly XElement e;
		internal Attrs(XElement e) { this.e = e; }
		internal string Get(string name) => (string)e.Attributes().FirstOrDefault(a => a.Name.LocalName == name);
		public string GetAttributeValue(string namespaceUri, string name) => Get(name);
		public int GetAttributeResourceValue(string namespaceUri, string attribute, int defaultValue)
		{
			var id = Droid.Res.RefId(Get(attribute));
			return id == 0 ? defaultValue : id;
		}
	}
}
