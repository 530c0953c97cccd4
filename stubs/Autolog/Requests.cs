// Stands in for the maker's libraries Autolog.Requests, Galtavan.Requests and AutologAPIRequests (request and reply objects of the fleet service).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using DataObjects;

namespace Autolog.Requests
{
	// The callers spell success several ways; those spellings are one value here.
	public enum ResultCodes
	{
		Ok = 0, OK = 0, Success = 0, NoError = 0, RESULT_CODE_OK = 0,
		Error_WrongLoginOrPassword, ApiNotFound, WrongPackageName, Error_UserNotExists, ParameterError, Prolonged_Route, Ready_To_Commit,
		RepVat_Empty, RepVat_IncompleteEvidence, RepVat_MileageMismatch, RepVatUnspentTransferRecord, Unit_Not_Found,
		Woa_WoaRelatedToVehicle, Error_NotFound, Error_NotLoggedIn
	}

	public class BaseRequest
	{
		public AppsLibrary.ReqResult RequestResult { get; set; }
		public ResultCodes ResultCode { get; set; }
	}

	public enum NotificationDeviceType { Android }

	public static class MyCarVersion { public static int Version = 1; }

	public static class VwConfigure { public enum EDeviceType { RepVat = 7 } }

	public class TachoInfo { public int IdVehicle, StateTime; public string State; public TachoCard Slot1, Slot2; }

	// A driver card in the tachograph; times in seconds.
	public class TachoCard
	{
		public string State, DriverName, IDCard;
		public int DayStart, DriveToday, ReadyToday, RestToday, WorkToday, DaysOver9h, DaysInWeek, DriveWeek, Drive2Weeks, DriveSinceBreak, RestWeek, RestPrevWeek, WorkWeek;
	}

	public class LoginReply { public int ApiClientActualVersio; }
	public class AlarmsCntReply { public int Alarms, AreaAlarms, Notifications; }

	public class UnknownPersonsRequest { }
	public class UnknownPersonsReply { public IEnumerable<long> UnknownIds; }
	public class ActiveCarsRequest { public int IdRequest, From, To; }
	public class ActiveCarsReply { public int IdRequest; public List<int> Vehicles; }
	public class RoutesRequest { public int VehicleId, From, To; }
	public class RoutesPersonRequest { public int IdPerson, From, To; public long RFID; }
	public class RoutesMailRequest { public string Email, Lang; public RoutesRequest RoutesRequest; public List<int> VisibleCols; }
	public class RoutesPersonMailRequest { public string Email, Lang; public RoutesPersonRequest RoutesPersonRequest; public List<int> VisibleCols; }
	public class SendMailRequest { public string Email, Subject, MailBody, AttachmentName; public byte[] Attachment; }
	public class SendChartParamsMailRequest { public string Email, Subject, MailBody; public byte[] Chart, Legend; }
	public class GeocodeRequest { public string Street, StreetNumber, Zip, City, Country; }
	public class GeocodeReply { public double Latitude, Longitude; }
	public class DegeocodeRequest { public double Latitude, Longitude; }
	public class DegeocodeReply { public string Street, Zip, City; }
	public class GlobalCfgReadRequest { public int GlobalConfigType; }
	public class GlobalCfgSaveRequest { public GlobalConfig Config; }

	public class GlobalConfig
	{
		public int IdConfigType;
		public string ConfigXml = "";
		public GlobalConfig Clone() => (GlobalConfig)MemberwiseClone();
	}

	public class RepVatCfg
	{
		public bool AutoSendMail, DriverNameFillEmpty, EmptyColSignature, ShowCounterEndRoute, ShowDriverName, StreetName;
		public int HideRoutesShorter;
		public string Mail = "";
		static readonly XmlSerializer Xml = new XmlSerializer(typeof(RepVatCfg));

