/*
 * Tells the user whether a car needs the check named by the ChkTec resources, based on its model
 * year and the last character of its plate. The age is the current year minus YearCar. Up to 5
 * years shows Notec and over 10 years shows Tec. In between, the parity of the plate's last
 * character is compared with the parity of the current year. Invalid input shows a generic alert
 * instead.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using MyCar.Languages;
using Prism.Commands;
using Prism.Navigation;

namespace MyCar.ViewModels
{
	public class CheckLicenseViewModel : ViewModelBase
	{
        #region Variables
        private string _yearCar;
        private string _plat;
        private string _result;
        private DelegateCommand _CheckLic;
        #endregion

        #region Properties
        public string YearCar

        {
            get { return _yearCar; }

            set
            {
                SetProperty(ref _yearCar, value);
            }
        }
        public string Plat

        {
            get { return _plat; }

            set
            {
                SetProperty(ref _plat, value);
            }
        }
        public string Result
        {
            get { return _result; }

            set
            {
                SetProperty(ref _result, value);
            }
        }

        #endregion

        #region Constructor
        public CheckLicenseViewModel(INavigationService navigationService)
			: base(navigationService)
		{
            Title = AppResources.ChkTec;
            Result = "";
        }
        #endregion

        #region Command comments
        public DelegateCommand CheckLic
        {
            get
            {
                return _CheckLic ?? (_CheckLic = new DelegateCommand(ExecuteCheckLic));
            }
        }
        #endregion

        #region Methods



         /// <summary>
         /// Example of the middle band: a car made 7 years ago, in an even current year, with a
         /// plate ending in '7' gets Tec, since the parities differ.
         /// </summary>
         private async void ExecuteCheckLic()
        {
            
                // YearCar is checked with Globals.IsYear before the Convert.ToInt32 calls below
                // rely on it.
                if (!Globals.IsYear(YearCar))
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.AlertMsg, AppResources.Alert);
                    return;
                }



                if ((DateTime.Now.Year - Convert.ToInt32(YearCar)) <= 5)
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.Notec, AppResources.ChkTec);
                }

                else if ((DateTime.Now.Year - Convert.ToInt32(YearCar)) > 10)
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.Tec, AppResources.ChkTec);
                }
                else
                {
                    // Plat is only needed, and only checked, in the 6-to-10-year band. It must be
                    // non-empty and its last character must be numeric.
                    if(string.IsNullOrEmpty(Plat))
                    {
                        await UserDialogs.Instance.AlertAsync(AppResources.AlertMsg, AppResources.Alert);
                        return;
                    }

                    int yearModCar = Convert.ToInt32(DateTime.Now.Year) % 2;
                    if (!Globals.IsNumeric(Plat.LastOrDefault()))
                    {
                        await UserDialogs.Instance.AlertAsync(AppResources.AlertMsg, AppResources.Alert);
                        return;
                    }
                    // Convert.ToInt32 on a char gives its character code, not the digit value. For
                    // '0' to '9' the codes 48 to 57 keep the digit's parity, so '7' (55) is odd
                    // like 7.
                    int yearModPlat  = Convert.ToInt32(Plat.LastOrDefault()) % 2;
                    // Matching parity between the current year and the plate's last character
                    // shows Notec; differing parity shows Tec.
                    if (yearModCar == yearModPlat)
                    {
                        await UserDialogs.Instance.AlertAsync(AppResources.Notec, AppResources.ChkTec);
                    }
                    else
                    {
                        await UserDialogs.Instance.AlertAsync(AppResources.Tec, AppResources.ChkTec);
                    }
                }
            }
        #endregion
    }
}
