// Stands in for the maker's libraries DataObjects, Alfa.DataTypes, Alfa.Zaldero and AlfaUtils (data objects of the fleet service).
using System;
using System.Collections.Generic;

namespace DataObjects
{
	public class Vehicle
	{
		public int IdMeasureObject;
		public string UniqName, RegistrationNr = "", Mark = "", Model = "", BusinessNumber, DevicePin;
		public short ProdYear;
		public bool Archived, SendToEtoll, SentgeoActive, HasTacho;
	}

	public class RepVatRecord
	{
		public int IdEventDesc, IdWorker, RouteStart, RouteStop;
		public string RouteTarget = "", RouteFrom = "", RouteTo = "";
		public float Distance;
		public double CounterEnd;
	}

	public class RepEcoRecord
	{
		public int IdPerson, IdVehicle, RoutesCount, TurnsCnt, BrakingCnt, SpeedLimitCnt, RoutesLenTo10Cnt, RoutesLenTo100Cnt, RoutesLenOver100Cnt;
		public double RoutesLen, RoutesTime, MaxSpeed, AccIntensitySum, AvgAcceleration = -1, AvgDeceleration = -1, OverSpeedLen = -1;
	}

	public class Person
	{
		public int IdPerson, IdUser = -1, IdOwner;
		public string Name, LastName, MobilePhone, Mail;
		public long RFID;
		public bool HavePhoto;
		public Person Clone() => (Person)MemberwiseClone();
	}

	public class User
	{
		public int IdUser;
		public string Login;
		public EPermissions Permissions;
	}

	[Flags]
	public enum EPermissions
	{
		None = 0, CurrentPositionView = 1, CurrentParameterView = 2, StatusView = 4, TravelsReport = 8, VATReport = 16,
		GraphView = 32, LimitGraphView = 64, Notifications = 128, Help = 256, VehicleEdit = 512, ManageAreas = 1024,
		ManagePersons = 2048, ManageIOSettings = 4096, paCreatingUsers = 8192
	}

	public class Area
	{
		public int IdArea, IdAreaType = 3, IdTrigger;
		public string Name, Info = "";
		public List<AreaPointObj> Points = new List<AreaPointObj>();
	}

	public class AreaPointObj
	{
		public int Order;
		public double Latitude, Longitude;
		public AreaPointObj(int order, double lon, double lat) { Order = order; Longitude = lon; Latitude = lat; }
		[System.Text.Json.Serialization.JsonConstructor] AreaPointObj() { }
	}

	public class AreaEnter
	{
		public int IdPerson, IdVehicle, RouteEnd;
		public long RFID;
	}

	public class RouteSegment
	{
		public int IdSegment, IdVehicle, IdDriver, IdArea, StartTime, StopTime, SpeedAvg, SpeedMax;
		public string AddressStart, AddressStop;
		public double LatitudeStart, LatitudeStop, LongitudeStart, LongitudeStop, Length;
		public long RFID;
	}

	public class ShortStatus
	{
		public int IdVehicle, IdDriver, Speed, SpeedLimit, Rotation, Satellites, GSMLevel, Time, IgnChTime, Latitude, Longitude;
		public long RFID;
		public VehicleState State;
		public double Voltage, Fuel;
		public string Address;
	}

	public class VehicleStatusInfo
	{
		public int IdVehicle, Latitude, Longitude, Speed;
		public VehicleState State;
		public long RFID;
		public string Address;
		public Alfa.DataTypes.ETollStatus EtollState;
		public int? EtollStateTime, SentGeoStateTime;
		public SentgeoState? SentGeoState;
	}

