/*
 * Recomputes a result text from a numeric Amount and a chosen Type each time either property is
 * set, and appends the DripLeter resource text. Type 1 divides 2000 by the amount, Type 2
 * multiplies it by 20 and Type 3 multiplies it by 8.5. The figure is formatted with at most two
 * decimals.
 */
using MyCar.Languages;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using System;
using Xamarin.Auth;
using Xamarin.Forms;

namespace MyCar.ViewModels
{
    public class CalcPageViewModel : ViewModelBase
    {
        #region Fields

        private string _amount;
        private int _type;
        private string _result;//------אופן חישוב

        #endregion

        #region Properties

        public string Amount
        {
            get { return _amount; }

            set
            {
                SetProperty(ref _amount, value);

                // Setting either input reruns the calculation at once, so Result follows the
                // latest values without a separate command.
                ExecuteCalculateAvg();
            }
        }

        public int Type
        {
            get { return _type; }

            set
            {
                SetProperty(ref _type, value);
                ExecuteCalculateAvg();
            }
        }

        public string Result
        {
            get { return _result; }

            set { SetProperty(ref _result, value); }
        }
        #endregion

        #region Constructor

        public CalcPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            Title = AppResources.CalcPage;
            Result = "";
        }
        #endregion

        #region Methods
        /// <summary>
        /// A non-numeric Amount yields "0" plus the unit text. A numeric Amount with a Type other
        /// than 1, 2 or 3 leaves Result as it was.
        /// </summary>
        private void ExecuteCalculateAvg() 
        {
            if(Globals.IsNumeric(Amount))//--בודק האם הגזולין תקין
            {
                if (Type == 1)
                {
                    // Example: Amount "80" gives 2000 / 80 = 25, shown as "25". Amount "3" gives
                    // 666.666…, shown as "666.67".
                    Result = (2000 / Convert.ToDouble(Amount)).ToString("0.##") + " " + AppResources.DripLeter;
                    return;
                }
                else if (Type == 2)
                {
                    Result = (Convert.ToDouble(Amount) * 20).ToString("0.##") + " " + AppResources.DripLeter; ;
                    return;
                }
                else if (Type == 3)
                {
                    Result = (Convert.ToDouble(Amount) * 8.5).ToString("0.##") + " " + AppResources.DripLeter;
                    return;
                }
            }
            else
            {
                Result = "0" + " " + AppResources.DripLeter;
            }
        }
        #endregion
    }
}