		public void FromXml(string xml)
		{
			if (string.IsNullOrWhiteSpace(xml)) return;
			var c = (RepVatCfg)Xml.Deserialize(new StringReader(xml));
			AutoSendMail = c.AutoSendMail; DriverNameFillEmpty = c.DriverNameFillEmpty; EmptyColSignature = c.EmptyColSignature;
			ShowCounterEndRoute = c.ShowCounterEndRoute; ShowDriverName = c.ShowDriverName; StreetName = c.StreetName;
			HideRoutesShorter = c.HideRoutesShorter; Mail = c.Mail;
		}

		public string ToXml()
		{
			var w = new StringWriter();
			Xml.Serialize(w, this);
			return w.ToString();
		}

		public RepVatCfg Clone() => (RepVatCfg)MemberwiseClone();
	}

	public class RepVatHeaderRequest { public int VehicleId, From, To; }
	public class RepVatMark { public int Time; public double Value; }
	public class RepVatHeaderReply { public RepVatMark StartEvidence, EndEvidence, StartPeriod, EndPeriod; }
	public class RepVatRequest { public int VehicleId, From, To; public string Lang; }
	public class RepVatReply { public List<RepVatRecord> Records = new List<RepVatRecord>(); }

	[Flags]
	public enum FModRecordType { NoChange = 0, DistChanged = 1, TargetChanged = 2, FromChanged = 4, ToChanged = 8, OperatorChanged = 16 }

	public class VatRecDesc
	{
		public int IdDescription, IdWorker, StartTime, StopTime;
		public string RouteTarget, FromDesc, ToDesc;
		public float Distance;
	}

	public class RepVatModRecRequest
	{
		public int IdMeasureObject;
		public FModRecordType ModType;
		public VatRecDesc RecDesc = new VatRecDesc();

		// Joins two neighbouring records into one description running from the earlier to the later.
		public bool LinkRecords(RepVatRecord r1, RepVatRecord r2)
		{
			if (r1 == null || r2 == null || r1 == r2) return false;
			var a = r1.RouteStart <= r2.RouteStart ? r1 : r2;
			var b = a == r1 ? r2 : r1;
			// A stop of more than eight hours between them is not joined.
			if (b.RouteStart - a.RouteStop > 8 * 3600) return false;
			RecDesc = new VatRecDesc
			{
				IdDescription = a.IdEventDesc > 0 ? a.IdEventDesc : b.IdEventDesc, IdWorker = a.IdWorker, StartTime = a.RouteStart,
				StopTime = b.RouteStop, RouteTarget = a.RouteTarget, FromDesc = a.RouteFrom, ToDesc = b.RouteTo, Distance = a.Distance + b.Distance
			};
			ModType = FModRecordType.DistChanged | FModRecordType.TargetChanged | FModRecordType.FromChanged | FModRecordType.ToChanged | FModRecordType.OperatorChanged;
			return true;
		}
	}

	public class RepVatDelRecRequest { public int IdDesc; }
	public class RepVatDelRecReply { }
	public class RepVatMailRequest { public string Email, Lang; public int From, To, VehicleId; }
	public class SetVatPeriodRequest { public int IdMeasureObject, EppDate; public bool IsStart; public float Value; }
	public class CounterSynchRequest { public int IdVehicle, SynchTime; public bool Now; public float Value; }
	public class VehicleCounterRequest { public int IdVehicle; }
	public class VehicleCounterReply { public float Value; }
	public class ParamsValuesRequest { public int IdVehicle, From, To; public List<int> IdParams = new List<int>(); }
	public class SpeedLimitsRequest { public int IdVehicle, From, To; }
	public class GetFuelCapacityReply { public double Value; }
	public class AlarmReadedRequest { public int IdAlarm; public AlarmUserType ListType; }
	public class AlarmParamsReply { public List<AlarmParam> ParamsList = new List<AlarmParam>(); }
	public class ChangeTriggerNotifyRequest { public int IdTrigger; public bool Notify; }
	public class AreaEntersRequest { public int IdArea, From; }
	public class AreaEntersReply { public List<AreaEnter> Enters = new List<AreaEnter>(); }

