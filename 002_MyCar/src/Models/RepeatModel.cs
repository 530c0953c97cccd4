/*
 * Holds one repeat entry as a bindable object for a data form. The type is stored as an ID in
 * RepeatType and shown through RepeatTypeStr, which maps between IDs and display text using the
 * shared ApplicationData.Instance.RepreatType list. The active state is stored as the text "True"
 * or "False" in IsRepeat and mirrored as a bool by IsRepeatBool, so the form can bind a switch
 * while the stored value stays a string.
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
    public class RepeatModel : BindableBase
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

        [Display(Prompt = "Repeat Name")]
        [StringLength(30, ErrorMessageResourceName = nameof(AppResources.MinLenStr), ErrorMessageResourceType = typeof(AppResources))]
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        string _name;


       
        [Display(Prompt = "Repeat Type")]
        public string RepeatType
        {
            get { return _repeatType; }
            set { SetProperty(ref _repeatType, value); }
        }

        string _repeatType;

        [JsonIgnore]
        [Display(Prompt = "Repeat Type")]
        public string RepeatTypeStr
        {
            get {
                // The display text is looked up once and cached. Later changes to RepeatType, or
                // to Settings.Lang, do not refresh it unless the setter runs.
                if (_repeatTypeStr==null && !String.IsNullOrEmpty(RepeatType))
                {
                    _repeatTypeStr =
                    ApplicationData.Instance.RepreatType.Find(delegate (TypeModel x) { return x.ID == RepeatType; }).Str;
                }
                
                return _repeatTypeStr; }
            set {  SetProperty(ref _repeatTypeStr, value);


                // Maps the chosen text back to its ID. The value must equal the Str of some list
                // entry, since Find returns null when none matches.
                RepeatType= ApplicationData.Instance.RepreatType.Find(delegate (TypeModel x) { return x.Str == value; }).ID;
            }
        }

        string _repeatTypeStr;
        [Display(Prompt = "Active")]
        public string IsRepeat
        {
            get { return _isRepeat; }
            set { SetProperty(ref _isRepeat, value); }
        }

        string _isRepeat;


        [Display(Prompt = "Date")]
        [DataType(DataType.Date)]
        public DateTime Date
        {
            // Returns only the date part, while Time below keeps its full value.
            get { return _date.Date; }
            set { SetProperty(ref _date, value); }
        }

        DateTime _date;


        [Display(Prompt = "Time")]
        [DataType(DataType.Time)]
        public DateTime Time
        {
            get { return _time; }
            set { SetProperty(ref _time, value); }
        }

        DateTime _time;


     
        [Display(Prompt = "Note")]
        [DataType(DataType.MultilineText)]
        public string Note
        {
            get { return _note; }
            set { SetProperty(ref _note, value); }
        }

        string _note;


       
        [Display(Prompt = "Active")]
        public bool IsRepeatBool
        {
            get { 
                
                // Any non-empty IsRepeat other than "True" reads as false. An empty or null
                // IsRepeat falls back to the last stored bool.
                if (!String.IsNullOrEmpty(IsRepeat)) { _isRepeatBool = ((IsRepeat=="True")?true:false);}

                return _isRepeatBool; }
            set {
       
                // Writes the string form first so that IsRepeat, the stored value, stays in step
                // with the bool.
                if(value ==true) { IsRepeat = "True"; } else { IsRepeat = "False"; }
                SetProperty(ref _isRepeatBool, value); }
        }

        bool _isRepeatBool;

    }
}