	// The callers spell one state several ways; those spellings are one value here.
	public enum VehicleState
	{
		NoData = 0, vsUnknown = 0,
		Run = 1, Drive = 1, Driving = 1, InDrive = 1, Go = 1, vsMoving = 1,
		Stop = 2, Parked = 2, ParkingWithoutUser = 2, vsLongStop = 2, MeasurementStop = 2,
		NotCon = 3, vsNotConnected = 3, Connected = 3,
		Idle = 4, vsShortStopStanding = 4,
		Moved, LongRun, ShortRun, ObdRun, Starting, Stopping, NoGPS, NoSignal, Alarm, Service, vsInactive, vsShortStopMoving
	}

	// The callers spell one state several ways; those spellings are one value here.
	public enum SentgeoState { None, Zero = 1, Active = 1, Inactive = 2, Unknown = 2, Stopped = 3, Formed = 3 }

	public enum StartStopNotifyState
	{
		unchecked_, SetStart, SetStop, Confirmed, Truend_ON_alarm, Truned_OFF_alarm, Truned_OFF_alarm_notify_disabled_after_3_difarms
	}

	public class AlarmObj
	{
		public int ID, IdVehicle, IdPerson, IdTrigger, Latitude, Longitude, Time;
		public long RFID;
		public TriggerType Type;
		public bool Readed;
		public string Address;
	}

	public class AlarmParam
	{
		public double? AlarmValue;
		public double MeasureValue;
	}

	// The top bar opens the messages (INFO) that its badge counts as notifications: one list under two names.
	public enum AlarmUserType { INFO, Notifications = INFO, Alarms, Visits, KeepAlarm, MainAlarm, SmallAlarm }

	public enum TriggerType
	{
		AccCut, AccOn, AnalogParamHit, Area, CounterTriggerEvent, DeviceDisconnect, DigitalInt, DigitalParamHit, EmptyPosition, EntryArea,
		GPSLost, Ignition, LowPower, LowVoltage, ParameterRead, PersonAreaEntryEvent, Region, RegionChange, RegionChanged = RegionChange, SpeedExceed,
		SpeedLimit, SpeedLimitExceed, SpeedLimitExceedSpeedLimit, StartCar, StateChange, Timer, TowageCar, Towing, UnplugIgnition
	}

	public class Trigger
	{
		public int IdTrigger;
		public bool Active = true, Notify;
		public TriggerType Type;
		public Trigger() { }
		public Trigger(TriggerType type) { Type = type; }
	}

	public class TriggerVoltageLow : Trigger
	{
		public class P { public double MinVoltage; public int VehicleID; }
		public P Params = new P();
		public TriggerVoltageLow() : base(TriggerType.LowVoltage) { }
	}

	public class TriggerSpeedExceedXX : Trigger
	{
		public class P { public int SpeedLimit, VehicleID; }
		public P Params = new P();
		public TriggerSpeedExceedXX() : base(TriggerType.SpeedExceed) { }
	}

	public class TriggerSpeedLimitExceed : Trigger
	{
		public class P { public int SpeedTreshold, PersonID; }
		public P Params = new P();
		public TriggerSpeedLimitExceed() : base(TriggerType.SpeedLimitExceed) { }
	}

	public class TriggerEntryArea : Trigger
	{
		public class P { public int AreaID, PersonID; public bool IsAreaMonitoring; }
		public P Params = new P();
		public TriggerEntryArea() : base(TriggerType.EntryArea) { }
	}

	public class TriggerStartCar : Trigger
	{
		public enum EDaysOptions { Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Sunday, Weekend, AllDays }
		public class P { public EDaysOptions DayOption; public int TimeStart, TimeStop, VehicleID; }
		public P Params = new P();
		public TriggerStartCar() : base(TriggerType.StartCar) { }
	}

	public enum ERegionType { RgnLocality }

	public class TriggerRegionChange : Trigger
	{
		public class P { public bool Enter; public string Name, AltMobile; public ERegionType RegionType; public int VehicleID; }
		public P Param = new P();
		public TriggerRegionChange() : base(TriggerType.RegionChange) { }
	}

