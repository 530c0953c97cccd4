using System;
using Alfa.DataTypes;
using DataObjects;

namespace MyCar.Droid
{
    /// <summary>
    /// Row object of the vehicle lists: the vehicle joined with its last status. Without a status
    /// the state is NoData, the speed -1 and the e-TOLL state None. Rows sort by name.
    /// </summary>
    public class VehicleLisObject : IComparable<VehicleLisObject>
    {
        public int IdVehicle { get; }
        public Vehicle Vehicle { get; }
        public string ModelName { get; }
        public string RegistrationNumber { get; }
        public string Address { get; }
        public string ShortAddress { get; }
        public string DriverName { get; set; }
        public long RFID { get; }
        /// <summary>
        /// In 0.1 km/h, as in VehicleStatusInfo.
        /// </summary>
        public int Speed { get; }
        public VehicleState State { get; }
        public ETollStatus EtollState { get; }
        public int? EtollStateTime { get; }
        public SentgeoState? SentGeoState { get; }
        public int? SentGeoStateTime { get; }

        public VehicleLisObject(VehicleStatusInfo status, Vehicle vehicle)
        {
            Vehicle = vehicle;
            IdVehicle = vehicle.IdMeasureObject;
            ModelName = vehicle.UniqName ?? "";
            RegistrationNumber = vehicle.RegistrationNr ?? "";
            Address = status?.Address ?? "";
            // The short form drops the last part, the country, of a longer address:
            // "Długa 1, 00-001 Warszawa, Polska" gives "Długa 1, 00-001 Warszawa".
            int lastComma = Address.LastIndexOf(',');
            ShortAddress = lastComma > 0 && Address.IndexOf(',') != lastComma ? Address.Substring(0, lastComma) : Address;
            RFID = status?.RFID ?? 0;
            Speed = status?.Speed ?? -1;
            State = status?.State ?? VehicleState.NoData;
            EtollState = status?.EtollState ?? ETollStatus.None;
            EtollStateTime = status?.EtollStateTime;
            SentGeoState = status?.SentGeoState;
            SentGeoStateTime = status?.SentGeoStateTime;
        }

        public int CompareTo(VehicleLisObject other)
        {
            return string.Compare(ModelName, other?.ModelName, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
