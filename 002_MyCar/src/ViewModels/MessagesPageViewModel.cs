/*
 * Shows a reminder's name and note, received as navigation parameters, and closes itself when OK
 * is pressed. MainViewModel.ShowNotifications sends the two parameters.
 */
using Prism.Commands;
using Prism.Navigation;
using System;
using Xamarin.Forms;

namespace MyCar.ViewModels
{
    public class MessagesPageViewModel : ViewModelBase
    {
        #region Fields 
        string _message;
        private string _name;
        DelegateCommand _OkCommand;
        #endregion

        #region properties
        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message , value); }
        }
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }
        #endregion
        #region Commands

        public DelegateCommand OkCommand => _OkCommand ?? (_OkCommand = new DelegateCommand(ExecuteOkCommand));

        private async void ExecuteOkCommand()
        {
           // Goes back one step, closing this message page.
           await NavigationService.GoBackAsync();
        }

        #endregion


        public MessagesPageViewModel(INavigationService navigationService)
            :base(navigationService)
        {
           
        }

        public override void OnNavigatedTo(NavigationParameters parameters)
        {
            // Both keys are required; if either is missing, Message and Name keep their earlier
            // values.
            if(parameters.ContainsKey("message") && parameters.ContainsKey("name"))
            {
                Message = parameters["message"].ToString();
                Name = parameters["name"].ToString();
            }
        }
    }
}
