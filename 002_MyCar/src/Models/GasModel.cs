/*
 * Bindable fuel-fill record edited in a data form. Numeric text fields re-render their input when
 * it parses. The Amount and Odometer setters also clear the Price and OdometerVal labels, whose
 * getters rebuild labelled text from the current values. GasTypeStr converts between the stored
 * type ID and its display text through ApplicationData.Instance.GasTypes. The properties marked
 * JsonIgnore exist only for display and are not serialized.
 */
using System;
using Newtonsoft.Json;
using Prism.Mvvm;
using Syncfusion.XForms.DataForm;
using MyCar.Languages;

namespace MyCar.Models
{
    public class GasModel : BindableBase
    {
        private string _id;
        public string ID
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        private string _carID;
        public string CarID
        {
            get => _carID;
            set => SetProperty(ref _carID, value);
        }        

        /// <summary>
        /// Holds the ID of an entry in ApplicationData.Instance.GasTypes. This ID, not its display
        /// text, is what gets serialized.
        /// </summary>
        private string _gasType;
        public string GasType
        {
            get => _gasType;
            set => SetProperty(ref _gasType, value);
        }

        private string _gasTypeStr;
        [Display(Prompt = "Gas Type")]
        [JsonIgnore]
        public string GasTypeStr
        {
            get
            {
                // The lookup runs only on the first read with a non-empty GasType. The result is
                // cached in _gasTypeStr and returned on later reads until the setter replaces it.
                if (_gasTypeStr == null && !string.IsNullOrEmpty(GasType))
                {
                    _gasTypeStr = ApplicationData.Instance.GasTypes.Find(x => x.ID == GasType).Str;
                }
                return _gasTypeStr;
            }

            set
            { 
                SetProperty(ref _gasTypeStr, value);
                // The reverse lookup finds the entry whose Str equals the chosen text and stores
                // its ID in GasType, which is what reaches JSON.
                GasType = ApplicationData.Instance.GasTypes.Find(x => x.Str == value).ID;
            }
        }

        private string _gasTypeOther;
        [StringLength(30, ErrorMessageResourceName = "MinLenStr", ErrorMessageResourceType = typeof(AppResources))]
        [Display(Prompt = "Gas Type Other")]
        public string GasTypeOther
        {
            get => _gasTypeOther;
            set => SetProperty(ref _gasTypeOther, value);
        }

        private string _amount;
        [Display(Prompt = "Amount")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Require", ErrorMessageResourceType = typeof(AppResources))]
        [StringLength(9, ErrorMessageResourceName = "MinLen", ErrorMessageResourceType = typeof(AppResources))]
        [Range(0, 9999999999d, ErrorMessageResourceName = "Msg2", ErrorMessageResourceType = typeof(AppResources))]
        public string Amount
        {
            get => _amount;
            set
            {
                // Numeric text of at most 10 characters is parsed and re-rendered. With a '.'
                // decimal separator, "05.50" becomes 5.5 and is stored as "5.5". Any other text is
                // stored as typed, so the form's attributes validate the raw input.
                if (Globals.IsNumeric(value) && value.Length <= 10)
                {
                    SetProperty(ref _amount, Convert.ToDouble(value).ToString());
                }
                else
                {
                    SetProperty(ref _amount, value);
                }
                // Assigning "" raises PropertyChanged for Price. Bound labels then re-read its
                // getter, which rebuilds the text from the new Amount, so the empty value never
                // shows.
                Price = "";
            }
        }

        private string _pricePerLiter;
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Require", ErrorMessageResourceType = typeof(AppResources))]
        [Display(Prompt = "Price Per Liter")]
        [StringLength(9, ErrorMessageResourceName = "MinLen", ErrorMessageResourceType = typeof(AppResources))]
        [Range(0, 9999999999d)]
        public string PricePerLiter
        {
            get => _pricePerLiter;
            set
            {
                if (Globals.IsNumeric(value) && value.Length <= 10)
                {
                    // The same normalization as Amount, except that no display label depends on
                    // this value, so nothing is cleared.
                    SetProperty(ref _pricePerLiter, Convert.ToDouble(value).ToString());
                }
                else
                    SetProperty(ref _pricePerLiter, value);
            }
        }

        private string _odometer;
        [StringLength(9, ErrorMessageResourceName = "MinLen", ErrorMessageResourceType = typeof(AppResources))]
        [Range(0, 9999999999d, ErrorMessageResourceName = "Msg2", ErrorMessageResourceType = typeof(AppResources))]
        [Display(Prompt = "Odometer")]
        public string Odometer
        {
            get => _odometer;
            set
            {
                if (Globals.IsNumeric(value) && value.Length <= 10)
                {
                    // The fraction is dropped, not rounded. "12345.9" parses to 12345.9, truncates
                    // to 12345 and is stored as "12345". A 10-character value such as 9999999999
                    // still fits in Int64.
                    SetProperty(ref _odometer, Convert.ToInt64(Math.Truncate(Convert.ToDouble(value))).ToString());
                }
                else
                {
                    SetProperty(ref _odometer, value);
                }
                // As with Price, clearing OdometerVal raises a notice so bound labels rebuild it
                // from the new Odometer.
                OdometerVal = "";
            }
        }

        private string _station;
        [Display(Prompt = "Station")]
        [StringLength(30, ErrorMessageResourceName = "MinLenStr", ErrorMessageResourceType = typeof(AppResources))]
        public string Station
        {
            get => _station;
            set => SetProperty(ref _station, value);
        }

        private DateTime _date;
        [Display(Prompt = "Date")]
        public DateTime Date
        {
            // The getter strips the time of day, so readers and JSON serialization see midnight of
            // the stored day even if a time was set.
            get => _date.Date;
            set => SetProperty(ref _date, value);
        }

        private string _note;
        [Display(Prompt = "Note")]
        [DataType(DataType.MultilineText)]
        public string Note
        {
            get => _note;
            set => SetProperty(ref _note, value);
        }

        private string _price;
        [Display(AutoGenerateField = false)]
        [JsonIgnore]
        public string Price
        {
            get 
            { 
                // This is recomputed on every read, with two decimals, for example "Amount: 5.50".
                // A non-numeric or null Amount gives 0.00.
                _price = AppResources.Amount + ": " + string.Format("{0:0.00}", Globals.IsNumeric(Amount) ? Convert.ToDouble(Amount) : 0); 
                return _price; 
            }
            set => SetProperty(ref _price, value);
        }

        private string _odometerVal;
        [Display(AutoGenerateField = false)]
        [JsonIgnore]
        public string OdometerVal
        {
            get
            {
                // An empty odometer gives an empty label instead of "Odometer: 0". A non-empty,
                // non-numeric value is shown as 0.
                if (String.IsNullOrEmpty(Odometer))
                    return "";
                var odo = Globals.IsNumeric(Odometer) ? Odometer : "0";
                _odometerVal = AppResources.Odometer + ": " + odo;
                return _odometerVal;
            }
            set => SetProperty(ref _odometerVal, value);
        }
    }
}
