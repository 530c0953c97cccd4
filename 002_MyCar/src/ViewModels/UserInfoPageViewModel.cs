/*
 * Shows and edits the signed-in user's profile in a Syncfusion data form. The profile is fetched
 * at construction into UserInfoObject, which the form binds to. The edit command receives the
 * page's Grid and toggles the form between read-only and edit mode. When leaving edit mode it
 * validates, commits and saves through UserInfoService. The refresh command hides the form's extra
 * row and refreshes its layout.
 */
using System;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services;
using Syncfusion.XForms.DataForm;
using Xamarin.Forms;
using MyCar.Models;
using MyCar.Languages;
using Acr.UserDialogs;
using MyCar.Services;
using Prism.Navigation;

namespace MyCar.ViewModels
{
    public class UserInfoPageViewModel : ViewModelBase
    {
        public UserInfoPageViewModel(INavigationService navigationService)
             : base(navigationService)
        {
            Title = AppResources.UserInfo;
            // Loads the profile without blocking construction; the bound object updates when the
            // load completes.
            _ = LoadDataAsync();

            RefreshCommand = new DelegateCommand<object>(OnRefreshLayout);

            EditAndDoneCommand = new DelegateCommand<object>(OnEditAndDoneAsync);
        }
        private UserInfoService _apiServ = new UserInfoService();
        UserInfoModel _userinfoobject;
        public UserInfoModel UserInfoObject
        {
            get { return _userinfoobject; }
            set { SetProperty(ref _userinfoobject, value); }
        }

        public DelegateCommand<object> RefreshCommand { get; set; }

        public DelegateCommand<object> EditAndDoneCommand { get; set; }

        private bool refreshLayout;

        private bool isVisible;

        public bool IsVisible
        {
            get
            {
                return this.isVisible;
            }

            set
            {
                SetProperty(ref isVisible, value);
            }
        }
        /// <summary>
        /// RefreshLayout is a plain flag without change notification, unlike IsVisible;
        /// OnRefreshLayout sets both.
        /// </summary>
        internal bool RefreshLayout
        {
            get
            {
                return this.refreshLayout;
            }

            set
            {
                this.refreshLayout = value;
            }
        }

        private async void OnEditAndDoneAsync(object grid)
        {
            Grid graid = grid as Grid;
            // The controls are found by their names in the grid's namescope: dataForm, editButton
            // and userLabel.
            SfDataForm dataForm = graid.FindByName<SfDataForm>("dataForm");
            Button editButton = graid.FindByName<Button>("editButton");
            Button contactLabel = graid.FindByName<Button>("userLabel");
            // IsReadOnly marks the mode: when the form is read-only this press starts editing,
            // otherwise it tries to save.
            if (dataForm.IsReadOnly)
            {
                dataForm.IsReadOnly = false;
                editButton.Image = "done.png";
                contactLabel.Text = AppResources.EditUserInfo;
            }
            else
            {
                if (!dataForm.Validate())
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.AlertMsg, AppResources.Alert, AppResources.Ok);
                    return;
                }
                // Commits the form before the server update, so the update carries the edited
                // values; a rejected save leaves the form in edit mode.
                dataForm.Commit();
                // The label text acts as the check that edit mode was entered through this command
                // before anything is saved to the server.
                if(contactLabel.Text == AppResources.EditUserInfo)
                {
                    if (!await _apiServ.UpdateUserInfoAsync(UserInfoObject))
                    {
                        await UserDialogs.Instance.AlertAsync(AppResources.AlertMsg, AppResources.Alert);
                        return;
                    }
                }
                
                // The form returns to read-only with the edit icon only once the save succeeds or
                // no save was needed.
                editButton.Image = "edit.png";
                contactLabel.Text = AppResources.UserInfo;


                dataForm.IsReadOnly = true;
            }
        }

        /// <summary>
        /// Collapses the third row of the form's parent grid, so the form must sit directly in a
        /// Grid with at least three rows.
        /// </summary>
        private void OnRefreshLayout(object dataForm)
        {
            this.refreshLayout = true;
            this.IsVisible = false;
            (dataForm as SfDataForm).RefreshLayout(false);
            (((dataForm as SfDataForm).Parent as Grid).RowDefinitions)[2].Height = 0;
        }
        public async Task LoadDataAsync()
        {
            // Replacing the whole object raises a change, so the bound form picks up the loaded
            // profile.
            UserInfoObject = await _apiServ.GetUserInfoAsync();
        }
    }
}
