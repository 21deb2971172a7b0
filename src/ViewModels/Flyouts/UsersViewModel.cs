/*
 * Lists stored users and lets the user choose, inspect, add or remove them, keeping the selected
 * user's name and id in settings in step with the list. Each command works on the User bound to
 * it. The list is reloaded from the storage manager when the view appears and after a removal, and
 * DataState is derived from whether the reloaded list has items.
 */
using Burkus.Mvvm.Maui;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MasterLink.ApplicationResources;
using MasterLink.Entities.Enums;
using MasterLink.Entities.Models;
using MasterLink.Enums;
using MasterLink.Helpers;
using MasterLink.Interfaces;
using MasterLink.Models;
using MasterLink.Views;
using System.Collections.ObjectModel;

namespace MasterLink.ViewModels.Flyouts
{
    public partial class UsersViewModel : BaseViewModel
    {
        private readonly IStorageManager _storageManager;
        private readonly IAlertDialogService _alertDialogService;


        [ObservableProperty]
		private ObservableCollection<User> _users;
		
		/// <summary>
		/// Starts as Loading until ViewAppeared replaces it with Loaded or NoData.
		/// </summary>
		[ObservableProperty]
		private DataState _dataState = DataState.Loading;

        public UsersViewModel(
            INavigationService navigationService,
            ISettingsService settingsService,
            IAlertDialogService alertDialogService,
            IStorageManager storageManager) : base(navigationService, settingsService)
        {
            _alertDialogService = alertDialogService;
            _storageManager = storageManager;
        }

        public override void ViewAppeared()
        {
            DeviceName = settingsService.DeviceName;
            UserName = settingsService.UserName;

            var response =  _storageManager.GetUsers().ToObservableCollection();

            Users = new ObservableCollection<User>();
            Users = response;
            DataState = Users.HasAny() ? DataState.Loaded : DataState.NoData;

            base.ViewAppeared();
        }

        [RelayCommand]
        private async Task SelectUser(User user)
        {
            // The contact person serves as the displayed user name, and the id is what RemoveUser
            // compares against.
            settingsService.UserName = user.ContactPerson;
            settingsService.UserId = user.UserId;
            UserName = settingsService.UserName;
            await ShowMessageAsync(string.Format(AppResources.UserSelected, user.ContactPerson));
        }

        [RelayCommand]
        private async Task OpenUserDetails(User user)
        {
            var parameters = new NavigationParameters();
            // The details page takes a customer-and-user pair. The customer slot is null here, and
            // PersonEnum.User tells the page which entry to show.
            parameters.Add(NavigationParameterKeys.Person, new Tuple<Customer, User>(null, user));
			parameters.Add(NavigationParameterKeys.PersonEnum, PersonEnum.User);
			parameters.UseModalNavigation = true;
			await navigationService.Push<PersonDetailsPage>(parameters);
        }

		[RelayCommand]
		private async Task RemoveUser(User user)
		{
			if (user != null)
			{
				// Cancel sits on the left and Ok on the right, so only RightButton confirms.
				// CloseButton or LeftButton leaves storage untouched.
				var decision = await _alertDialogService.ShowOkCancelPopup(AppResources.Notification, AppResources.RemoveUserMessage + AppResources.AreYouSure, AppResources.Cancel, AppResources.Ok);

				if (decision == PopupTwiceButtons.RightButton)
				{
					_storageManager.RemoveUser(user);
					var response = _storageManager.GetUsers();
					Users = new ObservableCollection<User>(response);

					// Clears the selection only when the removed user was the selected one, so
					// removing someone else keeps the current choice.
					if (user.UserId == settingsService.UserId)
					{
						settingsService.UserName = string.Empty;
						settingsService.UserId = string.Empty;
						UserName = settingsService.UserName;
					}
				}
			}

			// Runs even when the user is null or the removal was declined, so an empty list always
			// ends with no selected user.
			if(!Users.HasAny()) {
                settingsService.UserName = string.Empty;
                settingsService.UserId = string.Empty;
                UserName = settingsService.UserName;
            }

			DataState = Users.HasAny() ? DataState.Loaded : DataState.NoData;
		}

		[RelayCommand]
        private async Task AddUser()
        {
            var parameters = new NavigationParameters();
            parameters.UseModalNavigation = true;
            await navigationService.Push<AddUserPage>(parameters);
        }
    }
}
