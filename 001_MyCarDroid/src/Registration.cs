/*
 * Plain data holder that carries one user's answers through the registration steps. Text fields
 * start empty and RFID starts at -1. A zero IdMark or IdModel means no brand or model was chosen.
 */
using AppsLibrary.Cache;
using Autolog.Requests;
using AutologAPIRequests;

namespace MyCar.Droid
{
	public class Registration
	{
		public string ActivationCode = "";
		public string CarBrand = "";
		public string CarModel = "";
		public string ClientId = "";
		public string ClientName = "";
		public string Email = "";
		public string FirstName = "";
		public string LastName = "";
		public string Login = "";
		public string Mobile = "";
		public string Password = "";
		public long RFID = -1;
		public string VehicleName = "";
		public string VehicleRegNum = "";
		public string CarDesc;
		public bool HasObd;
		public int IdMark;
		public int IdModel;
		public int OBDLoc;
		public short ProdYear;
	}
}
