// Stands in for the maker's fleet service that AppsLibrary talks to: the accounts and their recorded data, held in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using AppsLibrary.Communication.MyCarWebService;
using Autolog.Requests;
using DataObjects;

namespace AppsLibrary.Cache
{
	internal static class Geo
	{
		public static double Distance(double lat1, double lon1, double lat2, double lon2)
		{
			double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLon = (lon2 - lon1) * r;
			double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
			return 6371000 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
		}
	}

	internal class Place
	{
		public string Street = "", Number = "", Zip = "", City = "";
		public double Lat, Lon;
		public string Address => $"{Street} {Number}, {Zip} {City}".Trim(' ', ',');
	}

	internal class Trip { public int From, To, Driver; public string Start = "08:00", Days = "12345"; public long Rfid; }
	internal class LiveTrip { public int From, To, Driver, MinutesAgo; }

	internal class VehicleRec : Vehicle
	{
		public int IdDevice, Home, Tank, VatStartDays, CoDriver;
		public double Odometer;
		// What the vehicle's device reports: satellites in view, GSM level, battery voltage driving and standing.
		public int Satellites = 9, GsmLevel = 4;
		public double VoltageDrive = 14.1, VoltageStop = 12.5;
		public List<int> Params = new List<int>();
		public List<Trip> Trips = new List<Trip>();
		public LiveTrip Live;
	}

	internal class MarkRec : VehicleMark { public List<VehicleModel> Models = new List<VehicleModel>(); }
	internal class PersonRec : Person { public double Style; }
	internal class UserRec { public int IdUser, IdPerson; public string Login, Password; public EPermissions Permissions; }
	internal class DeviceRec : Device { public string ActivationCode; public BuzzerState Buzzer; public int BuzzerChange; }
	internal class AreaRec { public int IdArea, IdTrigger; public string Name, Info = ""; public double Lat, Lon, Radius = 150; }

	internal class TriggerRec
	{
		public int IdTrigger, VehicleID = -1, PersonID = -1, AreaID, TimeStart, TimeStop;
		public TriggerType Type;
		public bool Active = true, Notify, Enter, Monitoring;
		public double Value;
		public string Day, Name;
	}

	internal class AlarmRec
	{
		public int ID, IdVehicle, IdPerson, IdTrigger, MinutesAgo;
		public AlarmUserType Kind;
		public TriggerType Type;
		public bool Readed;
		public double? Limit;
		public double Value;
	}

	internal class Account
	{
		public string ClientId, Name;
		public bool IsPro;
		public int IdOrgUnit;
		public List<EMyCarPermission> Features = new List<EMyCarPermission>();
		public List<UserRec> Users = new List<UserRec>();
		public List<PersonRec> Persons = new List<PersonRec>();
		public List<VehicleRec> Vehicles = new List<VehicleRec>();
		public List<DeviceRec> Devices = new List<DeviceRec>();
		public List<AreaRec> Areas = new List<AreaRec>();
		public List<TriggerRec> Triggers = new List<TriggerRec>();
		public List<AlarmRec> Alarms = new List<AlarmRec>();
		public List<long> UnknownRfids = new List<long>();
		public string VatConfig = "";
	}

	internal class FleetData
	{
		public int ApiClientActualVersio = 1;
		public List<Place> Places = new List<Place>();
		public List<MarkRec> Marks = new List<MarkRec>();
		public List<DeviceRec> Stock = new List<DeviceRec>();
		public EPermissions NewPermissions;
		public List<EMyCarPermission> NewFeatures = new List<EMyCarPermission>();
		public List<Account> Accounts = new List<Account>();
	}

	// One recorded trip with the shape of its speed over time.
	internal class RouteRec
	{
		public RouteSegment S;
		public Place A, B;
		public double Style, Road;
		public double[] Cum = new double[Steps + 1];
		public const int Steps = 40;

		public double Limit(double u) => u < 0.12 || u > 0.88 ? 50 : Road;
		public double Speed(double u) => Limit(u) * (0.9 + 0.3 * Style) * Math.Min(1, Math.Min(u, 1 - u) / 0.06);

		public double Fraction(int t)
		{
			double u = Math.Clamp((t - S.StartTime) / (double)Math.Max(1, S.StopTime - S.StartTime), 0, 1) * Steps;
			int i = Math.Min(Steps - 1, (int)u);
			return Cum[i] + (Cum[i + 1] - Cum[i]) * (u - i);
		}