	public class SetPersonPhotoRequest { public int IdPerson; public byte[] Photo; public int PhotoSC; }
	public class SetPersonRFIDRequest { public int IdPerson; public long NewRFID; }
	public class GetUserRequest { public int IdPerson; }
	public class GetUserReply { public User User; }
	public class AddUserRequest { public int IdWorker; public string Login, Password; public EPermissions Privilages; }
	public class ModUserRequest { public int IdUser; public string Password; public EPermissions Privilages; }
	public class DelUserRequest { public int IdUser, IdPerson; }
	public class PasswordChangeRequest { public string Login, OldPsswd, NewPsswd; }
	public class VehicleModelsRequest { public int IdMark; }
	public class AddVehicleAndDeviceRequest { public int IdOwner, IdDevice; public string Mark, Model, RegistrationNumber, ActivationCode; public short ProdYear; }
	public class ModVehicleRequest { public int IdVehicle; public string Mark, Model, RegistrationNumber, VehicleName; public short ProdYear; }
	public class DelVehicleRequest { public int IdVehicle; }
	public class ConnectDevice2CarRequest { public int IdVehicle, IdDevice; public string ActivationCode; }
	public class ConnectDevice2CarReply { public Device Dev; }
	public class DisconnectDeviceRequest { public int IdVehicle, IdDevice; }
	public class DisconnectDeviceReply { }
	public class GetBuzzerStateRequest { }
	public class GetBuzzerStateReply { public BuzzerState BuzzerState; }
	public class SetBuzzerStateReply { }
	public class CheckDeviceRequest { public string DeviceKey; }

	public class CreateAccountRequest
	{
		public string FirstName, LastName, ClientName, ActivationNumber, Login, Password, Phone, Email, VehicleName, Mark, Model, RegistrationNumber;
		public long Rfid;
		public short ProdYear;
	}

	public class CreateAccountReply { public string ClientID; }

	// Texts of the route report cells; the columns the app lists are the values of Columns.
	public class RouteReportConfig
	{
		public enum Columns
		{
			FromDate, ToDate, AddressStart, AddressStop, Length, DriveTime, TotalWorkTime, SpeedAvg, SpeedMax, DriverName,
			ReleaseBinder, TieBinder, Supporter, TrailerName, TrailerCompleteStatus, ValidationStopArrival, ValidationStopDeparture,
			ValidationTotalTime, ValidationStopAttachments, ValidationWaitingAttachments, ValidationUnloadingAttachments
		}

		public static RouteSegment Summary(List<RouteSegment> segments) => new RouteSegment
		{
			StartTime = segments.Count > 0 ? segments.Min(s => s.StartTime) : 0,
			StopTime = segments.Count > 0 ? segments.Max(s => s.StopTime) : 0,
			Length = segments.Sum(s => s.Length),
			IdSegment = segments.Sum(s => s.StopTime - s.StartTime),
			SpeedMax = segments.Count > 0 ? segments.Max(s => s.SpeedMax) : 0
		};

		internal static string Date(int t) => t.FromMyCarTime().ToLocalTime().ToString("yyyy-MM-dd HH:mm");
		internal static string Span(int s) => $"{s / 3600}:{s / 60 % 60:00}";
		internal static string Name(Person p) => p == null ? "" : $"{p.Name} {p.LastName}".Trim();

		public static List<string> GetColumnsVaues(List<Columns> cols, RouteSegment s, Person person, bool shortForm) =>
			cols.Select(c => Cell(c.ToString(), s, person)).ToList();

		public static List<string> GetSummaryVaues(List<Columns> cols, RouteSegment sum) =>
			cols.Select(c => SumCell(c.ToString(), sum)).ToList();

