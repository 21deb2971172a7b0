// Stand-in for the Burkus.Mvvm.Maui package: navigation by page type through the app's services,
// the start callback, service resolution for XAML binding contexts, and the navigation events it
// calls on the view models of the pages it leaves and reaches.
using System.ComponentModel;

[assembly: XmlnsDefinition("http://burkus.co.uk", "Burkus.Mvvm.Maui")]

namespace Burkus.Mvvm.Maui;

public static class MauiAppBuilderExtensions
{
    public static MauiAppBuilder UseBurkusMvvm(this MauiAppBuilder builder, Action<IBurkusMvvmBuilder> configure)
    {
        var burkusMvvmBuilder = new BurkusMvvmBuilder();
        configure(burkusMvvmBuilder);
        builder.Services.AddSingleton<IBurkusMvvmBuilder>(burkusMvvmBuilder);
        builder.Services.AddSingleton<INavigationService, NavigationService>();
        builder.Services.AddSingleton<IMauiInitializeService, ServiceResolver>();
        return builder;
    }
}

public interface IBurkusMvvmBuilder
{
    Func<INavigationService, IServiceProvider, Task> onStartFunc { get; }

    void OnStart(Func<INavigationService, IServiceProvider, Task> onStart);
}

internal sealed class BurkusMvvmBuilder : IBurkusMvvmBuilder
{
    public Func<INavigationService, IServiceProvider, Task> onStartFunc { get; private set; }

    public void OnStart(Func<INavigationService, IServiceProvider, Task> onStart) => onStartFunc = onStart;
}

/// <summary>
/// Holds the services of the app that was built last; MAUI hands them over when it builds the app.
/// </summary>
public sealed class ServiceResolver : IMauiInitializeService
{
    private static IServiceProvider _serviceProvider;

    public static IServiceProvider GetServiceProvider() => _serviceProvider;

    public static T Resolve<T>() => (T)Resolve(typeof(T));

    public static object Resolve(Type type) => _serviceProvider.GetRequiredService(type);

    public void Initialize(IServiceProvider services) => _serviceProvider = services;
}

public class NavigationParameters : Dictionary<string, object>
{
    public bool UseModalNavigation { get; set; }

    public T GetValue<T>(string key) => (T)this[key];
}

public interface INavigatedEvents
{
    Task OnNavigatedTo(NavigationParameters parameters);

    Task OnNavigatedFrom(NavigationParameters parameters);
}

public interface INavigatingEvents
{
    Task OnNavigatingFrom(NavigationParameters parameters);
}

public interface INavigationService
{
    Task Push<TPage>(NavigationParameters parameters = null) where TPage : Page;

    Task Pop(NavigationParameters parameters = null);

    void SwitchFlyoutDetail(Type pageType);
}

internal sealed class NavigationService : INavigationService
{
    private static INavigation Navigation => Application.Current!.MainPage!.Navigation;

    public async Task Push<TPage>(NavigationParameters parameters = null) where TPage : Page
    {
        parameters ??= new NavigationParameters();
        var page = ServiceResolver.Resolve<TPage>();
        await NavigateAsync(parameters, async () =>
        {
            if (parameters.UseModalNavigation)
            {
                await Navigation.PushModalAsync(page);
            }
            else
            {
                await Navigation.PushAsync(page);
            }
        });
    }

    /// <summary>
    /// The page left may ask for modal navigation while it is being left.
    /// </summary>
    public async Task Pop(NavigationParameters parameters = null)
    {
        parameters ??= new NavigationParameters();
        await NavigateAsync(parameters, async () =>
        {
            if (parameters.UseModalNavigation)
            {
                await Navigation.PopModalAsync();
            }
            else
            {
                await Navigation.PopAsync();
            }
        });
    }

    /// <summary>
    /// The page becomes the detail of the flyout page on the stack, which then closes its flyout.
    /// </summary>
    public async void SwitchFlyoutDetail(Type pageType)
    {
        var flyoutPage = Navigation.NavigationStack.OfType<FlyoutPage>().Last();
        var page = (Page)ServiceResolver.Resolve(pageType);
        await NavigateAsync(new NavigationParameters(), () =>
        {
            flyoutPage.Detail = new NavigationPage(page);
            flyoutPage.IsPresented = false;
            return Task.CompletedTask;
        });
    }

    private static async Task NavigateAsync(NavigationParameters parameters, Func<Task> navigate)
    {
        var from = CurrentPage()?.BindingContext;
        if (from is INavigatingEvents navigating)
        {
            await navigating.OnNavigatingFrom(parameters);
        }

        await navigate();
        if (from is INavigatedEvents navigatedFrom)
        {
            await navigatedFrom.OnNavigatedFrom(parameters);
        }

        if (CurrentPage()?.BindingContext is INavigatedEvents navigatedTo)
        {
            await navigatedTo.OnNavigatedTo(parameters);
        }
    }

    /// <summary>
    /// The page shown on top: the last modal page, else the last pushed page, looking through
    /// flyout and navigation pages to the page they show.
    /// </summary>
    private static Page CurrentPage()
    {
        var page = Navigation.ModalStack.LastOrDefault() ?? Navigation.NavigationStack.LastOrDefault();
        while (page is FlyoutPage or NavigationPage)
        {
            page = page is FlyoutPage flyoutPage ? flyoutPage.Detail : ((NavigationPage)page).CurrentPage;
        }

        return page;
    }
}

/// <summary>
/// Resolves the binding context of the type named by Type from the app's services.
/// </summary>
public class ResolveBindingContext : IMarkupExtension
{
    [TypeConverter(typeof(TypeTypeConverter))]
    public Type Type { get; set; }

    public object ProvideValue(IServiceProvider serviceProvider) => ServiceResolver.Resolve(Type);
}

/// <summary>
/// Resolves the binding context of type T from the app's services.
/// </summary>
public class ResolveBindingContext<T> : IMarkupExtension<T>
{
    public T ProvideValue(IServiceProvider serviceProvider) => ServiceResolver.Resolve<T>();

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
}