		public (double lat, double lon) Position(int t) => Point(Fraction(t));

		// The way bends off the straight line between the two places (a quadratic curve).
		public (double lat, double lon) Point(double f)
		{
			double bend = S.IdSegment % 2 == 0 ? 0.12 : -0.12;
			double cLat = (A.Lat + B.Lat) / 2 - (B.Lon - A.Lon) * bend, cLon = (A.Lon + B.Lon) / 2 + (B.Lat - A.Lat) * bend;
			return ((1 - f) * (1 - f) * A.Lat + 2 * f * (1 - f) * cLat + f * f * B.Lat, (1 - f) * (1 - f) * A.Lon + 2 * f * (1 - f) * cLon + f * f * B.Lon);
		}

		public double SpeedAt(int t) => Speed(Math.Clamp((t - S.StartTime) / (double)Math.Max(1, S.StopTime - S.StartTime), 0, 1));
	}

	internal class VatState
	{
		public RepVatMark StartEv = new RepVatMark(), EndEv = new RepVatMark();
		// Odometer corrections: from each time on, the readings move by the amount.
		public List<(int Time, double Shift)> Sync = new List<(int, double)>();
		public List<VatRecDesc> Descs = new List<VatRecDesc>();
		// Start times of the records the user has edited or whose edit was dropped: the user's corrections.
		public List<int> Edits = new List<int>();
	}

	// An account's live state: its data plus what is computed from it at load.
	internal class Org
	{
		[JsonIgnore] public Account A;
		public List<Area> Areas = new List<Area>();
		[JsonIgnore] public List<Trigger> Triggers = new List<Trigger>();
		[JsonIgnore] public Dictionary<int, List<RouteRec>> Routes = new Dictionary<int, List<RouteRec>>();
		public Dictionary<int, byte[]> Photos = new Dictionary<int, byte[]>();
		public Dictionary<int, VatState> Vat = new Dictionary<int, VatState>();

		// The triggers as kept: each with the fields of its own type.
		public List<JsonElement> KeptTriggers
		{
			get => Triggers.Select(t => JsonSerializer.SerializeToElement(t, t.GetType(), FleetService.Json)).ToList();
			set => Triggers = value.Select(e => (Trigger)e.Deserialize(TriggerFactory.CreateTrigger(Enum.Parse<TriggerType>(e.GetProperty("Type").GetString())).GetType(), FleetService.Json)).ToList();
		}
	}

	// What the service keeps in the phone's data folder: the data, the accounts' live state and the moment of the first
	// load, which the times relative to the load keep (routes follow their timetable from today, as at every load).
	internal class Kept
	{
		public int Loaded, NextId;
		public FleetData Data;
		public List<Org> Orgs;
	}

	public static class FleetService
	{
		/// <summary>The data file the service loads; by default fleet.json beside this assembly.</summary>
		public static string DataFile = Path.Combine(AppContext.BaseDirectory, "fleet.json");
		/// <summary>Where mails are written, one file each; by default "outbox" under the cache's root folder.</summary>
		public static string OutboxDir;

		internal static readonly object Lock = new object();
		internal static FleetData Data;
		internal static List<Org> Orgs = new List<Org>();
		internal static int Loaded, NextId = 5000;
		internal static string RootDir;
		// The state as last loaded or kept, without the id counter (a mail alone changes nothing).
		static string kept;
		static string KeptFile => RootDir == null ? null : Path.Combine(RootDir, "fleet.json");

		internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions
		{
			IncludeFields = true, PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true,
			Converters = { new JsonStringEnumConverter() }
		};

		/// <summary>Loads the service's data: what it keeps in the phone's data folder once something has changed, else
		/// the data file, whose times then start from now.</summary>
		public static void Reset()
		{
			lock (Lock)
			{
				var k = KeptFile != null && File.Exists(KeptFile) ? JsonSerializer.Deserialize<Kept>(File.ReadAllText(KeptFile), Json) : null;
				Data = k?.Data ?? JsonSerializer.Deserialize<FleetData>(File.ReadAllText(DataFile), Json);
				Loaded = k?.Loaded ?? Now;
				Orgs = Data.Accounts.Select((a, i) => Build(a, k?.Orgs[i])).ToList();
				NextId = Math.Max(NextId, k?.NextId ?? 0);
				kept = State(0);
				CacheMgr.Logout();
			}
		}

