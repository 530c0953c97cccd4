/*
 * Holds the tachograph data of the vehicles for display. TachoListViewModel builds one
 * TachoViewModel per cached vehicle with a tachograph, and Start sends a single request for all of
 * them. Each TachoInfo in the reply is matched by vehicle id and passed to Update, which sets the
 * state, the time in that state and both card slots. Each TachoSlotViewModel turns its card's
 * second counters into "h min" and "used / limit" texts. Both the list and each slot raise
 * PropertyChanged after an update, so bound views refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using AppsLibrary;
using AppsLibrary.Cache;
using Autolog.Requests;
using DataObjects;

namespace MyCar.ViewModels
{
    /// <summary>
    /// One vehicle with a tachograph: its state and the two driver card slots. Until the first
    /// tachograph reply arrives, Initialized is false and the state is Unknown.
    /// </summary>
    public class TachoViewModel
    {
        /// <summary>
        /// Driving, Ready, Rest and Work are driver activities that the Active filter also matches.
        /// ParseState maps server text onto these names.
        /// </summary>
        public enum ETachoStatus { Active, Deactivated, Unknown, NoData, Offline, Driving, Ready, Rest, Work }

        public int IdVehicle { get; }
        public string VehicleName { get; }
        public string DriverName { get; set; } = "";
        public string Address { get; set; } = "";
        public string CurrentStateTime { get; set; } = "";
        public bool Initialized { get; set; }
        public ETachoStatus State { get; set; } = ETachoStatus.Unknown;
        public TachoSlotViewModel Slot1Model { get; } = new TachoSlotViewModel();
        public TachoSlotViewModel Slot2Model { get; } = new TachoSlotViewModel();

        public TachoViewModel(Vehicle vehicle)
        {
            // This id is the key that tachograph replies and address lookups are matched against.
            IdVehicle = vehicle.IdMeasureObject;
            VehicleName = vehicle.UniqName;
        }

        public void Update(TachoInfo info)
        {
            State = ParseState(info.State);
            // The time in the current state, e.g. 5400 s gives "1h 30min".
            CurrentStateTime = info.StateTime > 0 ? TachoSlotViewModel.FormatTime(Tools.ToMyCarTime(DateTime.UtcNow) - info.StateTime) : "";
            // The slots are updated before DriverName is chosen, because that choice reads
            // Slot1Model.
            Slot1Model.Update(info.Slot1);
            Slot2Model.Update(info.Slot2);
            // Only the first slot supplies the driver name. An empty first slot shows the no-card
            // text even when slot 2 holds a card.
            DriverName = !Slot1Model.IsEmpty ? Slot1Model.DriverName : "Brak karty kierowcy";
            Initialized = true;
        }

        public static ETachoStatus ParseState(string state)
        {
            // Case-insensitive. Null, empty or unrecognized text gives Unknown, so a new server
            // state does not throw.
            return Enum.TryParse(state, true, out ETachoStatus result) ? result : ETachoStatus.Unknown;
        }
    }

    /// <summary>
    /// Texts of one card slot for TachoStatsView: today's activity times and the EU 561/2006
    /// counters, each as "used / limit". IsEmpty means no card in the slot.
    /// </summary>
    public class TachoSlotViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsEmpty { get; private set; } = true;
        public TachoViewModel.ETachoStatus State { get; private set; } = TachoViewModel.ETachoStatus.Unknown;
        public string DriverName { get; private set; } = "";
        public string IDCard { get; private set; } = "";
        public string Act_2Weeks { get; private set; } = "";
        public string Act_45h { get; private set; } = "";
        public string Act_DayMax10h { get; private set; } = "";
        public string Act_DayMax9h { get; private set; } = "";
        public string Act_DaysInWeek { get; private set; } = "";
        public string Act_DaysOver9h { get; private set; } = "";
        public string DayTime_DriveDetails { get; private set; } = "";
        public string DayTime_ReadyDetails { get; private set; } = "";
        public string DayTime_RestDetails { get; private set; } = "";
        public string DayTime_WorkDetails { get; private set; } = "";
        public string Recommended_Rest11h { get; private set; } = "";
        public string Recommended_Rest9h { get; private set; } = "";
        public string Rest_11hToday { get; private set; } = "";
        public string Rest_2Weeks { get; private set; } = "";
        public string Rest_45min { get; private set; } = "";
        public string Rest_9hToday { get; private set; } = "";
        public string Rest_PrevWeek { get; private set; } = "";
        public string Rest_Week { get; private set; } = "";
        public string StartDay { get; private set; } = "";
        public string Work_13h { get; private set; } = "";
        public string Work_15h { get; private set; } = "";
        public string Work_6h { get; private set; } = "";
        public string Work_Weekly { get; private set; } = "";

        /// <summary>
        /// Negative input is clamped to "0h 00min". 3725 s gives "1h 02min", and hours do not wrap
        /// at 24, so 90000 s gives "25h 00min".
        /// </summary>
        public static string FormatTime(int seconds)
        {
            if (seconds < 0)
                seconds = 0;
            return $"{seconds / 3600}h {seconds % 3600 / 60:00}min";
        }

        /// <summary>
        /// Example: 30600 s against 9 h gives "8h 30min / 9h".
        /// </summary>
        static string Limit(int seconds, int limitHours)
        {
            return $"{FormatTime(seconds)} / {limitHours}h";
        }

        /// <summary>
        /// A null card empties the slot. Any update raises one PropertyChanged for all texts.
        /// </summary>
        public void Update(TachoCard card)
        {
            // With a null card, only IsEmpty and State change; the texts keep the previous card's
            // values.
            IsEmpty = card == null;
            if (card != null)
            {
                State = TachoViewModel.ParseState(card.State);
                DriverName = card.DriverName;
                IDCard = card.IDCard;
                // DayStart is in the app's own time base. Converting it to local time makes
                // StartDay and the recommended rest times read as wall-clock times.
                DateTime dayStart = Tools.FromMyCarTime(card.DayStart).ToLocalTime();
                // Seconds since the card's day began, the basis of the 13 h and 15 h spans below.
                int sinceDayStart = Tools.ToMyCarTime(DateTime.UtcNow) - card.DayStart;

                StartDay = dayStart.ToString("dd.MM HH:mm");
                DayTime_DriveDetails = FormatTime(card.DriveToday);
                DayTime_ReadyDetails = FormatTime(card.ReadyToday);
                DayTime_RestDetails = FormatTime(card.RestToday);
                DayTime_WorkDetails = FormatTime(card.WorkToday);
                Act_DayMax9h = Limit(card.DriveToday, 9);
                Act_DayMax10h = Limit(card.DriveToday, 10);
                Act_DaysOver9h = $"{card.DaysOver9h} / 2";
                Act_DaysInWeek = $"{card.DaysInWeek} / 6";
                Act_45h = Limit(card.DriveWeek, 56);
                Act_2Weeks = Limit(card.Drive2Weeks, 90);
                Rest_45min = Limit(card.DriveSinceBreak, 4) + "30min";
                Rest_9hToday = Limit(card.RestToday, 9);
                Rest_11hToday = Limit(card.RestToday, 11);
                Rest_Week = Limit(card.RestWeek, 45);
                Rest_PrevWeek = Limit(card.RestPrevWeek, 45);
                // The two-week rest is the sum of the current and the previous week.
                Rest_2Weeks = Limit(card.RestWeek + card.RestPrevWeek, 90);
                // The daily rest must start at the latest 13 h (11 h rest) or 15 h (9 h rest)
                // after the day began.
                Recommended_Rest11h = dayStart.AddHours(13).ToString("HH:mm");
                // Example: a day begun at 06:15 gives 19:15 for the 11 h rest and 21:15 here.
                Recommended_Rest9h = dayStart.AddHours(15).ToString("HH:mm");
                Work_6h = Limit(card.DriveSinceBreak + card.WorkToday, 6);
                Work_13h = Limit(sinceDayStart, 13);
                Work_15h = Limit(sinceDayStart, 15);
                Work_Weekly = Limit(card.WorkWeek + card.DriveWeek, 60);
            }
            else
            {
                State = TachoViewModel.ETachoStatus.NoData;
            }
            // The empty name is the INotifyPropertyChanged convention for "all properties". It is
            // raised for a null card too, so a view can clear itself from IsEmpty.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(""));
        }
    }

    /// <summary>
    /// The vehicles that have a tachograph, known from the cache at once; Start fetches their
    /// tachograph data. TachoVehicles is one list for the model's lifetime, filled in place, so an
    /// adapter may keep it.
    /// </summary>
    public class TachoListViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public IList<TachoViewModel> TachoVehicles { get; } = new List<TachoViewModel>();

        public bool AnyTachoVehicles => TachoVehicles.Count > 0;

        public TachoListViewModel()
        {
            // Reads the cache synchronously and only here, so vehicles added to the cache later
            // are not in the list.
            foreach (var vehicle in CacheMgr.GetVehicles().Vehicles.Where(v => v.HasTacho))
                TachoVehicles.Add(new TachoViewModel(vehicle));
        }

        /// <summary>
        /// True when the reply came and was applied; a timeout or an error code gives false.
        /// </summary>
        public Task<bool> Start()
        {
            // The TaskCompletionSource turns the callback into a Task. TrySetResult lets a
            // repeated callback pass without throwing, and the first result stays.
            var result = new TaskCompletionSource<bool>();
            CacheMgr.GetTachoAsync(TachoVehicles.Select(v => v.IdVehicle).ToList(), request =>
            {
                var cRequest = (CacheRequest)request;
                // A failure leaves every TachoViewModel as it was, so Initialized stays false for
                // vehicles that never got a reply.
                if (request.RequestResult == ReqResult.Timeout || request.ResultCode != ResultCodes.Ok)
                {
                    result.TrySetResult(false);
                    return;
                }
                foreach (var info in (List<TachoInfo>)cRequest.RequestReply)
                    TachoVehicles.FirstOrDefault(v => v.IdVehicle == info.IdVehicle)?.Update(info);
                // The list object itself never changes; the event only tells bindings to reread
                // its items.
                OnPropertyChanged(nameof(TachoVehicles));
                result.TrySetResult(true);
            });
            return result.Task;
        }

        public void UpdateAdresses(Dictionary<int, string> adresses)
        {
            foreach (var vehicle in TachoVehicles)
            {
                // Vehicles missing from the dictionary keep their previous address.
                if (adresses.TryGetValue(vehicle.IdVehicle, out string address))
                    vehicle.Address = address;
            }
            OnPropertyChanged(nameof(TachoVehicles));
        }

        void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
