/*
 * Holds a user's profile fields as a bindable object whose attributes give a data form its
 * prompts, editor types and length limits. Every setter goes through SetProperty, so bound views
 * are notified only when a value actually changes. ID and UserID carry no attributes, while each
 * of the other text fields has a length cap with a localized error message.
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

namespace MyCar.Models
{
    public class UserInfoModel : BindableBase
    {
        string _id;
        public string ID
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        /// <summary>
        /// Full name is limited to 30 characters, and exceeding that reports the MinLenStr message.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(30, ErrorMessageResourceName = nameof(AppResources.MinLenStr), ErrorMessageResourceType = typeof(AppResources))]
        [Display(Prompt = "Full Name")]


        public string FullName
        {
            get { return _fullName; }
            set { SetProperty(ref _fullName, value); }
        }


        string _fullName;

        /// <summary>
        /// Address allows up to 50 characters, the widest limit in this class.
        /// </summary>
        [Display(Prompt = "Address")]
        [DataType(DataType.Text)]
        [StringLength(50, ErrorMessageResourceName =nameof( AppResources.MinLenStr), ErrorMessageResourceType= typeof(AppResources))]
        

        public string Address
        {
            get { return _address; }
            set { SetProperty(ref _address, value); }
        }


        string _address;

        /// <summary>
        /// Phone is capped at 15 characters and, unlike the other text fields, reports the MinLen
        /// message instead of MinLenStr.
        /// </summary>
        [StringLength(15, ErrorMessageResourceName = nameof(AppResources.MinLen), ErrorMessageResourceType = typeof(AppResources))]

        [Display(Prompt = "Phone Number")]
        [DataType(DataType.PhoneNumber)]

        public string Phone
        {
            get { return _phone; }
            set { SetProperty(ref _phone, value); }
        }


        string _phone;
        [DataType(DataType.Text)]
       
        [StringLength(30, ErrorMessageResourceName = nameof(AppResources.MinLenStr), ErrorMessageResourceType = typeof(AppResources))]
        [Display(Prompt = "Country")]
        public string Country
        {
            get { return _country; }
            set { SetProperty(ref _country, value); }
        }

        string _country;
        [DataType(DataType.Text)]
        [StringLength(30, ErrorMessageResourceName = nameof(AppResources.MinLenStr), ErrorMessageResourceType = typeof(AppResources))]
        [Display(Prompt = "City")]
        public string City
        {
            get { return _city; }
            set { SetProperty(ref _city, value); }
        }

        string _city;


        /// <summary>
        /// UserID is kept apart from ID; both are plain strings with no validation.
        /// </summary>
        string _userID;
        public string UserID
        {
            get { return _userID; }
            set { SetProperty(ref _userID, value); }
        }

    }
}
