// Stand-in for the Microsoft.AppCenter.Analytics package: no analytics service is reached.
namespace Microsoft.AppCenter.Analytics;

public static class Analytics
{
    public static Task SetEnabledAsync(bool enabled) => Task.CompletedTask;
}