	public class TriggerDeviceDisconnect : Trigger { public TriggerDeviceDisconnect() : base(TriggerType.DeviceDisconnect) { } }
	public class TriggerLossGPS : Trigger { public TriggerLossGPS() : base(TriggerType.GPSLost) { } }
	public class TriggerTowageCar : Trigger { public TriggerTowageCar() : base(TriggerType.TowageCar) { } }

	public static class TriggerFactory
	{
		public static Trigger CreateTrigger(TriggerType type)
		{
			switch (type)
			{
				case TriggerType.LowVoltage: return new TriggerVoltageLow();
				case TriggerType.SpeedExceed: return new TriggerSpeedExceedXX();
				case TriggerType.SpeedLimitExceed: return new TriggerSpeedLimitExceed();
				case TriggerType.EntryArea: case TriggerType.PersonAreaEntryEvent: return new TriggerEntryArea { Type = type };
				case TriggerType.StartCar: return new TriggerStartCar();
				case TriggerType.RegionChange: return new TriggerRegionChange();
				case TriggerType.DeviceDisconnect: return new TriggerDeviceDisconnect();
				case TriggerType.GPSLost: return new TriggerLossGPS();
				case TriggerType.TowageCar: return new TriggerTowageCar();
				default: return new Trigger(type);
			}
		}
	}

	public class VehicleMark
	{
		public int IdMark;
		public string Name;
	}

	public class VehicleModel
	{
		public int IdModel, StartProd, StopProd, ObdLocation;
		public string Name, Generation;
		public bool HasOBD;
	}

	public class Device
	{
		public int IdDevice;
		public string SerialNR;
	}

	public enum BuzzerState { Inactive, Enabling, Active, Disabling }

	public class Parameter
	{
		public int IdParam, IdParamType;
		public string Name;
		public double Precision = 1;
		public static double GetPrecision(Alfa.DataTypes.ParamTypes type) =>
			type == Alfa.DataTypes.ParamTypes.Location || type == Alfa.DataTypes.ParamTypes.GPSRECORD ? 0.000001 : 1;
	}

	public class ValuesOfParam
	{
		public enum TypeOfParam { Binary, Int, Long, Short, Location }
		public int IDParam;
		public TypeOfParam Type;
	}

	public class LocationValuesOfParam : ValuesOfParam
	{
		public List<int> Latitude = new List<int>(), Longitude = new List<int>();
		public LocationValuesOfParam() { Type = TypeOfParam.Location; }
	}

	public class IntValuesOfParam : ValuesOfParam
	{
		public List<int> Values = new List<int>();
		public IntValuesOfParam() { Type = TypeOfParam.Int; }
	}

	public class LongValuesOfParam : ValuesOfParam
	{
		public List<long> Values = new List<long>();
		public LongValuesOfParam() { Type = TypeOfParam.Long; }
	}

	public class ShortValuesOfParam : ValuesOfParam
	{
		public List<short> Values = new List<short>();
		public ShortValuesOfParam() { Type = TypeOfParam.Short; }
	}

	public class BinaryValuesOfParam : ValuesOfParam
	{
		public class BinaryValue { public int From, To; public bool Value; }
		public List<BinaryValue> Values = new List<BinaryValue>();
		public BinaryValuesOfParam() { Type = TypeOfParam.Binary; }
	}

	public class SpeedLimit
	{
		public int Start, Stop;
		public double Limit;
	}

	public class DriverStat
	{
		public int IdPerson, RouteCount, OverTwentyLimit, OverFiftyLimit;
		public long RFID;
		public double Length;
	}

	public class DriversStatsPeriod
	{
		public List<DriverStat> Stats = new List<DriverStat>();
	}

	public class ClientDriversStats
	{
		public DriversStatsPeriod Yestarday, Week, Month, ThreeMonth;
	}

	// The ranking (Stats*) and its details (Person/Vehicle) name one value twice; the persons tab is the default (0).
	public enum EcoStatType { Person, Vehicle, StatsPersons = Person, StatsVehicles = Vehicle }

