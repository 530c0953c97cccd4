// Stands in for the maker's library AppsLibrary (requests, cache objects, web-service licence, communication).
using System.Collections.Generic;
using Autolog.Requests;
using DataObjects;

namespace AppsLibrary
{
	// The callers spell a timeout several ways; those spellings are one value here.
	public enum ReqResult
	{
		OK = 0,
		Timeout = 1, TimeOut = 1, TIMEOUT = 1, Error_Timeout = 1, NetworkTimeout = 1, NetErr = 1,
		RuntimeError, CommunicationException, TryAgain
	}

	// The last call of an operation carries End (also spelled Completed or Finished); the calls before it, one value under four names.
	public enum ReqProgress { Start, Receiving = Start, InProgress = Start, Progress = Start, End, Completed = End, Finished = End }

	public class CObjVehicles { public List<Vehicle> Vehicles = new List<Vehicle>(); }
	public class CObjPersons { public List<Person> Persons = new List<Person>(); }
	public class CObjAreas { public List<Area> Areas = new List<Area>(); }
	public class CObjTriggers { public List<Trigger> Trigers = new List<Trigger>(); }
	public class CObjParams { public List<Parameter> Params = new List<Parameter>(); }
	public class CObjParamsValues { public List<int> Times = new List<int>(); public List<ValuesOfParam> Values = new List<ValuesOfParam>(); }
	public class CObjStatusVehicles { public List<VehicleStatusInfo> Vehicles = new List<VehicleStatusInfo>(); }
	public class CObjAlarmsCnt { public AlarmsCntReply Reply = new AlarmsCntReply(); }

	public class Request : BaseRequest
	{
		public delegate void DResultFn(Request r);
		public ReqProgress RequestProgress { get; set; } = ReqProgress.End;
	}
}

namespace AppsLibrary.Cache
{
	public class CacheRequest : Request
	{
		public enum CacheRequestType { Other, AddAreas, AddPersons, DelPerson, OperationMod, OperationDel }
		public object RequestReply { get; set; }
		public object RequestParams { get; set; }
		public CacheRequestType RequestType { get; set; }
		public double ProgressInPercent { get; set; } = 100;
	}

	public class RepEcoRequest
	{
		public enum EcoRequestType { Persons, Vehicles, RepPersonEco, RepVehicleEco }
		public int From, To;
		public EcoRequestType ReqType;
		public List<int> PersonsIDs = new List<int>(), VehiclesIDs = new List<int>();
	}

	public class RepEcoReply { public List<RepEcoRecord> PersonsRecords = new List<RepEcoRecord>(), VehiclesRecords = new List<RepEcoRecord>(); }

	public static class CacheImages
	{
		public enum EImageType { Avatar, Avatar_Thumb, Map, SmallMap }
		public delegate void GetMemoryInfoD(out long used, out long max);
		public delegate bool CreateImageD(byte[] data, EImageType type, out object image, out int bytesSize);
		public delegate bool LoadImageD(string path, out object image, out int bytesSize);
		public delegate bool SaveImageD(string path, object image);
		public delegate object GetImageCopyD(object image, int width, int height, out int bytesSize);
		public delegate void ReleaseImageD(object image);
	}
}

namespace AppsLibrary.Cache.CObjReports { internal class NamespaceMarker { } }

namespace AppsLibrary.Communication
{
	public static class CommRequestMgr
	{
		// The fleet service runs in this process; the address is only kept.
		static string dispatcherUrl;
		public static void SetDispatcherUrl(string url) { dispatcherUrl = url; }
	}
}

namespace AppsLibrary.Communication.MyCarWebService
{
	public enum EMyCarPermission
	{
		Areas, AreasEdit, ConfigureAlarmNotifications, ConfigureVehicles, DriversMenage, EcoDriving, EtollActivate, GetDriverState, IOSettings,
		ManageAccessRestrictions, ManagePerson, MobileAutopilot, Operative_monitoring, ParameterGraph, ParameterLimits, PersonConfiguration,
		pBicycle, posmap, SchedulerView, SpeedThresholds, Trailer, UnknownPersons, ValidationStop
	}

	// The organisation's feature licence, as the last login brought it.
	public class MyCarWebService
	{
		public static MyCarWebService Instance { get; } = new MyCarWebService();
		internal HashSet<EMyCarPermission> Features = new HashSet<EMyCarPermission>();
		string webApiUrl;

		public bool IsPermitted(EMyCarPermission permission) { lock (Features) return Features.Contains(permission); }
		public void SetWebApiUrl(string url) { webApiUrl = url; }
		public void SetDefaultWebApiUrl() { webApiUrl = null; }
	}

	namespace RequestObjects { internal class NamespaceMarker { } }
}

namespace AppsLibrary.ApiRequests { internal class NamespaceMarker { } }
namespace AppsLibrary.Settings { internal class NamespaceMarker { } }
namespace AppsLibrary.Resourses { internal class NamespaceMarker { } }
namespace AppsLibrary.NotifyPropertyChanged { internal class NamespaceMarker { } }
namespace AppsLibrary.Helper.TimeHelper { internal class NamespaceMarker { } }
namespace AppsLibrary.UI { internal class NamespaceMarker { } }
namespace AppsLibrary.Fragments { internal class NamespaceMarker { } }
