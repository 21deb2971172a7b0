/*
 * Lets the user create a customer or edit one. Navigation parameters can turn on edit mode and
 * supply the customer to edit. The view binds to Customer and sets IsValidated, and Save either
 * stores the customer and pops the page or shows a validation warning. In edit mode the saved
 * customer is passed back to the previous page through the pop parameters.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Burkus.Mvvm.Maui;
using CommunityToolkit.Mvvm.Input;
using MasterLink.ApplicationResources;
using MasterLink.Entities.Models;
using MasterLink.Interfaces;
using MasterLink.Models;

namespace MasterLink.ViewModels;

public partial class AddCustomerViewModel : BaseViewModel
{
    /// <summary>
    /// Stays false unless an EditPerson parameter arrives set to true, and it decides whether Save
    /// sends parameters back on Pop.
    /// </summary>
    private bool _isEditMode;
    private readonly IStorageManager _storageManager;
    private readonly IAlertDialogService _alertDialogService;

    [ObservableProperty]
    private Customer _customer;

    [ObservableProperty]
    private bool _isValidated;

    public AddCustomerViewModel(INavigationService navigationService, IStorageManager storageManager, ISettingsService settingsService, IAlertDialogService alertDialogService)
        : base(navigationService, settingsService)
    {
        // Starts with an empty customer so bindings have a target when no Person parameter is
        // passed.
        Customer = new Customer();
        _storageManager = storageManager;
        _alertDialogService = alertDialogService;
    }

    public override void ViewAppeared()
    {
        DeviceName = settingsService.DeviceName;
        UserName = settingsService.UserName;
        base.ViewAppeared();
    }

    public override Task OnNavigatedTo(NavigationParameters parameters)
    {
        if (parameters.ContainsKey(NavigationParameterKeys.EditPerson))
        {
            _isEditMode = parameters.GetValue<bool>(NavigationParameterKeys.EditPerson);
        }

        if (parameters.ContainsKey(NavigationParameterKeys.Person))
        {
            // The Person parameter is a customer and user pair that both add pages share, and this
            // page reads only Item1.
            var person = parameters.GetValue<Tuple<Customer, User>>(NavigationParameterKeys.Person);
            Customer = person.Item1;
        }

        return base.OnNavigatedTo(parameters);
    }

    public override async Task OnNavigatingFrom(NavigationParameters parameters)
    {
        await base.OnNavigatingFrom(parameters);
        // Set after the base call, so leaving this page always uses modal navigation.
        parameters.UseModalNavigation = true;
    }

    [RelayCommand]
    private async Task Back()
    {
        await navigationService.Pop();
    }

    [RelayCommand]
    private async Task Save()
    {
        if (IsValidated)
        {
            // The message is awaited before the customer is stored, so on desktop the 600 ms
            // banner finishes before AddCustomer runs.
            await ShowMessageAsync(AppResources.CustomerWasCreatedSuccessfully);
            _storageManager.AddCustomer(Customer);
            if (_isEditMode)
            {
                var navigationParameters = new NavigationParameters { UseModalNavigation = true };
                navigationParameters.Add(NavigationParameterKeys.EditPerson, true);
                // Null fills the user slot so the pair keeps the shape that OnNavigatedTo reads.
                navigationParameters.Add(NavigationParameterKeys.Person, new Tuple<Customer, User>(_customer, null));
                await navigationService.Pop(navigationParameters);
            }
            else
            {
                await navigationService.Pop();
            }
        }
        else
        {
            await _alertDialogService.ShowOkPopup(AppResources.Warning, ValidationResources.CommonValidationMessage, AppResources.Ok);
        }
    }
}
