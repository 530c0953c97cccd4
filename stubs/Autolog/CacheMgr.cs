// Stands in for the maker's library AppsLibrary.Cache (CacheMgr: the session, its cache and the calls to the fleet service).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AppsLibrary.Communication.MyCarWebService;
using Alfa.DataTypes;
using Autolog.Requests;
using DataObjects;
using static AppsLibrary.Cache.FleetService;

namespace AppsLibrary.Cache
{
	public static class CacheMgr
	{
		public enum ELocalParamOeration { Get, Set }
		public delegate void DLocalParamStore(string name, ELocalParamOeration operation, ref string value);

		static bool initialized;
		static CacheImages.CreateImageD createImage;
		static int mapW = 320, smallW = 320, mapH = 200, smallH = 130;
		static Org org;
		static UserRec user;
		static CObjVehicles vehicles = new CObjVehicles();
		static CObjPersons persons = new CObjPersons();
		static CObjAreas areas = new CObjAreas();
		static CObjTriggers triggers = new CObjTriggers();

		public static bool IsProVersion { get; private set; }
		public static EPermissions UserPermissions { get; private set; }
		public static int IdLoggedUser { get; private set; }
		public static int GetIdOrgUnitLoggedUser() => org?.A.IdOrgUnit ?? 0;

		public static bool Initialize(string rootPath, string separator, DLocalParamStore paramStore, CacheImages.GetMemoryInfoD memoryInfo,
			CacheImages.CreateImageD create, CacheImages.LoadImageD load, CacheImages.SaveImageD save, CacheImages.GetImageCopyD copy, CacheImages.ReleaseImageD release)
		{
			RootDir = rootPath;
			createImage = create;
			Reset();
			initialized = true;
			return true;
		}

		public static bool IsInitialized() => initialized;

		public static void SetMapsProperty(int width, int smallWidth, int height, int smallHeight, byte zoom)
		{
			mapW = width; smallW = smallWidth; mapH = height; smallH = smallHeight;
		}

		public static void Logout()
		{
			lock (Lock)
			{
				org = null; user = null; IsProVersion = false; UserPermissions = 0; IdLoggedUser = 0;
				vehicles = new CObjVehicles(); persons = new CObjPersons(); areas = new CObjAreas(); triggers = new CObjTriggers();
				lock (MyCarWebService.Instance.Features) MyCarWebService.Instance.Features.Clear();
			}
		}

		// Status and counters are computed when asked, so the background refresh has nothing to switch.
		public static void PauseBackgroundThread() { }
		public static void ResumeBackgroundThread() { }
		public static void ActivateVehiclesStatus() { }
		public static void DeactivateVehiclesStatus() { }

		// ---- cache reads ----

		public static CObjVehicles GetVehicles() => vehicles;
		public static Vehicle GetVehicle(int id) => vehicles.Vehicles.FirstOrDefault(v => v.IdMeasureObject == id);
		public static CObjPersons GetPersons() => persons;

		public static Person GetPerson(int idPerson, long rfid = -1) =>
			idPerson > 0 ? persons.Persons.FirstOrDefault(p => p.IdPerson == idPerson) : rfid > 0 ? persons.Persons.FirstOrDefault(p => p.RFID == rfid) : null;

		public static dynamic GetPersonsPhoto(int idPerson)
		{
			byte[] data;
			lock (Lock) if (org == null || !org.Photos.TryGetValue(idPerson, out data)) return null;
			return Image(data, CacheImages.EImageType.Avatar_Thumb);
		}

		public static CObjAreas GetAreas() => areas;
		public static Area GetArea(int idArea) => areas.Areas.FirstOrDefault(a => a.IdArea == idArea);
		public static CObjTriggers GetTriggers() => triggers;
		public static Trigger GetTriggerByID(int idTrigger) => triggers.Trigers.FirstOrDefault(t => t.IdTrigger == idTrigger);

		public static void SetAreaTrigger(int idArea, int idTrigger)
		{
			var a = GetArea(idArea);
			if (a != null) a.IdTrigger = idTrigger;
		}

		public static CObjParams GetParams(int idVehicle)
		{
			var r = new CObjParams();
			lock (Lock)
			{
				var v = Veh(idVehicle);
				if (v != null)
					r.Params = v.Params.Select(t => new Parameter { IdParam = idVehicle * 100 + t, IdParamType = t, Name = ParamName(t), Precision = ParamPrecision(t) }).ToList();
			}
			return r;
		}

		public static CObjAlarmsCnt GetAlarmsCnt()
		{
			var r = new CObjAlarmsCnt();
			lock (Lock)
			{
				if (org == null) return r;
				int now = Now;
				var unread = org.A.Alarms.Where(a => !a.Readed && AlarmTime(a) <= now).ToList();
				r.Reply.AreaAlarms = unread.Count(a => a.Kind == AlarmUserType.Visits);
				r.Reply.Notifications = unread.Count(a => a.Kind == AlarmUserType.Notifications || a.Kind == AlarmUserType.INFO);
				r.Reply.Alarms = unread.Count - r.Reply.AreaAlarms - r.Reply.Notifications;
			}
			return r;
		}

		public static List<Device> UnallocatedDevs()
		{
			lock (Lock)
				return org == null ? new List<Device>() : org.A.Devices.Where(d => org.A.Vehicles.All(v => v.IdDevice != d.IdDevice)).Select(As<Device>).ToList();
		}

		public static Device VehicleDevice(int idVehicle)
		{
			lock (Lock)
			{
				var v = Veh(idVehicle);
				var d = v == null ? null : org.A.Devices.FirstOrDefault(x => x.IdDevice == v.IdDevice);
				return d == null ? null : As<Device>(d);
			}
		}

		public static dynamic GetMap(Area area) => Image(BlankPng(mapW, mapH), CacheImages.EImageType.Map);
		public static dynamic GetSmallMap(Area area) => Image(BlankPng(smallW, smallH), CacheImages.EImageType.SmallMap);
		public static dynamic GetSmallMap(double lat, double lon) => Image(BlankPng(smallW, smallH), CacheImages.EImageType.SmallMap);
		public static dynamic GetSmallMapForStops(double lat, double lon) => Image(BlankPng(smallW, smallH), CacheImages.EImageType.SmallMap);

		static object Image(byte[] data, CacheImages.EImageType type)
		{
			object img = null;
			if (createImage != null && createImage(data, type, out img, out _)) return img;
			return null;
		}

		// ---- calls to the service; each answers from a worker thread ----

		static void Call(Request.DResultFn cb, object req, Func<CacheRequest, object> work, CacheRequest.CacheRequestType type = CacheRequest.CacheRequestType.Other, bool anonymous = false)
		{
			Task.Run(() =>
			{
				var r = new CacheRequest { RequestParams = req, RequestType = type };
				progress = new List<double>();
				try
				{
					lock (Lock)
					{
						if (org == null && !anonymous)
							r.ResultCode = ResultCodes.Error_NotLoggedIn;
						else
							r.RequestReply = work(r);
						Keep();
					}
				}
				catch (Exception)
				{
					r.RequestResult = ReqResult.RuntimeError;
				}
				// Progress is reported outside the lock, before the last call.
				foreach (var p in progress)
					cb?.Invoke(new CacheRequest { RequestParams = req, RequestType = type, RequestProgress = ReqProgress.InProgress, ProgressInPercent = p });
				cb?.Invoke(r);
			});
		}

		[ThreadStatic] static List<double> progress;

		static void Progress(double percent) => progress.Add(percent);

		class LoginArgs { public string ClientId, Login, Password; }

		public static void LoginAsync(string clientId, string login, string password, string token, NotificationDeviceType deviceType, Request.DResultFn cb)
		{
			var args = new LoginArgs { ClientId = clientId, Login = login, Password = password };
			Call(cb, args, r =>
			{
				var o = Orgs.FirstOrDefault(x => string.Equals(x.A.ClientId, clientId?.Trim(), StringComparison.OrdinalIgnoreCase));
				var u = o?.A.Users.FirstOrDefault(x => x.Login == login?.Trim() && x.Password == password);
				if (u == null) { r.ResultCode = ResultCodes.Error_WrongLoginOrPassword; return null; }
				Progress(10);
				Open(o, u, Progress);
				return new LoginReply { ApiClientActualVersio = Data.ApiClientActualVersio };
			}, anonymous: true);
		}