		internal static string Cell(string col, RouteSegment s, Person person)
		{
			switch (col)
			{
				case "FromDate": return Date(s.StartTime);
				case "ToDate": return Date(s.StopTime);
				case "AddressStart": return s.AddressStart;
				case "AddressStop": return s.AddressStop;
				case "Length": return s.Length.ToString("F1");
				case "DriveTime": case "TotalWorkTime": return Span(s.StopTime - s.StartTime);
				case "SpeedAvg": return s.SpeedAvg.ToString();
				case "SpeedMax": return s.SpeedMax.ToString();
				case "DriverName": case "PersonName": return Name(person);
				default: return "";
			}
		}

		internal static string SumCell(string col, RouteSegment sum)
		{
			switch (col)
			{
				case "Length": return sum.Length.ToString("F1");
				case "DriveTime": case "TotalWorkTime": return Span(sum.IdSegment);
				case "SpeedMax": return sum.SpeedMax.ToString();
				default: return "";
			}
		}
	}

	public class RoutesPersonReportCfg
	{
		public enum Columns
		{
			PersonName, VehicleName, FromDate, ToDate, AddressStart, AddressStop, Length, DriveTime, TotalWorkTime, SpeedMax, DriverName,
			AttachedTrailer, DetachedTrailer, CargoAttached, CargoDetached, ValidationStopArrival, ValidationStopDeparture, ValidationTimeTotal,
			ValidationStopAttachments, ValidationWaitingAttachments, ValidationUnloadingAttachments
		}

		public static List<string> GetColumnsVaues(List<Columns> cols, RouteSegment s, string vehicleName, Person person, bool shortForm) =>
			cols.Select(c => c == Columns.VehicleName ? vehicleName : RouteReportConfig.Cell(c.ToString(), s, person)).ToList();

		public static List<string> GetSummaryVaues(List<Columns> cols, RouteSegment sum) =>
			cols.Select(c => RouteReportConfig.SumCell(c.ToString(), sum)).ToList();
	}

	// Texts of the VAT mileage report cells.
	public class VatReportConfig
	{
		public enum Columns
		{
			LocationNumber, RouteTime, RouteTarget, RouteFrom, RouteTo, Distance, CounterEndRoute, DriverName, Signature,
			PickerArrTime, PickerStopTime, GivingArrTime, GivingStopTime, GivingPositionInRoute, GivingSNumber, GivingTypeCode, GivingLocationCode
		}

		public static List<string> GetColumnsVaues(List<Columns> cols, RepVatRecord r, Person person, int rowNo) =>
			cols.Select(c =>
			{
				switch (c)
				{
					case Columns.LocationNumber: return rowNo.ToString();
					case Columns.RouteTime: return RouteReportConfig.Date(r.RouteStart) + " - " + r.RouteStop.FromMyCarTime().ToLocalTime().ToString("HH:mm");
					case Columns.RouteFrom: return r.RouteFrom;
					case Columns.RouteTo: return r.RouteTo;
					case Columns.RouteTarget: return r.RouteTarget;
					case Columns.Distance: return r.Distance.ToString("F1");
					case Columns.CounterEndRoute: return r.CounterEnd.ToString("F1");
					case Columns.DriverName: return RouteReportConfig.Name(person);
					default: return "";
				}
			}).ToList();

		public static List<string> GetSummaryVaues(List<Columns> cols, RepVatRecord sum) =>
			cols.Select(c => c == Columns.Distance ? sum.Distance.ToString("F1") : "").ToList();

		public static double Summary(List<RepVatRecord> records) => records.Sum(r => (double)r.Distance);
	}
}

namespace Autolog.Requests.Exceptions { internal class NamespaceMarker { } }

namespace Galtavan.Requests
{
	// The same report texts, reached under this name as well.
	public class VatReportConfig : Autolog.Requests.VatReportConfig { }
}

namespace AutologAPIRequests { internal class NamespaceMarker { } }
namespace AutologAPIRequests.Requests { internal class NamespaceMarker { } }
namespace AutologAPIRequests.Responses { internal class NamespaceMarker { } }
namespace Rooms.Client.Utilities { internal class NamespaceMarker { } }
namespace AndroidTest { internal class NamespaceMarker { } }
