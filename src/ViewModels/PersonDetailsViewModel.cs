/*
 * Shows the details of one person, either a customer or a user, received through navigation
 * parameters, and offers commands to edit that person or to go back. OnNavigatedTo copies the
 * person's fields into observable properties and keeps the source object in _customer or _user,
 * then moves DataState from Loading to Idle. The Edit command later sends those stored objects on
 * as a tuple and picks the customer or user edit page from the Person value. Navigation away from
 * this page is flagged as modal.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Burkus.Mvvm.Maui;
using MasterLink.Entities.Models;
using MasterLink.Enums;
using MasterLink.Interfaces;
using MasterLink.Models;
using MasterLink.Views;

namespace MasterLink.ViewModels;

public partial class PersonDetailsViewModel : BaseViewModel
{
    private bool _isEditMode;

    /// <summary>
    /// At most one of these is assigned per navigation, depending on which tuple item arrives
    /// non-null.
    /// </summary>
    private Customer _customer;
    private User _user;

    /// <summary>
    /// Starts as Loading and is only set to Idle at the end of OnNavigatedTo.
    /// </summary>
    [ObservableProperty]
    private DataState _dataState = DataState.Loading;

    [ObservableProperty]
    private PersonEnum _person;

    [ObservableProperty]
    private string _testPerson;

    [ObservableProperty]
    private string _imageSourcePath;

    [ObservableProperty]
    private string _customerNumber;

    [ObservableProperty]
    private string _company;

    [ObservableProperty]
    private string _contactPerson;

    [ObservableProperty]
    private string _address;

    [ObservableProperty]
    private string _zipCode;

    [ObservableProperty]
    private string _place;

    [ObservableProperty]
    private string _phone;

    [ObservableProperty]
    private string _email;

    public PersonDetailsViewModel(INavigationService navigationService,
                                  IStorageManager storageManager,
                                  ISettingsService settingsService,
                                  IAlertDialogService alertDialogService) : base(navigationService, settingsService)
    {
    }

    public override void ViewAppeared()
    {
        // Re-read from settings every time the view appears, before the base class handles the
        // event.
        DeviceName = settingsService.DeviceName;
        UserName = settingsService.UserName;

        base.ViewAppeared();
    }

    public override Task OnNavigatedTo(NavigationParameters parameters)
    {
        if (parameters.ContainsKey(NavigationParameterKeys.PersonEnum))
        {
            Person = parameters.GetValue<PersonEnum>(NavigationParameterKeys.PersonEnum);
        }

        if (parameters.ContainsKey(NavigationParameterKeys.Person))
        {
            var personParam = parameters.GetValue<Tuple<Customer, User>>(NavigationParameterKeys.Person);

            // A non-null customer takes precedence, so a tuple holding both shows the customer and
            // ignores the user; only when Item1 is null is Item2 read as the user.
            if (personParam.Item1 != null)
            {
                _customer = personParam.Item1;

                CustomerNumber = personParam.Item1.CustomerNumber;
                Company = personParam.Item1.Company;
                Address = personParam.Item1.Address;
                ZipCode = personParam.Item1.ZipCode;
                Place = personParam.Item1.Place;
                Phone = personParam.Item1.Phone;
                Email = personParam.Item1.Email;
                ContactPerson = personParam.Item1.ContactPerson;
            }
            else
            {
                var user = personParam.Item2;                
                _user = user;

                TestPerson = user.TestPerson;
                Company = personParam.Item2.Company;
                Address = user.Address;
                ZipCode = user.ZipCode;
                Place = user.Place;
                Phone = user.Phone;
                Email = user.Email;
                ContactPerson = user.ContactPerson;
                ImageSourcePath = user.ImageSourcePath;
            }
        }

        // Also reached when neither key is present, so the page goes Idle with empty fields.
        DataState = DataState.Idle;

        return base.OnNavigatedTo(parameters);
    }

    public override async Task OnNavigatingFrom(NavigationParameters parameters)
    {
        await base.OnNavigatingFrom(parameters);

        // Set after awaiting the base handler, so the base handler sees the parameters before this
        // flag is added.
        parameters.UseModalNavigation = true;
    }

    [RelayCommand]
    private async Task Edit()
    {
        var navParams = new NavigationParameters();

        navParams.UseModalNavigation = true;

        navParams.Add(NavigationParameterKeys.EditPerson, true);
        // Sends the same tuple shape that OnNavigatedTo received; whichever field was not filled
        // stays null on a first navigation.
        navParams.Add(NavigationParameterKeys.Person, new Tuple<Customer, User>(_customer, _user));

        // The target page depends only on Person, not on which tuple item is set.
        if (Person == PersonEnum.Customer)
        {
            await navigationService.Push<AddCustomerPage>(navParams);
        }
        else
        {
            await navigationService.Push<AddUserPage>(navParams);
        }
    }

    [RelayCommand]
    private async Task Back()
    {
        await navigationService.Pop();
    }
}