		// Opens the user's session: the cache takes the account's data.
		static void Open(Org o, UserRec u, Action<double> progress)
		{
			org = o; user = u;
			IsProVersion = o.A.IsPro;
			UserPermissions = u.Permissions;
			IdLoggedUser = u.IdPerson;
			lock (MyCarWebService.Instance.Features)
			{
				MyCarWebService.Instance.Features.Clear();
				MyCarWebService.Instance.Features.UnionWith(o.A.Features);
			}
			FillVehicles(); progress(40);
			FillPersons(); progress(60);
			FillAreas(); progress(80);
			FillTriggers();
		}

		static void FillVehicles() => vehicles = new CObjVehicles { Vehicles = org.A.Vehicles.Select(As<Vehicle>).ToList() };
		static void FillPersons() => persons = new CObjPersons { Persons = org.A.Persons.Select(p => { var x = As<Person>(p); x.HavePhoto = org.Photos.ContainsKey(p.IdPerson); x.IdUser = org.A.Users.FirstOrDefault(u => u.IdPerson == p.IdPerson)?.IdUser ?? -1; return x; }).ToList() };
		static void FillAreas() => areas = new CObjAreas { Areas = org.Areas.Select(a => { var x = As<Area>(a); x.Points = a.Points.Select(p => new AreaPointObj(p.Order, p.Longitude, p.Latitude)).ToList(); return x; }).ToList() };
		static void FillTriggers() => triggers = new CObjTriggers { Trigers = org.Triggers.Select(Copy).ToList() };

		static VehicleRec Veh(int id) => org?.A.Vehicles.FirstOrDefault(v => v.IdMeasureObject == id);
		static PersonRec Per(int id) => org?.A.Persons.FirstOrDefault(p => p.IdPerson == id);
		static int AlarmTime(AlarmRec a) => Loaded - a.MinutesAgo * 60;

		static string ParamName(int type)
		{
			switch (type)
			{
				case 1: return "Paliwo";
				case 2: return "Prędkość";
				case 3: return "Pozycja";
				case 4: return "Zapis GPS";
				case 5: return "Obroty silnika";
				case 6: return "Temperatura silnika";
				case 7: return "Napięcie akumulatora";
				case 16: return "Zapłon";
				default: return "Parametr " + type;
			}
		}

		static double ParamPrecision(int type) => type == 3 || type == 4 ? 0.000001 : type == 7 ? 0.01 : type == 1 || type == 6 ? 0.1 : 1;

		// ---- vehicles, status, values ----

		public static void GetVehiclesAsync(Request.DResultFn cb) => Call(cb, null, r => { FillVehicles(); return vehicles; });

		public static void ActivCarsAsync(ActiveCarsRequest req, Request.DResultFn cb) => Call(cb, req, r => new ActiveCarsReply
		{
			IdRequest = req.IdRequest,
			Vehicles = org.A.Vehicles.Where(v => Routes(org, v.IdMeasureObject, req.From, req.To).Any()).Select(v => v.IdMeasureObject).ToList()
		});

		public static void GetStatusVehiclesAsync(Request.DResultFn cb) => Call(cb, null, r => new CObjStatusVehicles
		{
			Vehicles = org.A.Vehicles.Select(v =>
			{
				var s = Status(v);
				bool toll = !string.IsNullOrEmpty(v.BusinessNumber);
				return new VehicleStatusInfo
				{
					IdVehicle = s.IdVehicle, Latitude = s.Latitude, Longitude = s.Longitude, Speed = s.Speed < 0 ? -1 : s.Speed * 10, RFID = s.RFID, Address = s.Address,
					// A vehicle without a device has sent no data at all.
					State = v.IdDevice == 0 ? VehicleState.NoData : s.State,
					// e-TOLL and SENT-GEO report for vehicles with a business number: sending, stopped, or failing without a device.
					EtollState = !toll ? ETollStatus.None : !v.SendToEtoll ? ETollStatus.Stopped : v.IdDevice == 0 ? ETollStatus.Inactive : ETollStatus.Active,
					SentGeoState = !toll ? (SentgeoState?)null : !v.SentgeoActive ? SentgeoState.Stopped : v.IdDevice == 0 ? SentgeoState.Inactive : SentgeoState.Active,
					EtollStateTime = toll ? s.Time : (int?)null, SentGeoStateTime = toll ? s.Time : (int?)null
				};
			}).ToList()
		});

		public static void GetShortStatusAsync(int idVehicle, Request.DResultFn cb) => Call(cb, idVehicle, r =>
		{
			var v = Veh(idVehicle);
			if (v == null) { r.ResultCode = ResultCodes.Unit_Not_Found; return null; }
			return Status(v);
		});

		static ShortStatus Status(VehicleRec v)
		{
			int now = Now;
			var cur = Current(org, v.IdMeasureObject, now);
			var last = Last(org, v.IdMeasureObject, now);
			var pos = PositionAt(org, v, now);
			var near = Nearest(pos.lat, pos.lon);
			var s = new ShortStatus
			{
				IdVehicle = v.IdMeasureObject, Time = now, Latitude = (int)(pos.lat * 1e6), Longitude = (int)(pos.lon * 1e6), Satellites = v.Satellites, GSMLevel = v.GsmLevel,
				Fuel = Math.Round(Fuel(org, v, now), 1), Address = near.Address
			};
			if (v.IdDevice == 0)
			{
				s.State = VehicleState.NotCon; s.Speed = -1; s.Satellites = 0; s.GSMLevel = 0; s.Time = 0;
				s.Latitude = s.Longitude = 361000000; s.Address = "";
				return s;
			}
			if (cur != null)
			{
				s.State = VehicleState.Run; s.Speed = (int)cur.SpeedAt(now); s.SpeedLimit = (int)cur.Limit((now - cur.S.StartTime) / (double)(cur.S.StopTime - cur.S.StartTime));
				s.Rotation = 900 + s.Speed * 25; s.Voltage = v.VoltageDrive; s.IgnChTime = cur.S.StartTime; s.IdDriver = cur.S.IdDriver; s.RFID = cur.S.RFID;
			}
			else
			{
				s.State = VehicleState.Stop; s.Voltage = v.VoltageStop; s.IgnChTime = last?.S.StopTime ?? Loaded;
				if (last != null) { s.IdDriver = last.S.IdDriver; s.RFID = last.S.RFID; s.Address = last.B.Address; }
			}
			return s;
		}

