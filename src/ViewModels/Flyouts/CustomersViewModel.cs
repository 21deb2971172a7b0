/*
 * Keeps a list of stored customers and opens modal pages to view, edit or add one, or removes one
 * after the user confirms. ViewAppeared reloads the list from IStorageManager each time the view
 * appears, so changes made on those pages show up on return. DataState reports Idle when the list
 * has items and Empty when it has none, and RemoveCustomer works it out again after every attempt.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LocalizationResourceManager.Maui;
using MasterLink.Entities.Enums;
using MasterLink.Entities.Models;
using MasterLink.Enums;
using MasterLink.Helpers;
using MasterLink.Interfaces;
using MasterLink.Models;
using MasterLink.Views;
using System.Collections.ObjectModel;
using Burkus.Mvvm.Maui;
using MasterLink.ApplicationResources;

namespace MasterLink.ViewModels.Flyouts
{
    public partial class CustomersViewModel : BaseViewModel
    {
        private readonly IStorageManager _storageManager;
        private readonly IAlertDialogService _alertDialogService;

        /// <summary>
        /// Always replaced with a new collection built from storage, never edited in place.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<Customer> _customers;

        /// <summary>
        /// Stays Loading until the first ViewAppeared sets it to Idle or Empty.
        /// </summary>
        [ObservableProperty]
        private DataState _dataState = DataState.Loading;

        public CustomersViewModel(INavigationService navigationService,
                                  ISettingsService settingsService,
                                  IStorageManager storageManager,
                                  IAlertDialogService alertDialogService) : base(navigationService, settingsService)
        {
            _storageManager = storageManager;
            _alertDialogService = alertDialogService;
        }

        public override void ViewAppeared()
        {
            DeviceName = settingsService.DeviceName;
            UserName = settingsService.UserName;

            Customers = _storageManager.GetCustomers().ToObservableCollection();
            DataState = Customers.HasAny() ? DataState.Idle : DataState.Empty;

            base.ViewAppeared();
        }

        [RelayCommand]
        private async Task OpenCustomerDetails(Customer customer)
        {
            var navigationParameters = new NavigationParameters();
            // Person is a Customer/User pair; the User slot is null here and PersonEnum marks the
            // entry as a customer.
            navigationParameters.Add(NavigationParameterKeys.Person, new Tuple<Customer, User>(customer, null));
            navigationParameters.Add(NavigationParameterKeys.PersonEnum, PersonEnum.Customer);
            navigationParameters.UseModalNavigation = true;
            await navigationService.Push<PersonDetailsPage>(navigationParameters);
        }

        [RelayCommand]
        private async Task EditCustomer(Customer customer)
        {
            var navigationParameters = new NavigationParameters();
            navigationParameters.UseModalNavigation = true;
            // EditPerson set to true, together with a Person, is what separates this push from
            // AddCustomer, which opens the same page with neither.
            navigationParameters.Add(NavigationParameterKeys.EditPerson, true);
            navigationParameters.Add(NavigationParameterKeys.Person, new Tuple<Customer, User>(customer, null));
            await navigationService.Push<AddCustomerPage>(navigationParameters);
        }

        [RelayCommand]
        private async Task RemoveCustomer(Customer customer)
        {
            // A null customer skips the prompt, but the state below is still recomputed from the
            // current list.
            if (customer is not null)
            {
                // Remove
                var result = await _alertDialogService.ShowOkCancelPopup(AppResources.Notification,
                                                                              AppResources.RemoveCustomerMessage + AppResources.AreYouSure,
                                                                              AppResources.Cancel,
                                                                              AppResources.Ok);

                // Only the right button, given Ok as the fourth argument, removes the customer;
                // Cancel leaves storage and list as they were.
                if (result is PopupTwiceButtons.RightButton)
                {
                    _storageManager.RemoveCustomer(customer);

                    // Update list
                    var customers = _storageManager.GetCustomers();
                    // The list is read again from storage instead of removing the item from the
                    // bound collection.
                    Customers = new ObservableCollection<Customer>(customers);
                }
            }

            // Keep or change state
            DataState = Customers.HasAny() ? DataState.Idle : DataState.Empty;
        }

        [RelayCommand]
        private async Task AddCustomer()
        {
            // No Person or EditPerson parameter is passed, unlike EditCustomer.
            var navigationParameters = new NavigationParameters();
            navigationParameters.UseModalNavigation = true;
            await navigationService.Push<AddCustomerPage>(navigationParameters);
        }
    }
}