		/// <summary>Keeps the service's data in the phone's data folder once it has changed (called after each request).</summary>
		internal static void Keep()
		{
			var s = State(0);
			if (KeptFile == null || s == kept) return;
			kept = s;
			File.WriteAllText(KeptFile, State(NextId));
		}

		static string State(int nextId) => JsonSerializer.Serialize(new Kept { Loaded = Loaded, NextId = nextId, Data = Data, Orgs = Orgs }, Json);

		internal static int Now => DateTime.UtcNow.ToMyCarTime();
		internal static int Id() => ++NextId;

		internal static T Copy<T>(T o) where T : class =>
			o == null ? null : (T)JsonSerializer.Deserialize(JsonSerializer.Serialize(o, o.GetType(), Json), o.GetType(), Json);

		// Copies the fields that T declares (or inherits) and src has too.
		internal static T As<T>(object src) where T : new()
		{
			var t = new T();
			foreach (var f in typeof(T).GetFields()) if (f.DeclaringType.IsInstanceOfType(src)) f.SetValue(t, f.GetValue(src));
			return t;
		}

		static Org Build(Account a, Org k)
		{
			var o = new Org { A = a };
			foreach (var r in a.Areas)
				o.Areas.Add(new Area
				{
					IdArea = r.IdArea, IdTrigger = r.IdTrigger, Name = r.Name, Info = r.Info, IdAreaType = 3,
					Points = { new AreaPointObj(1, r.Lon, r.Lat), new AreaPointObj(2, r.Lon + r.Radius / (111320 * Math.Cos(r.Lat * Math.PI / 180)), r.Lat) }
				});
			foreach (var r in a.Triggers) o.Triggers.Add(ToTrigger(r));
			// What was kept stands for what the data describes. The VAT evidence is set up at load (its start counts back from
			// today), so that it is kept with the rest once something changes.
			if (k != null) { k.A = a; o = k; }
			foreach (var v in a.Vehicles) { BuildRoutes(o, v); Vat(o, v); }
			return o;
		}

		static Trigger ToTrigger(TriggerRec r)
		{
			var t = TriggerFactory.CreateTrigger(r.Type);
			t.IdTrigger = r.IdTrigger; t.Active = r.Active; t.Notify = r.Notify;
			switch (t)
			{
				case TriggerVoltageLow x: x.Params.MinVoltage = r.Value; x.Params.VehicleID = r.VehicleID; break;
				case TriggerSpeedExceedXX x: x.Params.SpeedLimit = (int)r.Value; x.Params.VehicleID = r.VehicleID; break;
				case TriggerSpeedLimitExceed x: x.Params.SpeedTreshold = (int)r.Value; x.Params.PersonID = r.PersonID; break;
				case TriggerEntryArea x: x.Params.AreaID = r.AreaID; x.Params.PersonID = r.PersonID; x.Params.IsAreaMonitoring = r.Monitoring; break;
				case TriggerStartCar x:
					x.Params.DayOption = Enum.Parse<TriggerStartCar.EDaysOptions>(r.Day ?? "AllDays");
					x.Params.TimeStart = r.TimeStart; x.Params.TimeStop = r.TimeStop; x.Params.VehicleID = r.VehicleID; break;
				case TriggerRegionChange x: x.Param.Enter = r.Enter; x.Param.Name = r.Name; x.Param.VehicleID = r.VehicleID; break;
			}
			return t;
		}

		internal static Place PlaceAt(int i) => Data.Places[Math.Clamp(i, 0, Data.Places.Count - 1)];

		internal static Place Nearest(double lat, double lon) => Data.Places.OrderBy(p => Geo.Distance(lat, lon, p.Lat, p.Lon)).First();

