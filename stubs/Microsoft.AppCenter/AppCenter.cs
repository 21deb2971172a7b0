// Stand-in for the Microsoft.AppCenter package (the App Center SDK core): a plain stand-in that
// reaches no service, so starting and enabling it do nothing.
namespace Microsoft.AppCenter;

public static class AppCenter
{
    public static void Start(string appSecret, params Type[] services)
    {
    }

    public static Task SetEnabledAsync(bool enabled) => Task.CompletedTask;
}
