// Stand-in for MAUI's Windows (WinUI) host: starts the app as that host does and prints what its
// window shows, then exits.
using MasterLink.Host;

var host = MasterLinkHost.Start();
Console.WriteLine(await host.Dispatcher.DispatchAsync(host.Describe));
