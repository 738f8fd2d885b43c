/*
 * Sets up logging and an unhandled-exception handler before loading XAML. On launch it creates and
 * activates the main window, tracing any failure and then rethrowing it.
 */
using System;
using System.Diagnostics;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;

namespace scarecrow_gui
{
    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    public partial class App : Application, IXamlMetadataProvider
    {
        /// <summary>
        /// Null until OnLaunched assigns the main window.
        /// </summary>
        public Window m_window;

        public App()
        {
            // Called first, so every later Trace call in this class runs after logging setup.
            Util.SetupLogging();
            this.UnhandledException += App_UnhandledException;
            this.InitializeComponent();
        }

        /// <summary>
        /// Records only the message and stack trace. It never sets e.Handled, so the exception
        /// keeps its default outcome.
        /// </summary>
        private void App_UnhandledException(object sender, Microsoft.UI.Xaml.UnhandledExceptionEventArgs e)
        {
            Trace.WriteLine("Unhandled Exception: " + e.Exception.Message);
            Trace.WriteLine(e.Exception.StackTrace);
        }

        /// <summary>
        /// Invoked when the application is launched.
        /// </summary>
        /// <param name="args">Details about the launch request and process.</param>
        protected override void OnLaunched(Microsoft.UI.Xaml.LaunchActivatedEventArgs args)
        {
            try
            {
                Trace.WriteLine("App Launched");
                m_window = new MainWindow();
                m_window.Activate();
            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception in OnLaunched: " + e.Message);
                Trace.WriteLine(e.StackTrace);
                // Rethrows with the original stack after tracing, so a launch failure still
                // surfaces.
                throw;
            }
        }
    }
}
