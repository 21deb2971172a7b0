// Stand-in for the Microsoft.AppCenter.Crashes package: no crash service is reached. A tracked
// error is written to the standard error stream instead of being uploaded.
namespace Microsoft.AppCenter.Crashes;

public static class Crashes
{
    public static Task SetEnabledAsync(bool enabled) => Task.CompletedTask;

    public static void TrackError(Exception exception) =>
        Console.Error.WriteLine($"Crashes.TrackError: {exception}");
}