		// Routes of the last 92 days and of today, from each vehicle's weekly timetable, plus the trip under way at load.
		internal static void BuildRoutes(Org o, VehicleRec v)
		{
			var list = new List<RouteRec>();
			var today = DateTime.Today;
			for (int d = -92; d <= 0; d++)
			{
				var day = today.AddDays(d);
				int iso = day.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)day.DayOfWeek;
				foreach (var t in v.Trips.Where(t => t.Days.Contains(iso.ToString())))
				{
					var p = TimeSpan.Parse(t.Start);
					list.Add(MakeRoute(o, v, t.From, t.To, t.Driver, t.Rfid, day.Add(p).ToUniversalTime().ToMyCarTime()));
				}
			}
			list.Sort((x, y) => x.S.StartTime.CompareTo(y.S.StartTime));
			// A trip never starts before the one before it has ended.
			for (int i = 1; i < list.Count; i++)
				if (list[i].S.StartTime < list[i - 1].S.StopTime + 300)
				{
					int shift = list[i - 1].S.StopTime + 300 - list[i].S.StartTime;
					list[i].S.StartTime += shift; list[i].S.StopTime += shift;
				}
			// The trip under way at load replaces the timetable's trips it would overlap.
			if (v.Live != null)
			{
				var live = MakeRoute(o, v, v.Live.From, v.Live.To, v.Live.Driver, 0, Loaded - v.Live.MinutesAgo * 60);
				list.RemoveAll(r => r.S.StartTime < live.S.StopTime + 300 && r.S.StopTime + 300 > live.S.StartTime);
				list.Add(live);
				list.Sort((x, y) => x.S.StartTime.CompareTo(y.S.StartTime));
			}
			o.Routes[v.IdMeasureObject] = list;
		}

		static RouteRec MakeRoute(Org o, VehicleRec v, int from, int to, int driver, long rfid, int start)
		{
			var r = new RouteRec { A = PlaceAt(from), B = PlaceAt(to) };
			var person = o.A.Persons.FirstOrDefault(p => p.IdPerson == driver);
			r.Style = person?.Style ?? 0.5;
			r.S = new RouteSegment
			{
				IdSegment = Id(), IdVehicle = v.IdMeasureObject, IdDriver = person?.IdPerson ?? 0, RFID = person?.RFID ?? rfid, StartTime = start,
				AddressStart = r.A.Address, AddressStop = r.B.Address, LatitudeStart = r.A.Lat, LongitudeStart = r.A.Lon, LatitudeStop = r.B.Lat, LongitudeStop = r.B.Lon
			};
			double km = 0;
			var prev = r.Point(0);
			for (int i = 1; i <= 20; i++)
			{
				var p = r.Point(i / 20.0);
				km += Geo.Distance(prev.lat, prev.lon, p.lat, p.lon) / 1000;
				prev = p;
			}
			km *= 1.15;
			r.Road = km > 40 ? 120 : 90;
			// Distance covered follows the speed profile: cumulative share of the distance per time step.
			var v1 = Enumerable.Range(0, RouteRec.Steps + 1).Select(k => r.Speed((double)k / RouteRec.Steps)).ToArray();
			double sum = 0;
			r.Cum = new double[RouteRec.Steps + 1];
			for (int k = 1; k <= RouteRec.Steps; k++) { sum += (v1[k - 1] + v1[k]) / 2; r.Cum[k] = sum; }
			for (int k = 1; k <= RouteRec.Steps; k++) r.Cum[k] /= sum;
			double avg = sum / RouteRec.Steps;
			r.S.Length = Math.Round(km, 1);
			r.S.StopTime = start + (int)(km / avg * 3600);
			r.S.SpeedAvg = (int)Math.Round(avg);
			r.S.SpeedMax = (int)Math.Round(v1.Max());
			return r;
		}

		// Finished routes of a vehicle that overlap the period.
		internal static IEnumerable<RouteRec> Routes(Org o, int idVehicle, int from, int to)
		{
			int now = Now;
			return o.Routes.TryGetValue(idVehicle, out var l) ? l.Where(r => r.S.StopTime <= now && r.S.StopTime >= from && r.S.StartTime <= to) : Enumerable.Empty<RouteRec>();
		}

		internal static IEnumerable<RouteRec> AllRoutes(Org o, int from, int to) => o.A.Vehicles.SelectMany(v => Routes(o, v.IdMeasureObject, from, to));

		internal static RouteRec Current(Org o, int idVehicle, int t) =>
			o.Routes.TryGetValue(idVehicle, out var l) ? l.FirstOrDefault(r => r.S.StartTime <= t && r.S.StopTime > t) : null;

		internal static RouteRec Last(Org o, int idVehicle, int t) =>
			o.Routes.TryGetValue(idVehicle, out var l) ? l.LastOrDefault(r => r.S.StopTime <= t) : null;

