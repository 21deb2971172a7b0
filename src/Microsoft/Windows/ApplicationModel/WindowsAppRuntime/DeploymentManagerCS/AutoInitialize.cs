/*
 * Runs DeploymentManager.Initialize as a module initializer when the assembly loads, and exits the
 * process with the HResult of the deployment's extended error whenever the status is not Ok.
 */
namespace Microsoft.Windows.ApplicationModel.WindowsAppRuntime.DeploymentManagerCS
{
    /// <summary>
    /// Initializes the environment.
    /// </summary>
    internal class AutoInitialize
    {
        // A ModuleInitializer is executed as part of startup.
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void AccessWindowsAppSDK()
        {
            DeploymentResult result = DeploymentManager.Initialize(Options);
            if (result.Status != DeploymentStatus.Ok)
            {
                System.Environment.Exit(result.ExtendedError.HResult);
                System.Environment.FailFast("WindowsAppRuntime.DeploymentManager.Initialize error 0x{hr:X}");
            }
        }

        /// <summary>
        /// Builds a new options object on each read; OnErrorShowUI lets the deployment manager show
        /// its own error UI on failure.
        /// </summary>
        internal static DeploymentInitializeOptions Options => new() { OnErrorShowUI = true };
    }
}
