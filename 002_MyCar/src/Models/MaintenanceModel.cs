/*
 * Holds one maintenance record as a bindable object whose attributes give a data form its prompts,
 * editor types and validation limits. The Distance, Odometer and Cost setters rewrite numeric
 * input of at most 10 characters through a double conversion and store anything else unchanged.
 * Setting Item, Odometer or Cost also assigns an empty string to StrItem, StrOdometer or Price.
 * Those setters only raise change notifications, while the getters rebuild the label text from the
 * current values on every read. The three labels are marked JsonIgnore, so serialized records
 * carry only the raw fields.
 */
using Newtonsoft.Json;
using MyCar.Helpers;
using MyCar.Languages;
using MyCar.ViewModels;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Syncfusion.XForms.DataForm;
using Syncfusion.XForms.DataForm.Editors;
using System;

namespace MyCar.Models
{
    public class MaintenanceModel : BindableBase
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
        /// Item must be non-empty, and the failure message comes from the Require entry of
        /// AppResources.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = nameof(AppResources.Require), ErrorMessageResourceType = typeof(AppResources))]
        [DataType(DataType.Text)]
        [Display(Prompt = "Item")]
        public string Item
        {
            get { return _item; }
            set
            {
                  SetProperty(ref _item, value); 

                 // StrItem's getter recomputes its text from Item, so assigning an empty string
                 // here only raises PropertyChanged for the label. The getter overwrites the
                 // stored field on the next read.
                 StrItem="";
            }
        }

        string _item;

        /// <summary>
        /// Distance is a string, so the Range check applies to its numeric reading, while
        /// StringLength caps the text at 9 characters.
        /// </summary>
        [Range(0.000, 9999999999, ErrorMessageResourceName = nameof(AppResources.Msg2), ErrorMessageResourceType = typeof(AppResources))]
        [Display(Prompt = "Distance")]
        [StringLength(9, ErrorMessageResourceName = nameof(AppResources.MinLen), ErrorMessageResourceType = typeof(AppResources))]
        public string Distance
        {
            get { return _Distance; }
            set {
                // Example: a numeric "012.50" is stored as "12.5". Text that IsNumeric rejects, or
                // that is longer than 10 characters, goes to the else branch and is kept as typed.
                if (Globals.IsNumeric(value) && value.Length <= 10)
                {
                    SetProperty(ref _Distance, Convert.ToDouble(value).ToString());
                }
                else
                {
                    SetProperty(ref _Distance, value);
                }}
        }


        string _Distance;


        [Range(0.000, 9999999999, ErrorMessageResourceName = nameof(AppResources.Msg2), ErrorMessageResourceType = typeof(AppResources))]
        [Display(Prompt = "Odometer")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = nameof(AppResources.Require), ErrorMessageResourceType = typeof(AppResources))]
        [StringLength(9, ErrorMessageResourceName = nameof(AppResources.MinLen), ErrorMessageResourceType = typeof(AppResources))]
        public string Odometer
        {
            get { return _odometer; }
            set {
                if (Globals.IsNumeric(value) && value.Length <= 10)
                {
                    // The odometer is kept as a whole number: "1234.9" converts to 1234.9,
                    // truncates to 1234 and is stored as "1234".
                    SetProperty(ref _odometer, Convert.ToInt64(Math.Truncate(Convert.ToDouble(value))).ToString());
                }
                else
                {
                    SetProperty(ref _odometer, value);
                }
                 // Raises a change notification for StrOdometer after every set, numeric or not.
                 StrOdometer=""; }
        }


        string _odometer;


        [Range(0.000, 9999999999, ErrorMessageResourceName = nameof(AppResources.Msg2), ErrorMessageResourceType = typeof(AppResources))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = nameof(AppResources.Require), ErrorMessageResourceType = typeof(AppResources))]
        [Display(Prompt = "Cost")]
        [StringLength(9, ErrorMessageResourceName = nameof(AppResources.MinLen), ErrorMessageResourceType = typeof(AppResources))]
        public string Cost
        {
            get { return _cost; }
            set
            {
                if (Globals.IsNumeric(value) && value.Length <= 10)
                {
                    SetProperty(ref _cost, Convert.ToDouble(value).ToString());
                }
                else
                {
                    SetProperty(ref _cost, value);
                }
                // Price formats Cost, so this assignment refreshes the displayed amount.
                Price="";
            }
        }
        string _cost;


        [Display(Prompt = "ServicePlace")]
        [StringLength(30, ErrorMessageResourceName = nameof(AppResources.MinLenStr), ErrorMessageResourceType = typeof(AppResources))]
        public string ServicePlace
        {
            get { return _servicePlace; }
            set { SetProperty(ref _servicePlace, value); }
        }

        string _servicePlace;

        [Display(Prompt = "Date")]
        public DateTime Date
        {
            // Returns only the date part; the time the setter received stays in the field.
            get { return _date.Date; }
            set { SetProperty(ref _date, value); }
        }

        DateTime _date;

        [DataType(DataType.MultilineText)]
        [Display(Prompt = "Note")]
        public string Note
        {
            get { return _note; }
            set { SetProperty(ref _note, value); }
        }

        string _note;

        [Display(AutoGenerateField =false)]
        [JsonIgnore]
        public string StrOdometer
        {
            get { 

                // Converts Odometer again (0 when it is null or not numeric); the setter value is
                // ignored.
                _strOdometer=AppResources.Odometer+": "+Convert.ToInt64(Globals.IsNumeric(Odometer) ? Convert.ToDouble(Odometer) : 0).ToString();
                return _strOdometer;
            }
            set { SetProperty(ref _strOdometer, value); }
        }

        string _strOdometer;
        [JsonIgnore]

        [Display(AutoGenerateField = false)]
        public string Price
        {
            get {
                // Recomputed from Cost on every read. "12.5" shows as the Amount label, a colon
                // and "12.50", and a Cost that IsNumeric rejects shows "0.00".
                _price = AppResources.Amount + ": " + (Globals.IsNumeric(Cost) ? Convert.ToDouble(Cost) : 0).ToString("0.00");
                return _price; }
            set
                
              
            { SetProperty(ref _price, value); }
        }

        string _price;



        [JsonIgnore]

        [Display(AutoGenerateField = false)]
        public string StrItem
        {
            // A null Item leaves the text as the Item label followed by ": " with nothing after
            // it.
            get

            {_strItem = AppResources.Item + ": " + Item?.ToString();
                return _strItem; }
            set

                
              
            { SetProperty(ref _strItem, value); }
        }
        string _strItem;
    }
}