	// Usage click counters: they record nothing here.
	public class MobileMeasurement : Alfa.Zaldero.MobileMeasurement { }

	public static class CommunicationObjectsExtensions { }

	public static class Tools
	{
		static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		public static DateTime FromMyCarTime(this int time) => Epoch.AddSeconds(time);
		public static int ToMyCarTime(this DateTime time) => (int)(time.ToUniversalTime() - Epoch).TotalSeconds;
		public static int CalcSC(byte[] data)
		{
			int sc = 0;
			foreach (var b in data) sc = unchecked(sc * 31 + b);
			return sc;
		}
	}

	public static class AreaTester
	{
		public static bool InArea(Area area, double lat, double lon)
		{
			var p = area?.Points;
			if (p == null || p.Count < 2) return false;
			if (area.IdAreaType == 3)
				return AppsLibrary.Cache.Geo.Distance(lat, lon, p[0].Latitude, p[0].Longitude) <= AppsLibrary.Cache.Geo.Distance(p[1].Latitude, p[1].Longitude, p[0].Latitude, p[0].Longitude);
			bool inside = false;
			for (int i = 0, j = p.Count - 1; i < p.Count; j = i++)
				if ((p[i].Latitude > lat) != (p[j].Latitude > lat) &&
					lon < (p[j].Longitude - p[i].Longitude) * (lat - p[i].Latitude) / (p[j].Latitude - p[i].Latitude) + p[i].Longitude)
					inside = !inside;
			return inside;
		}
	}
}

namespace DataObjects.ResponsesObj { internal class NamespaceMarker { } }
namespace DataObjects.Components { internal class NamespaceMarker { } }
namespace DataObjects.Reports { internal class NamespaceMarker { } }

namespace Alfa.DataTypes
{
	public enum ParamTypes { Speed = 2, Location = 3, GPSRECORD = 4 }

	// The callers spell one state several ways; those spellings are one value here.
	public enum ETollStatus { None, OK = 1, Active = 1, Inactive = 2, Unknown = 2, Stopped = 3, Deactivated = 3 }
}

namespace Alfa.Zaldero
{
	// Stands in for the maker's usage analytics (click counters); nothing is recorded.
	public class MobileMeasurement
	{
		public static void VehicleSearchClick() { }
		public static void VehicleAddClick() { }
		public static void VehicleEditClick() { }
		public static void VehicleNameClick() { }
		public static void VehiclePosiotionClick() { }
		public static void MapHidePopup() { }
		public static void MapHidePopups() { }
		public static void MapShowPopup() { }
		public static void MapShowPopups() { }
		public static void MapMapView() { }
		public static void MapStaeliteView() { }
		public static void MapMarkerClick() { }
		public static void MapMyLocationClick() { }
		public static void MapNavigationClick() { }
		public static void MapStreetViewClick() { }
		public static void MapVehicleChange() { }
		public static void RouteReportChangeDateClick() { }
		public static void RouteReportCollapseColumnClick(string column) { }
		public static void RouteReportColumnClick(string column) { }
		public static void RouteReportColumnListAccept(IEnumerable<string> columns) { }
		public static void RouteReportColumnListClick() { }
		public static void RouteReportEmailClick() { }
		public static void RouteReportGenerate() { }
		public static void RouteReportMoveColumnLeft(string column) { }
		public static void RouteReportMoveColumnRight(string column) { }
		public static void RouteReportPeriodClick(string period) { }
		public static void RouteReportRouteClick() { }
		public static void RouteReportSendEmail() { }
		public static void RouteReportVehicleClick() { }
		public static void StatusAlarmClick() { }
		public static void StatusAvatarClick() { }
		public static void StatusMapClick() { }
		public static void StatusParameterDetailsClick() { }
		public static void StatusVehicleChanged() { }
	}
}

namespace AlfaUtils
{
	public static class DisplayDimens
	{
		public static int dpToPx(int dp) => dp;
	}
}