		public static void GetParamsValuesAsync(ParamsValuesRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			var v = Veh(req.IdVehicle);
			if (v == null) { r.ResultCode = ResultCodes.Unit_Not_Found; return null; }
			int to = Math.Min(req.To, Now), from = req.From;
			var routes = Routes(org, v.IdMeasureObject, from, to).ToList();
			var cur = Current(org, v.IdMeasureObject, to);
			if (cur != null) routes.Add(cur);
			Progress(50);
			int step = to - from > 2 * 86400 ? 120 : 30;
			var times = new SortedSet<int>();
			for (int t = from - from % 900 + 900; t <= to; t += 900) times.Add(t);
			foreach (var rt in routes)
				for (int t = Math.Max(from, rt.S.StartTime); t <= Math.Min(to, rt.S.StopTime); t += step) times.Add(t);
			var reply = new CObjParamsValues { Times = times.ToList() };
			foreach (var id in req.IdParams)
			{
				int type = id - v.IdMeasureObject * 100;
				if (!v.Params.Contains(type)) continue;
				ValuesOfParam vals;
				if (type == 3 || type == 4)
				{
					var loc = new LocationValuesOfParam();
					foreach (var t in reply.Times)
					{
						var p = PositionAt(org, v, t);
						loc.Latitude.Add((int)(p.lat * 1e6)); loc.Longitude.Add((int)(p.lon * 1e6));
					}
					vals = loc;
				}
				else if (type == 16)
				{
					var bin = new BinaryValuesOfParam();
					bin.Values.AddRange(routes.Select(x => new BinaryValuesOfParam.BinaryValue { From = x.S.StartTime, To = x.S.StopTime, Value = true }));
					vals = bin;
				}
				else if (type == 6)
				{
					var sh = new ShortValuesOfParam();
					sh.Values.AddRange(reply.Times.Select(t => (short)(Current(org, v.IdMeasureObject, t) != null ? 900 : 150)));
					vals = sh;
				}
				else
				{
					var iv = new IntValuesOfParam();
					foreach (var t in reply.Times)
					{
						var c = Current(org, v.IdMeasureObject, t);
						double speed = c?.SpeedAt(t) ?? 0;
						iv.Values.Add(type == 2 ? (int)speed : type == 5 ? (c == null ? 0 : 900 + (int)speed * 25) : type == 7 ? (int)Math.Round((c == null ? v.VoltageStop : v.VoltageDrive) * 100) : type == 1 ? (int)(Fuel(org, v, t) * 10) : 0);
					}
					vals = iv;
				}
				vals.IDParam = id;
				reply.Values.Add(vals);
			}
			return reply;
		});

		public static void GetFuelCapacityAsync(int idVehicle, Request.DResultFn cb) => Call(cb, idVehicle, r =>
		{
			var v = Veh(idVehicle);
			return new GetFuelCapacityReply { Value = v?.Tank ?? 0 };
		});

