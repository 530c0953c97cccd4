using System;
using System.Linq;
using Autolog.Requests;
using DataObjects;

namespace MyCar.Droid
{
    /// <summary>
    /// One row of the eco-driving ranking: a driver's or a vehicle's record with ratings from 0
    /// (worst) to 100 (best). A rating of -1 means no data, as does a source value of -1.
    /// EcoRating1 is the mean of the four economy ratings and SafeRating the mean of the three
    /// safety ratings that have data. The details screen refills the route statistics from the
    /// routes it loads.
    /// </summary>
    public class EcoListObject
    {
        public RepEcoRecord Source { get; private set; }
        /// <summary>
        /// The person's id for a driver record, otherwise the vehicle's id.
        /// </summary>
        public int Id { get; }
        public string VehName { get; } = "";
        public string RegNum { get; } = "";

        public double EcoRating1 { get; private set; }
        public double SafeRating { get; private set; }
        public double AvgAccelerationRating1 { get; private set; }
        public double AvgDecelerationRating1 { get; private set; }
        public double OverSpeedLenRating1 { get; private set; }
        public double AccIntensitySumRating1 { get; private set; }
        public double TurnsRating { get; private set; }
        public double BrakingRating { get; private set; }
        public double SpeedLimitRating { get; private set; }
        public double? TurnsCnt100km { get; private set; }
        public double? BrakingCnt100km { get; private set; }
        public double? SpeedLimitCnt100km { get; private set; }

        public int RoutesCount { get; set; }
        public double RoutesLen { get; set; }
        public int RoutesLenTo10Cnt { get; set; }
        public int RoutesLenTo100Cnt { get; set; }
        public int RoutesLenOver100Cnt { get; set; }
        public double AvgSpeed { get; set; }
        public double MaxSpeed { get; set; }

        public EcoListObject(RepEcoRecord record)
        {
            Id = record.IdPerson > 0 ? record.IdPerson : record.IdVehicle;
            if (record.IdPerson <= 0)
            {
                var vehicle = AppsLibrary.Cache.CacheMgr.GetVehicle(record.IdVehicle);
                VehName = vehicle?.UniqName ?? "";
                RegNum = vehicle?.RegistrationNr ?? "";
            }
            ChangeStats(record);
        }

        /// <summary>
        /// Takes new values for the same driver or vehicle; Id and names stay.
        /// </summary>
        public void ChangeStats(RepEcoRecord record)
        {
            Source = record;
            // A record without any distance, such as an empty period, has no ratings.
            bool noData = record.RoutesLen <= 0;

            // Accelerations are in g: 0.1 g or less rates 100, 0.5 g or more rates 0.
            AvgAccelerationRating1 = noData || record.AvgAcceleration <= -1 ? -1 : Rate(100 - (record.AvgAcceleration - 0.1) * 250);
            AvgDecelerationRating1 = noData || record.AvgDeceleration <= -1 ? -1 : Rate(100 - (Math.Abs(record.AvgDeceleration) - 0.1) * 250);
            // Kilometres above 120 km/h per 100 km: 20 km rates 0.
            OverSpeedLenRating1 = noData || record.OverSpeedLen <= -1 ? -1 : Rate(100 - record.OverSpeedLen * 5);
            // Energy of needless accelerations and brakings per km: 1000 rates 0.
            AccIntensitySumRating1 = noData || record.AccIntensitySum <= -1 ? -1 : Rate(100 - record.AccIntensitySum / 10);
            EcoRating1 = Mean(AvgAccelerationRating1, AvgDecelerationRating1, OverSpeedLenRating1, AccIntensitySumRating1);

            // Situations per 100 km: 10 or more rate 0.
            TurnsCnt100km = Per100km(record.TurnsCnt, record.RoutesLen);
            BrakingCnt100km = Per100km(record.BrakingCnt, record.RoutesLen);
            SpeedLimitCnt100km = Per100km(record.SpeedLimitCnt, record.RoutesLen);
            TurnsRating = TurnsCnt100km == null ? -1 : Rate(100 - (double)TurnsCnt100km * 10);
            BrakingRating = BrakingCnt100km == null ? -1 : Rate(100 - (double)BrakingCnt100km * 10);
            SpeedLimitRating = SpeedLimitCnt100km == null ? -1 : Rate(100 - (double)SpeedLimitCnt100km * 10);
            SafeRating = Mean(TurnsRating, BrakingRating, SpeedLimitRating);

            RoutesCount = record.RoutesCount;
            RoutesLen = record.RoutesLen;
            MaxSpeed = record.MaxSpeed;
            AvgSpeed = record.RoutesTime > 0 ? record.RoutesLen / (record.RoutesTime / 3600.0) : 0;
            RoutesLenTo10Cnt = RoutesLenTo100Cnt = RoutesLenOver100Cnt = 0;
        }

        static double Rate(double value)
        {
            return Math.Max(0, Math.Min(100, value));
        }

        static double Mean(params double[] ratings)
        {
            var known = ratings.Where(r => r >= 0).ToList();
            return known.Count > 0 ? known.Average() : -1;
        }

        static double? Per100km(int count, double length)
        {
            if (length <= 0 || count < 0)
                return null;
            return count * 100 / length;
        }
    }
}
