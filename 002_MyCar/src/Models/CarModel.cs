/*
 * Bindable car record edited through a Syncfusion data form. Every setter goes through SetProperty
 * so bound views get change notices, and the attributes decide which fields the form generates,
 * their prompts and their length checks. CarImage is left out of JSON; when no image is set it
 * falls back to a logo URL that ImageURL builds from Brand, and the Brand setter raises a change
 * for CarImage so that fallback refreshes.
 */
using System;
using MyCar.Languages;
using Prism.Mvvm;
using Syncfusion.XForms.DataForm;
using Newtonsoft.Json;
using Xamarin.Forms.Internals;

namespace MyCar.Models
{
    [Preserve(AllMembers = true)]
    public class CarModel : BindableBase
    {
        /// <summary>
        /// ID and UserID carry Display(AutoGenerateField = false), so the form never shows them,
        /// but they are still serialized.
        /// </summary>
        private string _id;        
        [Display(AutoGenerateField = false)]
        public string ID { get => _id; set => SetProperty(ref _id, value); }

        private string _name;
        /// <summary>
        /// The form validates at most 30 characters and shows the AppResources "MinLenStr" text on
        /// failure.
        /// </summary>
        [StringLength(30, ErrorMessageResourceName = "MinLenStr", ErrorMessageResourceType = typeof(AppResources))]
        [Display(Prompt = "Name")]
        public string Name { get => _name; set => SetProperty(ref _name, value); }

        private string _barnd;
        [Display(Prompt = "Brand")]
        public string Brand
        {
            get => _barnd;
            set
            {
                SetProperty(ref _barnd, value);
                // Bound images re-read CarImage, which falls back to the logo URL derived from
                // the new brand.
                RaisePropertyChanged(nameof(CarImage));
            }
        }

        private string _model;
        [Display(Prompt = "Model")]
        public string Model { get => _model; set => SetProperty(ref _model, value); }

        private string _engine;
        [StringLength(30, ErrorMessageResourceName = "MinLenStr", ErrorMessageResourceType = typeof(AppResources))]
        [Display(Prompt = "Engine")]
        public string Engine { get => _engine; set => SetProperty(ref _engine, value); }

        private string _color;
        [Display(Prompt = "Color")]
        public string Color { get => _color; set => SetProperty(ref _color, value); }

        private string _userID;
        [Display(AutoGenerateField = false)]
        public string UserID { get => _userID; set => SetProperty(ref _userID, value); }

        private string _image;
        [JsonIgnore]
        [Display(AutoGenerateField = false)]
        public string CarImage { get => _image ?? (Brand == null ? null : ImageURL(Brand)); set => SetProperty(ref _image, value); }
        /// <summary>
        /// The brand must not be null, because Replace is called on it. CarImage checks this before
        /// calling.
        /// </summary>
        public string ImageURL(string brand)
        {
            // Spaces become hyphens, so "Land Rover" becomes "Land-Rover-logo.png", which is then
            // appended to Globals.LOGO_URL.
            string url = brand.Replace(' ', '-') + "-logo.png";
            url = Globals.LOGO_URL + url;
            return url;
        }
    }
}