		public static void GetSpeedLimitsAsync(SpeedLimitsRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			var list = new List<SpeedLimit>();
			foreach (var rt in Routes(org, req.IdVehicle, req.From, req.To))
			{
				int a = rt.S.StartTime, d = rt.S.StopTime - a;
				list.Add(new SpeedLimit { Start = a, Stop = a + (int)(d * 0.12), Limit = 50 });
				list.Add(new SpeedLimit { Start = a + (int)(d * 0.12), Stop = a + (int)(d * 0.88), Limit = rt.Road });
				list.Add(new SpeedLimit { Start = a + (int)(d * 0.88), Stop = rt.S.StopTime, Limit = 50 });
			}
			return list;
		});

		public static void GetVehicleCounterAsync(VehicleCounterRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			var v = Veh(req.IdVehicle);
			if (v == null) { r.ResultCode = ResultCodes.Unit_Not_Found; return null; }
			return new VehicleCounterReply { Value = (float)Math.Round(Odometer(org, v, Now), 1) };
		});

		public static void CounterSynchronizeAsync(CounterSynchRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			var v = Veh(req.IdVehicle);
			if (v == null) { r.ResultCode = ResultCodes.Unit_Not_Found; return null; }
			var s = Vat(org, v);
			// A value of -1 drops the earlier corrections.
			int t = req.Now ? Now : req.SynchTime;
			if (req.Value < 0) s.Sync.Clear(); else s.Sync.Add((t, req.Value - Odometer(org, v, t)));
			return null;
		});

		// ---- routes and their mail ----

		public static void GetRoutesAsync(RoutesRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			Progress(50);
			return Routes(org, req.VehicleId, req.From, req.To).Select(x => As<RouteSegment>(x.S)).ToList();
		});

		public static void GetRoutesPersonAsync(RoutesPersonRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			Progress(50);
			return PersonRoutes(req).Select(x => As<RouteSegment>(x.S)).ToList();
		});

		static IEnumerable<RouteRec> PersonRoutes(RoutesPersonRequest req) =>
			AllRoutes(org, req.From, req.To).Where(x => req.IdPerson > 0 ? x.S.IdDriver == req.IdPerson : x.S.RFID == req.RFID).OrderBy(x => x.S.StartTime);

		public static void SendRoutesMailAsync(RoutesMailRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			var q = req.RoutesRequest;
			var cols = req.VisibleCols?.Select(c => (RouteReportConfig.Columns)c).ToList() ?? Enum.GetValues(typeof(RouteReportConfig.Columns)).Cast<RouteReportConfig.Columns>().ToList();
			var segs = Routes(org, q.VehicleId, q.From, q.To).Select(x => x.S).ToList();
			var rows = segs.Select(s => RouteReportConfig.GetColumnsVaues(cols, s, Person(s), false)).ToList();
			rows.Add(RouteReportConfig.GetSummaryVaues(cols, RouteReportConfig.Summary(segs)));
			Mail(req.Email, "Raport tras: " + Veh(q.VehicleId)?.UniqName, Period(q.From, q.To), ("raport_tras.csv", Csv(cols.Select(c => c.ToString()), rows)));
			return null;
		});

		public static void SendRoutesPersonMailAsync(RoutesPersonMailRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			var q = req.RoutesPersonRequest;
			var cols = req.VisibleCols?.Select(c => (RoutesPersonReportCfg.Columns)c).ToList() ?? Enum.GetValues(typeof(RoutesPersonReportCfg.Columns)).Cast<RoutesPersonReportCfg.Columns>().ToList();
			var segs = PersonRoutes(q).Select(x => x.S).ToList();
			var rows = segs.Select(s => RoutesPersonReportCfg.GetColumnsVaues(cols, s, Veh(s.IdVehicle)?.UniqName ?? "", Person(s), false)).ToList();
			rows.Add(RoutesPersonReportCfg.GetSummaryVaues(cols, RouteReportConfig.Summary(segs)));
			var p = q.IdPerson > 0 ? Per(q.IdPerson) : null;
			Mail(req.Email, "Raport tras osoby: " + (p != null ? p.Name + " " + p.LastName : q.RFID.ToString()), Period(q.From, q.To), ("raport_tras.csv", Csv(cols.Select(c => c.ToString()), rows)));
			return null;
		});

		static Person Person(RouteSegment s) => s.IdDriver > 0 ? Per(s.IdDriver) : null;
		static string Period(int from, int to) => $"Okres: {from.FromMyCarTime().ToLocalTime():yyyy-MM-dd HH:mm} - {to.FromMyCarTime().ToLocalTime():yyyy-MM-dd HH:mm}";

		static byte[] Csv(IEnumerable<string> head, IEnumerable<List<string>> rows)
		{
			var sb = new StringBuilder(string.Join(";", head)).Append("\r\n");
			foreach (var row in rows) sb.Append(string.Join(";", row.Select(x => (x ?? "").Replace(";", ",")))).Append("\r\n");
			return Encoding.UTF8.GetBytes(sb.ToString());
		}

		public static void SendMailAsynch(SendMailRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			Mail(req.Email, req.Subject, req.MailBody, (req.AttachmentName ?? "zalacznik", req.Attachment));
			return null;
		});

		public static void SendChartParamsMailAsynch(SendChartParamsMailRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			Mail(req.Email, req.Subject, req.MailBody, ("wykres.png", req.Chart), ("legenda.png", req.Legend));
			return null;
		});

		// ---- persons and users ----

		public static void GetPersonsAsync(Request.DResultFn cb)
		{
			if (!Cached(cb, () => new CObjPersons { Persons = persons.Persons.ToList() })) Call(cb, null, r => { FillPersons(); return persons; });
		}

		// A list the session's cache holds (it is filled at login and after each change) is answered at once, on the
		// caller's thread, as the part's code expects of a cache; a copy, since callers sort and extend what they get.
		static bool Cached(Request.DResultFn cb, Func<object> list)
		{
			object reply;
			lock (Lock) { if (org == null) return false; reply = list(); }
			cb?.Invoke(new CacheRequest { RequestReply = reply });
			return true;
		}

		public static void AddPersonsAsync(Person person, Request.DResultFn cb) => Call(cb, person, r =>
		{
			var p = As<PersonRec>(person);
			p.IdPerson = Id(); p.IdOwner = org.A.IdOrgUnit;
			org.A.Persons.Add(p);
			org.A.UnknownRfids.Remove(p.RFID);
			FillPersons();
			return p.IdPerson;
		}, CacheRequest.CacheRequestType.AddPersons);

		public static void ModPersonsAsync(Person person, Request.DResultFn cb) => Call(cb, person, r =>
		{
			var p = Per(person.IdPerson);
			if (p == null) { r.ResultCode = ResultCodes.Error_NotFound; return null; }
			p.Name = person.Name; p.LastName = person.LastName; p.MobilePhone = person.MobilePhone; p.Mail = person.Mail; p.RFID = person.RFID;
			org.A.UnknownRfids.Remove(p.RFID);
			FillPersons();
			return null;
		}, CacheRequest.CacheRequestType.OperationMod);

		public static void DeldPersonsAsync(int idPerson, Request.DResultFn cb) => Call(cb, idPerson, r =>
		{
			if (org.A.Persons.RemoveAll(p => p.IdPerson == idPerson) == 0) { r.ResultCode = ResultCodes.Error_NotFound; return null; }
			org.A.Users.RemoveAll(u => u.IdPerson == idPerson);
			org.Photos.Remove(idPerson);
			FillPersons();
			return null;
		}, CacheRequest.CacheRequestType.DelPerson);

		public static void AddPersonsPhotoAsync(SetPersonPhotoRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			if (Per(req.IdPerson) == null) { r.ResultCode = ResultCodes.Error_NotFound; return null; }
			if (req.Photo == null || req.Photo.Length == 0) org.Photos.Remove(req.IdPerson);
			else if (Tools.CalcSC(req.Photo) != req.PhotoSC) { r.ResultCode = ResultCodes.ParameterError; return null; }
			else org.Photos[req.IdPerson] = req.Photo;
			FillPersons();
			return null;
		});

		public static void SetPersonRFIDAsync(SetPersonRFIDRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			var p = Per(req.IdPerson);
			if (p == null) { r.ResultCode = ResultCodes.Error_NotFound; return null; }
			p.RFID = req.NewRFID;
			org.A.UnknownRfids.Remove(req.NewRFID);
			FillPersons();
			return null;
		});

		public static void UnknownPersonsAsync(UnknownPersonsRequest req, Request.DResultFn cb) =>
			Call(cb, req, r => new UnknownPersonsReply { UnknownIds = org.A.UnknownRfids.Where(id => org.A.Persons.All(p => p.RFID != id)).ToList() });

		public static void GetUserAsync(GetUserRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			var u = org.A.Users.FirstOrDefault(x => x.IdPerson == req.IdPerson);
			if (u == null) { r.ResultCode = ResultCodes.Error_UserNotExists; return null; }
			return new GetUserReply { User = new User { IdUser = u.IdUser, Login = u.Login, Permissions = u.Permissions } };
		});

		public static void AddUserAsync(AddUserRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			if (Per(req.IdWorker) == null || string.IsNullOrWhiteSpace(req.Login) || org.A.Users.Any(u => u.Login == req.Login)) { r.ResultCode = ResultCodes.ParameterError; return null; }
			var n = new UserRec { IdUser = Id(), IdPerson = req.IdWorker, Login = req.Login, Password = req.Password, Permissions = req.Privilages };
			org.A.Users.Add(n);
			FillPersons();
			return n.IdUser;
		});

		public static void ModUserAsync(ModUserRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			var u = org.A.Users.FirstOrDefault(x => x.IdUser == req.IdUser);
			if (u == null) { r.ResultCode = ResultCodes.Error_UserNotExists; return null; }
			if (!string.IsNullOrEmpty(req.Password)) u.Password = req.Password;
			u.Permissions = req.Privilages;
			return null;
		});

		public static void DelUserAsync(DelUserRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			if (org.A.Users.RemoveAll(u => u.IdUser == req.IdUser) == 0) { r.ResultCode = ResultCodes.Error_UserNotExists; return null; }
			FillPersons();
			return null;
		});

		public static void PasswordChangeAsync(PasswordChangeRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			// Without a login the session's own user changes the password (the settings screen sends none).
			var u = req.Login == null ? user : org.A.Users.FirstOrDefault(x => x.Login == req.Login);
			if (u == null || u.Password != req.OldPsswd) { r.ResultCode = ResultCodes.Error_WrongLoginOrPassword; return null; }
			u.Password = req.NewPsswd;
			return null;
		});

		// ---- areas and places ----

		public static void GetAreasAsync(Request.DResultFn cb)
		{
			if (!Cached(cb, () => new CObjAreas { Areas = areas.Areas.ToList() })) Call(cb, null, r => { FillAreas(); return areas; });
		}

		public static void AddAreasAsync(Area area, Request.DResultFn cb) => Call(cb, area, r =>
		{
			var a = StoredArea(area);
			a.IdArea = Id();
			org.Areas.Add(a);
			FillAreas();
			return a.IdArea;
		}, CacheRequest.CacheRequestType.AddAreas);

		public static void ModAreasAsync(Area area, Request.DResultFn cb) => Call(cb, area, r =>
		{
			int i = org.Areas.FindIndex(a => a.IdArea == area.IdArea);
			if (i < 0) { r.ResultCode = ResultCodes.Error_NotFound; return null; }
			org.Areas[i] = StoredArea(area);
			FillAreas();
			return null;
		}, CacheRequest.CacheRequestType.OperationMod);

		public static void DelAreasAsync(int idArea, Request.DResultFn cb) => Call(cb, idArea, r =>
		{
			if (org.Areas.RemoveAll(a => a.IdArea == idArea) == 0) { r.ResultCode = ResultCodes.Error_NotFound; return null; }
			FillAreas();
			return null;
		}, CacheRequest.CacheRequestType.OperationDel);

		static Area StoredArea(Area area)
		{
			var a = As<Area>(area);
			a.Points = (area.Points ?? new List<AreaPointObj>()).Select(p => new AreaPointObj(p.Order, p.Longitude, p.Latitude)).ToList();
			return a;
		}

		// Who stopped inside the area: the ends of the routes of the period.
		public static void GetAreaEntersAsync(AreaEntersRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			var area = org.Areas.FirstOrDefault(a => a.IdArea == req.IdArea);
			if (area == null) { r.ResultCode = ResultCodes.Error_NotFound; return null; }
			Progress(50);
			return new AreaEntersReply
			{
				Enters = AllRoutes(org, req.From, Now).Where(x => AreaTester.InArea(area, x.S.LatitudeStop, x.S.LongitudeStop)).OrderByDescending(x => x.S.StopTime)
					.Select(x => new AreaEnter { IdPerson = x.S.IdDriver, IdVehicle = x.S.IdVehicle, RFID = x.S.RFID, RouteEnd = x.S.StopTime }).ToList()
			};
		});

		public static void GetGeocodeAsync(GeocodeRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			string Norm(string s) => (s ?? "").Trim().ToLowerInvariant();
			var found = Data.Places.Where(p => Norm(p.City) == Norm(req.City) || (Norm(req.City) == "" && Norm(p.Zip) == Norm(req.Zip)))
				.Where(p => Norm(req.Street) == "" || Norm(p.Street).Contains(Norm(req.Street).Replace("ul. ", "")))
				.OrderBy(p => Norm(p.Number) == Norm(req.StreetNumber) ? 0 : 1).FirstOrDefault();
			if (found == null) { r.ResultCode = ResultCodes.Error_NotFound; return null; }
			return new GeocodeReply { Latitude = found.Lat, Longitude = found.Lon };
		});

		public static void GetDegeocodeAsync(DegeocodeRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			var p = Nearest(req.Latitude, req.Longitude);
			return new DegeocodeReply { Street = (p.Street + " " + p.Number).Trim(), Zip = p.Zip, City = p.City };
		});

		// ---- triggers and alarms ----

		public static void GetTriggersAsync(Request.DResultFn cb = null) => Call(cb, null, r => { FillTriggers(); return triggers; });

		public static void AddTriggerAsync(Trigger trigger, Request.DResultFn cb) => Call(cb, trigger, r =>
		{
			var t = Copy(trigger);
			t.IdTrigger = Id();
			org.Triggers.Add(t);
			// A monitoring trigger marks its area as monitored (DelTriggerAsync clears the mark).
			if (t is TriggerEntryArea e && e.Params.IsAreaMonitoring)
				foreach (var a in org.Areas.Where(a => a.IdArea == e.Params.AreaID)) a.IdTrigger = t.IdTrigger;
			FillTriggers(); FillAreas();
			return t.IdTrigger;
		});

		public static void ModTriggerAsync(Trigger trigger, Request.DResultFn cb) => Call(cb, trigger, r =>
		{
			int i = org.Triggers.FindIndex(t => t.IdTrigger == trigger.IdTrigger);
			if (i < 0) { r.ResultCode = ResultCodes.Error_NotFound; return null; }
			org.Triggers[i] = Copy(trigger);
			FillTriggers();
			return null;
		}, CacheRequest.CacheRequestType.OperationMod);

		public static void DelTriggerAsync(int idTrigger, Request.DResultFn cb) => Call(cb, idTrigger, r =>
		{
			if (org.Triggers.RemoveAll(t => t.IdTrigger == idTrigger) == 0) { r.ResultCode = ResultCodes.Error_NotFound; return null; }
			foreach (var a in org.Areas.Where(a => a.IdTrigger == idTrigger)) a.IdTrigger = 0;
			FillTriggers(); FillAreas();
			return null;
		}, CacheRequest.CacheRequestType.OperationDel);

		public static void ChangeTriggerNotifyAsync(ChangeTriggerNotifyRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			var t = org.Triggers.FirstOrDefault(x => x.IdTrigger == req.IdTrigger);
			if (t == null) { r.ResultCode = ResultCodes.Error_NotFound; return null; }
			t.Notify = req.Notify;
			FillTriggers();
			return null;
		});

		public static void GetAlarmsListAsync(AlarmUserType kind, Request.DResultFn cb) => Call(cb, kind, r =>
		{
			int now = Now;
			return org.A.Alarms.Where(a => a.Kind == kind && AlarmTime(a) <= now).OrderByDescending(AlarmTime).Select(a =>
			{
				var pos = AlarmPlace(a);
				return new AlarmObj
				{
					ID = a.ID, IdVehicle = a.IdVehicle, IdPerson = a.IdPerson, IdTrigger = a.IdTrigger, RFID = Per(a.IdPerson)?.RFID ?? 0, Type = a.Type, Readed = a.Readed,
					Time = AlarmTime(a), Latitude = (int)(pos.Item1 * 1e6), Longitude = (int)(pos.Item2 * 1e6), Address = Nearest(pos.Item1, pos.Item2).Address
				};
			}).ToList();
		});

		// Where the alarm's event happened: a visit in its area, a town entry or exit in its town, a speeding on the
		// vehicle's finished route nearest in time, at full speed where the road's limit is nearest the alarm's, by the
		// known place (other than the vehicle's base) that it passes closest; anything else where the vehicle was.
		static (double, double) AlarmPlace(AlarmRec a)
		{
			var v = Veh(a.IdVehicle);
			var t = org.A.Triggers.FirstOrDefault(x => x.IdTrigger == a.IdTrigger);
			var area = org.A.Areas.FirstOrDefault(x => x.IdArea == t?.AreaID);
			var town = Data.Places.FirstOrDefault(p => p.City == t?.Name);
			int time = AlarmTime(a);
			if (a.Type == TriggerType.Area && area != null) return (area.Lat, area.Lon);
			if (a.Type == TriggerType.Region && town != null) return (town.Lat, town.Lon);
			if (v == null) return (Nearest(0, 0).Lat, Nearest(0, 0).Lon);
			bool speeding = a.Type == TriggerType.SpeedLimitExceed || a.Type == TriggerType.SpeedLimitExceedSpeedLimit;
			var r = speeding ? Routes(org, v.IdMeasureObject, 0, int.MaxValue).OrderBy(x => Math.Abs(x.S.StartTime - time)).FirstOrDefault() : null;
			if (r == null) return PositionAt(org, v, time);
			var places = Data.Places.Where(p => p != PlaceAt(v.Home)).ToList();
			return Enumerable.Range(3, RouteRec.Steps - 5).Select(i => (u: i / (double)RouteRec.Steps, p: r.Point(r.Cum[i])))
				.OrderBy(x => Math.Abs(r.Limit(x.u) - (a.Limit ?? 0))).ThenBy(x => places.Min(q => Geo.Distance(x.p.lat, x.p.lon, q.Lat, q.Lon))).First().p;
		}

		public static void SetAlarmReadedAsync(AlarmReadedRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			var a = org.A.Alarms.FirstOrDefault(x => x.ID == req.IdAlarm);
			if (a == null) { r.ResultCode = ResultCodes.Error_NotFound; return null; }
			a.Readed = true;
			return null;
		});

		public static void AlarmParamsAsync(int idAlarm, Request.DResultFn cb) => Call(cb, idAlarm, r =>
		{
			var a = org.A.Alarms.FirstOrDefault(x => x.ID == idAlarm);
			if (a == null) { r.ResultCode = ResultCodes.Error_NotFound; return null; }
			return new AlarmParamsReply { ParamsList = { new AlarmParam { AlarmValue = a.Limit, MeasureValue = a.Value } } };
		});

		// ---- statistics ----

		public static void GetRepEcoAsync(RepEcoRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			bool persons = req.ReqType == RepEcoRequest.EcoRequestType.Persons || req.ReqType == RepEcoRequest.EcoRequestType.RepPersonEco;
			var ids = persons ? req.PersonsIDs : req.VehiclesIDs;
			if (ids == null || ids.Count == 0 || req.From >= req.To) { r.ResultCode = ResultCodes.ParameterError; return null; }
			// No progress calls: both callers read the reply of every call.
			var routes = AllRoutes(org, req.From, req.To).ToList();
			var reply = new RepEcoReply();
			foreach (var id in ids)
			{
				var mine = routes.Where(x => persons ? x.S.IdDriver == id : x.S.IdVehicle == id).ToList();
				var rec = Eco(mine);
				if (persons) { rec.IdPerson = id; reply.PersonsRecords.Add(rec); }
				else { rec.IdVehicle = id; reply.VehiclesRecords.Add(rec); }
			}
			return reply;
		});

		// Driving style is the drivers' trait in the data; the figures per 100 km follow from it and the routes.
		static RepEcoRecord Eco(List<RouteRec> routes)
		{
			var e = new RepEcoRecord { RoutesCount = routes.Count };
			if (routes.Count == 0) return e;
			double len = routes.Sum(x => x.S.Length), style = routes.Sum(x => x.Style * x.S.Length) / Math.Max(0.1, len);
			e.RoutesLen = Math.Round(len, 1);
			e.RoutesTime = routes.Sum(x => x.S.StopTime - x.S.StartTime);
			e.MaxSpeed = routes.Max(x => x.S.SpeedMax);
			e.RoutesLenTo10Cnt = routes.Count(x => x.S.Length < 10);
			e.RoutesLenTo100Cnt = routes.Count(x => x.S.Length >= 10 && x.S.Length < 100);
			e.RoutesLenOver100Cnt = routes.Count(x => x.S.Length >= 100);
			e.AvgAcceleration = Math.Round(0.08 + 0.12 * style, 3);
			e.AvgDeceleration = Math.Round(0.1 + 0.15 * style, 3);
			e.OverSpeedLen = Math.Round(Math.Max(0, style - 0.3) * 20, 1);
			e.AccIntensitySum = Math.Round(20 + 70 * style);
			e.TurnsCnt = (int)(len / 100 * (2 + 10 * style));
			e.BrakingCnt = (int)(len / 100 * (1 + 12 * style));
			e.SpeedLimitCnt = routes.Count(x => x.S.SpeedMax > x.Road + 10);
			return e;
		}

		public static void GetStatisticsAsync(Request.DResultFn cb) => Call(cb, null, r =>
		{
			var today = DateTime.Today.ToUniversalTime().ToMyCarTime();
			const int day = 86400;
			return new ClientDriversStats
			{
				Yestarday = Drivers(today - day, today), Week = Drivers(today - 7 * day, Now), Month = Drivers(today - 30 * day, Now), ThreeMonth = Drivers(today - 90 * day, Now)
			};
		});

		static DriversStatsPeriod Drivers(int from, int to) => new DriversStatsPeriod
		{
			Stats = AllRoutes(org, from, to).Where(x => x.S.IdDriver > 0 || x.S.RFID > 0).GroupBy(x => (x.S.IdDriver, x.S.RFID)).Select(g => new DriverStat
			{
				IdPerson = g.Key.IdDriver, RFID = g.Key.RFID, RouteCount = g.Count(), Length = Math.Round(g.Sum(x => x.S.Length), 1),
				OverTwentyLimit = g.Count(x => x.S.SpeedMax > x.Road + 20), OverFiftyLimit = g.Count(x => x.S.SpeedMax > x.Road + 50)
			}).OrderByDescending(s => s.Length).ToList()
		};

		// ---- VAT mileage evidence ----

		public static void ReadGlobalCfgAsync(GlobalCfgReadRequest req, Request.DResultFn cb) =>
			Call(cb, req, r => new GlobalConfig { IdConfigType = req.GlobalConfigType, ConfigXml = req.GlobalConfigType == (int)VwConfigure.EDeviceType.RepVat ? org.A.VatConfig ?? "" : "" });

		public static void SaveGlobalCfgAsync(GlobalCfgSaveRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			if (req.Config?.IdConfigType != (int)VwConfigure.EDeviceType.RepVat) { r.ResultCode = ResultCodes.ParameterError; return null; }
			org.A.VatConfig = req.Config.ConfigXml;
			return null;
		});

		public static void GetRepVatHeaderAsync(RepVatHeaderRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			var v = Veh(req.VehicleId);
			if (v == null) { r.ResultCode = ResultCodes.Unit_Not_Found; return null; }
			var s = Vat(org, v);
			int from = req.From, to = Math.Min(req.To, Now);
			return new RepVatHeaderReply
			{
				StartEvidence = new RepVatMark { Time = s.StartEv.Time, Value = s.StartEv.Time > 0 ? s.StartEv.Value : -1 },
				EndEvidence = new RepVatMark { Time = s.EndEv.Time, Value = s.EndEv.Time > 0 ? s.EndEv.Value : -1 },
				StartPeriod = new RepVatMark { Time = from, Value = Math.Round(Odometer(org, v, from), 1) },
				EndPeriod = new RepVatMark { Time = to, Value = Math.Round(Odometer(org, v, to), 1) }
			};
		});

		public static void SetVatPeriodAsync(SetVatPeriodRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			var v = Veh(req.IdMeasureObject);
			if (v == null) { r.ResultCode = ResultCodes.Unit_Not_Found; return null; }
			var s = Vat(org, v);
			var mark = req.IsStart ? s.StartEv : s.EndEv;
			// A date of -1 clears the mark; without a counter value the odometer at that time is taken.
			mark.Time = Math.Max(0, req.EppDate);
			mark.Value = req.EppDate < 0 ? 0 : req.Value > 0 ? req.Value : Math.Round(Odometer(org, v, req.EppDate), 1);
			return null;
		});

		public static void GetRepVatAsync(RepVatRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			var v = Veh(req.VehicleId);
			if (v == null) { r.ResultCode = ResultCodes.Unit_Not_Found; return null; }
			var s = Vat(org, v);
			if (s.StartEv.Time <= 0) { r.ResultCode = ResultCodes.RepVat_IncompleteEvidence; return new RepVatReply(); }
			var reply = VatReport(v, s, req.From, req.To, out int from, out int to, out double km);
			// Part of the period outside the evidence, or counters that disagree with the distances by more than a kilometre;
			// once the user has edited the period's records, those are the user's correction and the report stands as it is.
			bool corrected = s.Edits.Any(t => t >= from && t <= to);
			if (reply.Records.Count == 0) r.ResultCode = ResultCodes.RepVat_Empty;
			else if (corrected) return reply;
			else if (from > req.From || to < req.To) r.ResultCode = ResultCodes.RepVat_IncompleteEvidence;
			else if (Math.Abs(Odometer(org, v, Math.Min(to, Now)) - Odometer(org, v, from) - km) > 1) r.ResultCode = ResultCodes.RepVat_MileageMismatch;
			return reply;
		});

		// The report's rows (for the table and its mail alike): the records of the period within the evidence, with the
		// account's report settings applied: short routes hidden, addresses with or without the street.
		static RepVatReply VatReport(VehicleRec v, VatState s, int reqFrom, int reqTo, out int from, out int to, out double km)
		{
			from = Math.Max(reqFrom, s.StartEv.Time); to = s.EndEv.Time > 0 ? Math.Min(reqTo, s.EndEv.Time) : reqTo;
			var reply = s.StartEv.Time > 0 ? VatRecords(v, s, from, to) : new RepVatReply();
			km = VatReportConfig.Summary(reply.Records);
			var cfg = new RepVatCfg();
			cfg.FromXml(org.A.VatConfig);
			reply.Records.RemoveAll(x => x.Distance * 1000 < cfg.HideRoutesShorter);
			if (!cfg.StreetName)
				foreach (var x in reply.Records)
				{
					x.RouteFrom = x.RouteFrom.Substring(x.RouteFrom.LastIndexOf(',') + 1).Trim();
					x.RouteTo = x.RouteTo.Substring(x.RouteTo.LastIndexOf(',') + 1).Trim();
				}
			return reply;
		}

		static RepVatReply VatRecords(VehicleRec v, VatState s, int from, int to)
		{
			var reply = new RepVatReply();
			var routes = Routes(org, v.IdMeasureObject, from, to).Where(x => x.S.StartTime >= from).ToList();
			var used = new HashSet<RouteRec>();
			foreach (var d in s.Descs.OrderBy(d => d.StartTime))
			{
				var inside = routes.Where(x => x.S.StartTime >= d.StartTime && x.S.StopTime <= d.StopTime).ToList();
				if (inside.Count == 0) continue;
				used.UnionWith(inside);
				reply.Records.Add(new RepVatRecord
				{
					IdEventDesc = d.IdDescription, IdWorker = d.IdWorker, RouteStart = d.StartTime, RouteStop = d.StopTime, RouteTarget = d.RouteTarget ?? "",
					RouteFrom = d.FromDesc ?? inside[0].A.Address, RouteTo = d.ToDesc ?? inside.Last().B.Address, Distance = d.Distance,
					CounterEnd = Math.Round(Odometer(org, v, d.StopTime), 1)
				});
			}
			foreach (var x in routes.Where(x => !used.Contains(x)))
				reply.Records.Add(new RepVatRecord
				{
					IdWorker = x.S.IdDriver, RouteStart = x.S.StartTime, RouteStop = x.S.StopTime, RouteFrom = x.A.Address, RouteTo = x.B.Address,
					Distance = (float)x.S.Length, CounterEnd = Math.Round(Odometer(org, v, x.S.StopTime), 1)
				});
			reply.Records.Sort((a, b) => a.RouteStart.CompareTo(b.RouteStart));
			return reply;
		}

		public static void RepVatModRecAsync(RepVatModRecRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			var v = Veh(req.IdMeasureObject);
			if (v == null) { r.ResultCode = ResultCodes.Unit_Not_Found; return null; }
			var s = Vat(org, v);
			var d = req.RecDesc;
			// Fields not flagged as changed keep the route's record; the report applies its settings to it as to the others.
			var rec = VatRecords(v, s, 0, int.MaxValue).Records.FirstOrDefault(x => x.RouteStart == d.StartTime);
			var n = new VatRecDesc
			{
				IdDescription = Id(), StartTime = d.StartTime, StopTime = d.StopTime, IdWorker = rec?.IdWorker ?? 0, RouteTarget = rec?.RouteTarget ?? "",
				FromDesc = rec?.RouteFrom ?? "", ToDesc = rec?.RouteTo ?? "", Distance = rec?.Distance ?? 0
			};
			if (req.ModType.HasFlag(FModRecordType.DistChanged)) n.Distance = d.Distance;
			if (req.ModType.HasFlag(FModRecordType.TargetChanged)) n.RouteTarget = d.RouteTarget;
			if (req.ModType.HasFlag(FModRecordType.FromChanged)) n.FromDesc = d.FromDesc;
			if (req.ModType.HasFlag(FModRecordType.ToChanged)) n.ToDesc = d.ToDesc;
			if (req.ModType.HasFlag(FModRecordType.OperatorChanged)) n.IdWorker = d.IdWorker;
			s.Descs.RemoveAll(x => x.IdDescription == d.IdDescription || x.StartTime >= n.StartTime && x.StopTime <= n.StopTime);
			s.Descs.Add(n);
			s.Edits.Add(n.StartTime);
			return n.IdDescription;
		});

		public static void RepVatDelRecAsync(RepVatDelRecRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			var s = org.Vat.Values.FirstOrDefault(x => x.Descs.Any(d => d.IdDescription == req.IdDesc));
			if (s == null) { r.ResultCode = ResultCodes.Error_NotFound; return null; }
			s.Edits.AddRange(s.Descs.Where(d => d.IdDescription == req.IdDesc).Select(d => d.StartTime));
			s.Descs.RemoveAll(d => d.IdDescription == req.IdDesc);
			return new RepVatDelRecReply();
		});

		public static void SendRepVatMailAsync(RepVatMailRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			var v = Veh(req.VehicleId);
			if (v == null) { r.ResultCode = ResultCodes.Unit_Not_Found; return null; }
			var cols = new List<VatReportConfig.Columns> { VatReportConfig.Columns.LocationNumber, VatReportConfig.Columns.RouteTime,
				VatReportConfig.Columns.RouteFrom, VatReportConfig.Columns.RouteTo, VatReportConfig.Columns.RouteTarget, VatReportConfig.Columns.Distance,
				VatReportConfig.Columns.CounterEndRoute, VatReportConfig.Columns.DriverName };
			var recs = VatReport(v, Vat(org, v), req.From, req.To, out _, out _, out _).Records;
			var rows = recs.Select((x, i) => VatReportConfig.GetColumnsVaues(cols, x, Per(x.IdWorker), i + 1)).ToList();
			rows.Add(VatReportConfig.GetSummaryVaues(cols, new RepVatRecord { Distance = (float)VatReportConfig.Summary(recs) }));
			Mail(req.Email, "Ewidencja przebiegu pojazdu " + v.RegistrationNr, Period(req.From, req.To), ("ewidencja_vat.csv", Csv(cols.Select(c => c.ToString()), rows)));
			return null;
		});

		// ---- vehicles, devices ----

		public static void GetVehiclesMarksAsync(Request.DResultFn cb) => Call(cb, null, r => Data.Marks.Select(m => new VehicleMark { IdMark = m.IdMark, Name = m.Name }).ToList(), anonymous: true);

		public static void GetVehicleModelsAsync(VehicleModelsRequest req, Request.DResultFn cb) =>
			Call(cb, req, r => Data.Marks.FirstOrDefault(m => m.IdMark == req.IdMark)?.Models.Select(Copy).ToList() ?? new List<VehicleModel>(), anonymous: true);

		public static void AddVehiclesAndDeviceAsync(AddVehicleAndDeviceRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			var d = FreeDevice(req.IdDevice, req.ActivationCode);
			if ((req.IdDevice > 0 || !string.IsNullOrEmpty(req.ActivationCode)) && d == null) { r.ResultCode = ResultCodes.Unit_Not_Found; return null; }
			var v = new VehicleRec
			{
				IdMeasureObject = Id(), UniqName = $"{req.Mark} {req.Model}".Trim(), RegistrationNr = req.RegistrationNumber, Mark = req.Mark, Model = req.Model,
				ProdYear = req.ProdYear, IdDevice = d?.IdDevice ?? 0, Home = org.A.Vehicles.FirstOrDefault()?.Home ?? 0, Params = { 2, 3, 4, 5, 7, 16 }
			};
			org.A.Vehicles.Add(v);
			BuildRoutes(org, v);
			FillVehicles();
			return v.IdMeasureObject;
		});

		static DeviceRec FreeDevice(int id, string code)
		{
			var d = org.A.Devices.FirstOrDefault(x => id > 0 ? x.IdDevice == id : Code(x.ActivationCode) == Code(code));
			if (d == null && id <= 0 && !string.IsNullOrEmpty(code))
			{
				d = Data.Stock.FirstOrDefault(x => Code(x.ActivationCode) == Code(code));
				if (d != null) { Data.Stock.Remove(d); org.A.Devices.Add(d); }
			}
			return d == null || org.A.Vehicles.Any(v => v.IdDevice == d.IdDevice) ? null : d;
		}

		// Activation codes are compared without their dashes (the registration sends them so).
		static string Code(string code) => (code ?? "").Replace("-", "").Trim().ToUpperInvariant();

		public static void ModVehicleAsync(ModVehicleRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			var v = Veh(req.IdVehicle);
			if (v == null) { r.ResultCode = ResultCodes.Unit_Not_Found; return null; }
			v.Mark = req.Mark; v.Model = req.Model; v.ProdYear = req.ProdYear; v.RegistrationNr = req.RegistrationNumber;
			if (!string.IsNullOrWhiteSpace(req.VehicleName)) v.UniqName = req.VehicleName;
			FillVehicles();
			return null;
		});

		public static void DelVehicleAsync(DelVehicleRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			if (org.A.Vehicles.RemoveAll(v => v.IdMeasureObject == req.IdVehicle) == 0) { r.ResultCode = ResultCodes.Unit_Not_Found; return null; }
			org.Routes.Remove(req.IdVehicle);
			FillVehicles();
			return null;
		});

		public static void ConnectDevice2CarAsync(ConnectDevice2CarRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			var v = Veh(req.IdVehicle);
			var d = FreeDevice(req.IdDevice, req.ActivationCode);
			if (v == null || d == null) { r.ResultCode = ResultCodes.Unit_Not_Found; return null; }
			v.IdDevice = d.IdDevice;
			if (v.Params.Count == 0) v.Params.AddRange(new[] { 2, 3, 4, 5, 7, 16 });
			return new ConnectDevice2CarReply { Dev = As<Device>(d) };
		});

		public static void DisconnectDeviceAsync(DisconnectDeviceRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			var v = Veh(req.IdVehicle);
			if (v == null || v.IdDevice != req.IdDevice) { r.ResultCode = ResultCodes.Unit_Not_Found; return null; }
			v.IdDevice = 0;
			return new DisconnectDeviceReply();
		});

		// The device takes a few seconds to switch the immobiliser.
		public static void GetBuzzerStateAsync(int idDevice, Request.DResultFn cb) => Call(cb, idDevice, r =>
		{
			var d = org.A.Devices.FirstOrDefault(x => x.IdDevice == idDevice);
			if (d == null) { r.ResultCode = ResultCodes.Unit_Not_Found; return null; }
			if (Now - d.BuzzerChange >= 5)
				d.Buzzer = d.Buzzer == BuzzerState.Enabling ? BuzzerState.Active : d.Buzzer == BuzzerState.Disabling ? BuzzerState.Inactive : d.Buzzer;
			return new GetBuzzerStateReply { BuzzerState = d.Buzzer };
		});

		public static void SetBuzzerStateAsync(int idDevice, bool on, Request.DResultFn cb) => Call(cb, idDevice, r =>
		{
			var d = org.A.Devices.FirstOrDefault(x => x.IdDevice == idDevice);
			if (d == null) { r.ResultCode = ResultCodes.Unit_Not_Found; return null; }
			d.Buzzer = on ? BuzzerState.Enabling : BuzzerState.Disabling;
			d.BuzzerChange = Now;
			return new SetBuzzerStateReply();
		});

		public static void EtollActivationChanage(int idVehicle, bool on, Request.DResultFn cb) => Call(cb, idVehicle, r =>
		{
			var v = Veh(idVehicle);
			if (v == null || string.IsNullOrEmpty(v.BusinessNumber)) { r.ResultCode = ResultCodes.Unit_Not_Found; return null; }
			v.SendToEtoll = on;
			FillVehicles();
			return null;
		});

		public static void SentGeoActivationChanage(int idVehicle, bool on, Request.DResultFn cb) => Call(cb, idVehicle, r =>
		{
			var v = Veh(idVehicle);
			if (v == null) { r.ResultCode = ResultCodes.Unit_Not_Found; return null; }
			v.SentgeoActive = on;
			FillVehicles();
			return null;
		});

		// ---- tachograph: the driver's times follow from the routes (a quarter of an hour of work around each) ----

		public static void GetTachoAsync(List<int> idVehicles, Request.DResultFn cb) => Call(cb, idVehicles, r =>
			idVehicles.Select(Veh).Where(v => v != null && v.HasTacho).Select(Tacho).ToList());

		static TachoInfo Tacho(VehicleRec v)
		{
			int now = Now, day = DateTime.Today.ToUniversalTime().ToMyCarTime();
			int monday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7)).ToUniversalTime().ToMyCarTime();
			var cur = Current(org, v.IdMeasureObject, now);
			var last = cur ?? Last(org, v.IdMeasureObject, now);
			var info = new TachoInfo { IdVehicle = v.IdMeasureObject, State = "Rest", StateTime = last?.S.StopTime ?? 0 };
			if (v.IdDevice == 0) { info.State = "Offline"; return info; }
			if (cur != null) { info.State = "Driving"; info.StateTime = cur.S.StartTime; }
			else if (last != null && now - last.S.StopTime < 900) info.State = "Work";
			if (last == null || last.S.IdDriver <= 0 && last.S.RFID <= 0) return info;
			var p = Per(last.S.IdDriver);
			var mine = org.Routes[v.IdMeasureObject].Where(x => x.S.StartTime <= now && x.S.IdDriver == last.S.IdDriver && x.S.RFID == last.S.RFID).ToList();
			int Drive(int from) => mine.Where(x => x.S.StopTime > from).Sum(x => Math.Min(now, x.S.StopTime) - Math.Max(from, x.S.StartTime));
			int LongestGap(int from, int to)
			{
				var l = mine.Where(x => x.S.StopTime > from && x.S.StartTime < to).ToList();
				int gap = 0, t = from;
				foreach (var x in l) { gap = Math.Max(gap, x.S.StartTime - t); t = x.S.StopTime; }
				return Math.Max(gap, Math.Min(to, now) - t);
			}
			var today = mine.Where(x => x.S.StopTime > day).ToList();
			int dayStart = today.Count > 0 ? today[0].S.StartTime - 900 : day;
			int driveToday = Drive(day), workToday = today.Count * 900;
			// The drive since the last break of 45 minutes or more.
			int sinceBreak = 0;
			for (int i = mine.Count - 1; i >= 0; i--)
			{
				sinceBreak += Math.Min(now, mine[i].S.StopTime) - mine[i].S.StartTime;
				if (i == 0 || mine[i].S.StartTime - mine[i - 1].S.StopTime >= 2700) break;
			}
			if (cur == null && last != null && now - last.S.StopTime >= 2700) sinceBreak = 0;
			info.Slot1 = new TachoCard
			{
				State = info.State, DriverName = p != null ? $"{p.Name} {p.LastName}" : "ID: " + last.S.RFID, IDCard = "PL" + (p?.RFID ?? last.S.RFID).ToString("D16"),
				DayStart = dayStart, DriveToday = driveToday, WorkToday = workToday, RestToday = Math.Max(0, now - dayStart - driveToday - workToday),
				DriveWeek = Drive(monday), Drive2Weeks = Drive(monday - 7 * 86400), DriveSinceBreak = sinceBreak, WorkWeek = mine.Count(x => x.S.StartTime >= monday) * 900,
				DaysInWeek = mine.Where(x => x.S.StartTime >= monday).Select(x => x.S.StartTime.FromMyCarTime().ToLocalTime().Date).Distinct().Count(),
				DaysOver9h = mine.Where(x => x.S.StartTime >= monday).GroupBy(x => x.S.StartTime.FromMyCarTime().ToLocalTime().Date).Count(g => g.Sum(x => x.S.StopTime - x.S.StartTime) > 9 * 3600),
				RestWeek = LongestGap(monday, now), RestPrevWeek = LongestGap(monday - 7 * 86400, monday)
			};
			// The co-driver's card in the second slot: ready while the crew drives, no driving of its own.
			var co = Per(v.CoDriver);
			if (co != null)
			{
				var c = info.Slot2 = Copy(info.Slot1);
				c.DriverName = $"{co.Name} {co.LastName}"; c.IDCard = "PL" + co.RFID.ToString("D16"); c.State = cur != null ? "Ready" : info.State;
				c.ReadyToday = driveToday; c.DriveToday = c.DriveWeek = c.Drive2Weeks = c.DriveSinceBreak = c.DaysOver9h = 0;
			}
			return info;
		}

		// ---- registration of a new (private) account ----

		public static void CheckDeviceAsync(CheckDeviceRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			if (!Data.Stock.Any(d => Code(d.ActivationCode) == Code(req.DeviceKey))) r.ResultCode = ResultCodes.Unit_Not_Found;
			return null;
		}, anonymous: true);

		public static void CreateAccountAsync(CreateAccountRequest req, Request.DResultFn cb) => Call(cb, req, r =>
		{
			var d = Data.Stock.FirstOrDefault(x => Code(x.ActivationCode) == Code(req.ActivationNumber));
			if (d == null) { r.ResultCode = ResultCodes.Unit_Not_Found; return null; }
			if (string.IsNullOrWhiteSpace(req.Login) || string.IsNullOrEmpty(req.Password)) { r.ResultCode = ResultCodes.ParameterError; return null; }
			Data.Stock.Remove(d);
			int idPerson = Id();
			var a = new Account
			{
				ClientId = "k" + Id(), Name = req.ClientName, IdOrgUnit = Id(), Features = Data.NewFeatures.ToList(), Devices = { d },
				Persons = { new PersonRec { IdPerson = idPerson, Name = req.FirstName, LastName = req.LastName, MobilePhone = req.Phone, Mail = req.Email, RFID = req.Rfid, Style = 0.5 } },
				Users = { new UserRec { IdUser = Id(), IdPerson = idPerson, Login = req.Login, Password = req.Password, Permissions = Data.NewPermissions } },
				Vehicles = { new VehicleRec { IdMeasureObject = Id(), UniqName = string.IsNullOrWhiteSpace(req.VehicleName) ? $"{req.Mark} {req.Model}".Trim() : req.VehicleName,
					Mark = req.Mark, Model = req.Model, RegistrationNr = req.RegistrationNumber, ProdYear = req.ProdYear, IdDevice = d.IdDevice, Params = { 2, 3, 4, 5, 7, 16 } } }
			};
			a.Persons[0].IdOwner = a.IdOrgUnit;
			Data.Accounts.Add(a);
			var o = new Org { A = a };
			BuildRoutes(o, a.Vehicles[0]);
			Orgs.Add(o);
			// The new account comes logged in, as after a login (its caller takes no progress calls).
			Open(o, a.Users[0], p => { });
			return new CreateAccountReply { ClientID = a.ClientId };
		}, anonymous: true);
	}
}
