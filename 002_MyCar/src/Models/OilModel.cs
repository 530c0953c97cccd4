/*
 * Holds one oil-change record as a bindable object whose attributes set a data form's prompts,
 * editors and validation limits. The Amount, Odometer and Distance setters normalize numeric input
 * of at most 10 characters through a double conversion and store other text as typed. Setting
 * Amount or Odometer also assigns an empty string to Price or StrOdometer, which only triggers
 * change notifications. Both getters rebuild their text from the current Amount or Odometer on
 * each read. OilFilter and AirFilter are plain flags, and the two labels are excluded from JSON.
 */
using MyCar.Helpers;
using MyCar.Languages;
using MyCar.ViewModels;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Syncfusion.XForms.DataForm;
using Syncfusion.XForms.DataForm.Editors;
using System;

namespace MyCar.Models
{
    public class OilModel : BindableBase
    {
        string _id;
        public string ID
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        string _carID;
        public string CarID
        {
            get
            {
                return _carID;
            }

            set
            {
                SetProperty(ref _carID, value);
            }
        }


        /// <summary>
        /// Amount is required, at most 9 characters long, and must fall in the 0 to 9999999999
        /// range. Each failure uses its own AppResources message.
        /// </summary>
        [Display(Prompt = "Amount")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = nameof(AppResources.Require), ErrorMessageResourceType = typeof(AppResources))]
        [StringLength(9, ErrorMessageResourceName = nameof(AppResources.MinLen), ErrorMessageResourceType = typeof(AppResources))]
        [Range(0.000, 9999999999, ErrorMessageResourceName = nameof(AppResources.Msg2), ErrorMessageResourceType = typeof(AppResources))]
        public string Amount
        {
            get { return _amount; }
            set {


                // Example: a numeric "20.0" is stored as "20". Rejected or over-long text is kept
                // unchanged.
                if (Globals.IsNumeric(value)&&value.Length <= 10)
                {
                
                    SetProperty(ref _amount, Convert.ToDouble(value).ToString());
                }
                else
                {
                    SetProperty(ref _amount, value);
                }
                // Price is computed from Amount, so this assignment refreshes the shown amount.
                Price="";
            }
        }

        string _amount;



        [Range(0.00, 9999999999, ErrorMessageResourceName = nameof(AppResources.Msg2), ErrorMessageResourceType = typeof(AppResources))]
        [Display(Prompt = "Odometer")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = nameof(AppResources.Require), ErrorMessageResourceType = typeof(AppResources))]
        [StringLength(9, ErrorMessageResourceName = nameof(AppResources.MinLen), ErrorMessageResourceType = typeof(AppResources))]
        public string Odometer
        {
            get { return _odometer; }
            set {


              


                if (Globals.IsNumeric(value) && value.Length <= 10)
                {

                    // Truncates toward zero before storing, so "15000.7" is saved as "15000".
                    SetProperty(ref _odometer, Convert.ToInt64(Math.Truncate(Convert.ToDouble(value))).ToString());
                }
                else
                {
                    SetProperty(ref _odometer, value);
                }
                // Notifies StrOdometer on every set so that the label re-reads Odometer.
                StrOdometer=""; }
        }

        string _odometer;
        /// <summary>
        /// Distance here is required, and its setter refreshes no label, unlike the Amount and
        /// Odometer setters.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = nameof(AppResources.Require), ErrorMessageResourceType = typeof(AppResources))]
        [StringLength(9, ErrorMessageResourceName = nameof(AppResources.MinLen), ErrorMessageResourceType = typeof(AppResources))]
        [Display(Prompt = "Distance")]
        [Range(0.000, 9999999999, ErrorMessageResourceName = nameof(AppResources.Msg2), ErrorMessageResourceType = typeof(AppResources))]
        public string Distance
        {
            get {  return _distance; }
            set {


                // Same normalization as Amount: "350.50" is stored as "350.5".
                if (Globals.IsNumeric(value)&&value.Length <= 10)
                {
                    SetProperty(ref _distance, Convert.ToDouble(value).ToString());
                }
                else
                {
                    SetProperty(ref _distance, value);
                }
            }
        }

        string _distance;
        /// <summary>
        /// The range attribute receives 2010 and 2100 as its year bounds and a fixed error message
        /// rather than an AppResources entry.
        /// </summary>
        [Display(Prompt = "Date")]
        [DateRangeAttribute(ErrorMessage = "التاريخ غير صالح", MinYear = 2010, MaxYear = 2100)]
        public DateTime Date
        {
            // Strips the time of day on read; the field keeps whatever value the setter received.
            get { return _date.Date; }
            set { SetProperty(ref _date, value); }
        }

        DateTime _date;
        [Display(Prompt = "Note")]
        [DataType(DataType.MultilineText)]
        public string Note
        {
            get { return _note; }
            set { SetProperty(ref _note, value); }
        }

        string _note;
        [Display(Prompt = "OilFilter")]
        public bool OilFilter
        {
            get { return _OilFilter; }
            set { SetProperty(ref _OilFilter, value); }
        }

        bool _OilFilter;

        [Display(Prompt = "AirFilter")]
        public bool AirFilter
        {
            get { return _AirFilter; }
            set { SetProperty(ref _AirFilter, value); }
        }

        bool _AirFilter;

       
        /// <summary>
        /// ServicePlace and Brand share a 30-character limit, reported through the MinLen message.
        /// </summary>
        [Display(Prompt = "ServicePlace")]
        [StringLength(30, ErrorMessageResourceName = nameof(AppResources.MinLen), ErrorMessageResourceType = typeof(AppResources))]
        public string ServicePlace
        {
            get { return _servicePlace; }
            set { SetProperty(ref _servicePlace, value); }
        }

        string _servicePlace;

        [Display(Prompt = "Brand")]
        [StringLength(30, ErrorMessageResourceName = nameof(AppResources.MinLen), ErrorMessageResourceType = typeof(AppResources))]
        public string Brand
        {
            get { return _brand; }
            set { SetProperty(ref _brand, value); }
        }

        string _brand;


        [JsonIgnore]
        [Display(AutoGenerateField = false)]

        public string StrOdometer
        {
            get
            {

                // A null or non-numeric Odometer shows as 0.
                _strOdometer = AppResources.Odometer + ": " + Convert.ToInt64(Globals.IsNumeric(Odometer) ? Convert.ToDouble(Odometer) : 0).ToString();
                return _strOdometer;
            }
            set { SetProperty(ref _strOdometer, value); }
        }

        string _strOdometer;
        [Display(AutoGenerateField = false)]
        [JsonIgnore]
        public string Price
        {
            get { 
            
                // Always formatted with two decimals. An Amount of "20" reads as the Amount label,
                // a colon and "20.00", and an Amount that IsNumeric rejects gives "0.00".
                _price = AppResources.Amount + ": " + (Globals.IsNumeric(Amount) ? Convert.ToDouble(Amount) : 0).ToString("0.00");
                return _price; }
            set
            { SetProperty(ref _price, value); }
        }

        string _price;

    }
}