		internal static (double lat, double lon) PositionAt(Org o, VehicleRec v, int t)
		{
			var cur = Current(o, v.IdMeasureObject, t);
			if (cur != null) return cur.Position(t);
			var last = Last(o, v.IdMeasureObject, t);
			var p = last?.B ?? PlaceAt(v.Home);
			return (p.Lat, p.Lon);
		}

		internal static double Odometer(Org o, VehicleRec v, int t)
		{
			double shift = o.Vat.TryGetValue(v.IdMeasureObject, out var s) ? s.Sync.Where(x => x.Time <= t).Sum(x => x.Shift) : 0;
			return v.Odometer + shift - Routes(o, v.IdMeasureObject, t, int.MaxValue).Where(r => r.S.StartTime >= t).Sum(r => r.S.Length);
		}

		internal static double Fuel(Org o, VehicleRec v, int t)
		{
			var midnight = t.FromMyCarTime().ToLocalTime().Date.ToUniversalTime().ToMyCarTime();
			double km = Routes(o, v.IdMeasureObject, midnight, t).Where(r => r.S.StartTime >= midnight).Sum(r => r.S.Length);
			var cur = Current(o, v.IdMeasureObject, t);
			if (cur != null) km += cur.S.Length * cur.Fraction(t);
			return Math.Max(0, v.Tank * 0.9 - km * 0.07);
		}

		internal static VatState Vat(Org o, VehicleRec v)
		{
			if (!o.Vat.TryGetValue(v.IdMeasureObject, out var s))
			{
				o.Vat[v.IdMeasureObject] = s = new VatState();
				if (v.VatStartDays > 0)
				{
					s.StartEv.Time = DateTime.Today.AddDays(-v.VatStartDays).ToUniversalTime().ToMyCarTime();
					s.StartEv.Value = Odometer(o, v, s.StartEv.Time);
				}
			}
			return s;
		}

		// A blank PNG image (light grey) of the given size.
		internal static byte[] BlankPng(int w, int h)
		{
			w = Math.Max(1, w); h = Math.Max(1, h);
			var raw = new byte[(w * 3 + 1) * h];
			for (int y = 0; y < h; y++) { raw[y * (w * 3 + 1)] = 0; for (int x = 1; x <= w * 3; x++) raw[y * (w * 3 + 1) + x] = 0xE8; }
			var z = new MemoryStream();
			using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) zs.Write(raw, 0, raw.Length);
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			var ihdr = new byte[13];
			BE(ihdr, 0, (uint)w); BE(ihdr, 4, (uint)h); ihdr[8] = 8; ihdr[9] = 2;
			Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", z.ToArray()); Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void BE(byte[] b, int i, uint v) { b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v; }

		static void Chunk(Stream s, string type, byte[] data)
		{
			var b = new byte[4];
			BE(b, 0, (uint)data.Length); s.Write(b);
			var td = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
			s.Write(td);
			uint c = 0xFFFFFFFF;
			foreach (var x in td) { c ^= x; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1; }
			BE(b, 0, c ^ 0xFFFFFFFF); s.Write(b);
		}

		// Writes one mail (with its attachments) as a MIME file into the outbox.
		internal static void Mail(string to, string subject, string body, params (string name, byte[] data)[] attachments)
		{
			var dir = OutboxDir ?? Path.Combine(RootDir ?? AppContext.BaseDirectory, "outbox");
			Directory.CreateDirectory(dir);
			var sb = new StringBuilder();
			const string b = "=_mycar_part";
			sb.Append($"To: {to}\r\nSubject: {subject}\r\nDate: {DateTime.Now:R}\r\nMIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"{b}\"\r\n\r\n");
			sb.Append($"--{b}\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n{body}\r\n");
			foreach (var (name, data) in attachments.Where(a => a.data != null))
				sb.Append($"--{b}\r\nContent-Type: application/octet-stream; name=\"{name}\"\r\nContent-Disposition: attachment; filename=\"{name}\"\r\nContent-Transfer-Encoding: base64\r\n\r\n{Convert.ToBase64String(data, Base64FormattingOptions.InsertLineBreaks)}\r\n");
			sb.Append($"--{b}--\r\n");
			File.WriteAllText(Path.Combine(dir, $"{DateTime.Now:yyyyMMdd_HHmmss_fff}_{Id()}.eml"), sb.ToString());
		}
	}
}
