using Burkus.Mvvm.Maui;
using CommunityToolkit.Maui;
using InputKit.Handlers;
using LocalizationResourceManager.Maui;
using MasterLink.ApplicationResources;
using MasterLink.Interfaces;
using MasterLink.Managers;
using MasterLink.Platforms.Services;
using MasterLink.Services;
using MasterLink.ViewModels;
using MasterLink.ViewModels.Flyouts;
using MasterLink.Views;
using MasterLink.Views.Flyouts;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.LifecycleEvents;
using RGPopup.Maui.Extensions;
using System.Globalization;
using System.Net.NetworkInformation;
#if WINDOWS
using Windows.Storage;
#endif
using Window = Microsoft.Maui.Controls.Window;

namespace MasterLink;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .UseMauiRGPopup(config =>
            {
                // A null handler leaves back-press on popups to the library default.
                config.BackPressHandler = null;
                config.FixKeyboardOverlap = true;
            })
            .UseBurkusMvvm(burkusMvvm =>
            {
                // Called from App.CreateWindow with the resolved navigation service; MLFlyoutPage
                // becomes the first page.
                burkusMvvm.OnStart(async (navigationService, serviceProvider) =>
                {
                    await navigationService.Push<MLFlyoutPage>();
                });
            })
            .RegisterViewModels()
            .RegisterViews()
            .RegisterServices()
            .ConfigureMauiHandlers(handlers =>
            {
                handlers.AddInputKitHandlers();
            })
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("Nunito-Bold.ttf", "NunitoBoldFont");
                fonts.AddFont("Nunito-Regular.ttf", "NunitoRegularFont");
                fonts.AddFont("Nunito-SemiBold.ttf", "NunitoSemiboldFont");
            })
            .UseLocalizationResourceManager(settings =>
            {
                settings.AddResource(AppResources.ResourceManager);
                // A culture saved from an earlier run takes precedence; English is used only when
                // none has been saved.
                settings.RestoreLatestCulture(true);
                settings.InitialCulture(new CultureInfo("en"));
            });

        // A static InputKit call that changes handler mappings before Build creates any controls.
        FormHandler.RemoveBorders();
#if WINDOWS
        builder.ConfigureLifecycleEvents(events =>
        {
            events.AddWindows(windowsLifecycleBuilder =>
            {
                // Runs for each native window; the presenter check skips windows that are not
                // overlapped, such as full-screen ones.
                windowsLifecycleBuilder.OnWindowCreated(window =>
                {
                    // Keeps the system title bar so SetBorderAndTitleBar can show it and Maximize
                    // acts on a normal framed window.
                    window.ExtendsContentIntoTitleBar = false;
                    var windowHandle = WinRT.Interop.WindowNative.GetWindowHandle(window);
                    var windowId = Microsoft.UI.Win32Interop.GetWindowIdFromWindow(windowHandle);
                    var appWindow = Microsoft.UI.Windowing.AppWindow.GetFromWindowId(windowId);

                    if (appWindow.Presenter is Microsoft.UI.Windowing.OverlappedPresenter presenter)
                    {
                        presenter.SetBorderAndTitleBar(true, true);
                        presenter.Maximize();
                    }
                });
            });
        });
#endif

        // Only the windowsdesktop key is used on this platform; Analytics and Crashes are started
        // here, before Build.
        AppCenter.Start("android=<android-app-secret>;" +
                  "ios=<ios-app-secret>;" +
                  "windowsdesktop=<windowsdesktop-app-secret>;",
                       typeof(Analytics), typeof(Crashes));

        // The returned tasks are not awaited, so the enabled state applies asynchronously.
        AppCenter.SetEnabledAsync(true);
        Analytics.SetEnabledAsync(true);
        Crashes.SetEnabledAsync(true);

        return builder.Build();
    }

    /// <summary>
    /// Transient registration gives a new view model on every resolve, so no state carries over
    /// between navigations.
    /// </summary>
    public static MauiAppBuilder RegisterViewModels(this MauiAppBuilder mauiAppBuilder)
    {
        // Flyout
        mauiAppBuilder.Services.AddTransient<FlyoutViewModel>();
        mauiAppBuilder.Services.AddTransient<FlyoutMenuViewModel>();
        mauiAppBuilder.Services.AddTransient<DevicesViewModel>();
        mauiAppBuilder.Services.AddTransient<CustomersViewModel>();
        mauiAppBuilder.Services.AddTransient<UsersViewModel>();
        mauiAppBuilder.Services.AddTransient<BuildViewModel>();
        mauiAppBuilder.Services.AddTransient<MeasurementsViewModel>();
        mauiAppBuilder.Services.AddTransient<LoggerDataViewModel>();
        mauiAppBuilder.Services.AddTransient<SettingsViewModel>();

        mauiAppBuilder.Services.AddTransient<AddCustomerViewModel>();
        mauiAppBuilder.Services.AddTransient<AddUserViewModel>();
        mauiAppBuilder.Services.AddTransient<PersonDetailsViewModel>();

        return mauiAppBuilder;
    }

    public static MauiAppBuilder RegisterViews(this MauiAppBuilder mauiAppBuilder)
    {
        // Flyout
        mauiAppBuilder.Services.AddTransient<MLFlyoutPage>();
        mauiAppBuilder.Services.AddTransient<FlyoutMenuPage>();
        mauiAppBuilder.Services.AddTransient<DevicesPage>();
        mauiAppBuilder.Services.AddTransient<CustomersPage>();
        mauiAppBuilder.Services.AddTransient<UsersPage>();
        mauiAppBuilder.Services.AddTransient<BuildPage>();
        mauiAppBuilder.Services.AddTransient<MeasurementsPage>();
        mauiAppBuilder.Services.AddTransient<LoggerDataPage>();
        mauiAppBuilder.Services.AddTransient<SettingsPage>();

        mauiAppBuilder.Services.AddTransient<AddCustomerPage>();
        mauiAppBuilder.Services.AddTransient<AddUserPage>();
        mauiAppBuilder.Services.AddTransient<PersonDetailsPage>();

        return mauiAppBuilder;
    }

    /// <summary>
    /// Singletons are shared by all transient view models for the whole process, so state kept in
    /// them lasts the whole session.
    /// </summary>
    public static MauiAppBuilder RegisterServices(this MauiAppBuilder mauiAppBuilder)
    {
        mauiAppBuilder.Services.AddSingleton<IDeviceManager, DeviceManager>();
        mauiAppBuilder.Services.AddSingleton<IPhoneActionService, PhoneActionService>();
        mauiAppBuilder.Services.AddSingleton<IStorageManager, StorageManager>();
        mauiAppBuilder.Services.AddSingleton<IDataService, DataService>();
        mauiAppBuilder.Services.AddSingleton<ISettingsService, SettingsService>();
        mauiAppBuilder.Services.AddSingleton<IAlertDialogService, AlertDialogService>();
        mauiAppBuilder.Services.AddSingleton<IPDFCreator, PdfCreator>();

        return mauiAppBuilder;
    }
}
