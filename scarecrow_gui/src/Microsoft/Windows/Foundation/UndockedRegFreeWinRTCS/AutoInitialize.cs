using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Calling it is what loads the runtime's DLL; its result says nothing more.
        /// </summary>
        [DllImport("Microsoft.WindowsAppRuntime.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern int WindowsAppRuntime_EnsureIsLoaded();
    }

    /// <summary>
    /// Performs automatic initialization of the Windows App SDK runtime.
    /// This is done via accessing AutoInitialize.AccessWindowsAppSDK within a ModuleInitializer.
    /// </summary>
    internal class AutoInitialize
    {
        /// <summary>
        /// The variable must be set before the runtime is loaded so it resolves from the
        /// application's base directory; setting it afterwards has no effect on this load.
        /// </summary>
        internal static void AccessWindowsAppSDK()
        {
            // Point the Windows App SDK runtime at the application's base directory.
            System.Environment.SetEnvironmentVariable("MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY", AppContext.BaseDirectory);

            // Make sure the Windows App SDK runtime is loaded.
            NativeMethods.WindowsAppRuntime_EnsureIsLoaded();
        }
    }
}

namespace Microsoft.Windows.ApplicationModel.WindowsAppRuntime.Common
{
    /// <summary>
    /// AutoInitialize for bootstrapping purposes
    /// </summary>
    internal class AutoInitialize
    {
        /// <summary>
        /// A trigger which automatically performs bootstrapping initialization via the
        /// [ModuleInitializer] attribute.
        /// </summary>
        [ModuleInitializer]
        internal static void InitializeWindowsAppSDK()
        {
            // Module initializers run before any other code in the assembly, so the runtime is
            // ready before App or any WinUI type is touched.
            Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS.AutoInitialize.AccessWindowsAppSDK();
        }
    }
}
