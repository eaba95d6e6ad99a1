/*
 * Sets the culture from the optional "culture" init parameter before creating MainPage, so all of
 * the page's strings and formatting use it. Unhandled exceptions are marked handled only when no
 * debugger is attached, and are then rethrown as a JavaScript error in the hosting page.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using System.Windows.Threading;
using System.Threading;
using System.Globalization;
using GetSlimPlayer.Resources;

namespace GetSlimPlayer
{
    public partial class App : Application
    {
        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // A missing key, or a name the CultureInfo constructor rejects, falls back to en-US.
            if (Application.Current.Host.InitParams.ContainsKey("culture"))
            {
                try
                {
                    Strings.Culture = new System.Globalization.CultureInfo(e.InitParams["culture"]);
                }
                catch
                {
                    Strings.Culture = new System.Globalization.CultureInfo("en-US");
                }
            }
            else
            {
                Strings.Culture = new System.Globalization.CultureInfo("en-US");
            }
            // Both thread cultures are set before MainPage is built, so its resource lookups and
            // formatting see the chosen culture.
            Thread.CurrentThread.CurrentCulture = Strings.Culture;
            Thread.CurrentThread.CurrentUICulture = Strings.Culture;


            this.RootVisual = new MainPage();
        }

        private void Application_Exit(object sender, EventArgs e)
        {

        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {

            if (!Debugger.IsAttached)
            {

                e.Handled = true;
                // With a debugger attached the exception stays unhandled so the debugger can catch
                // it.
                Deployment.Current.Dispatcher.BeginInvoke(delegate { ReportErrorToDOM(e); });
            }
        }

        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // Double quotes become single quotes and CRLF becomes a literal \n, so the message
                // fits inside the double-quoted JavaScript string that Eval runs.
                errorMsg = errorMsg.Replace('"', '\'').Replace("\r\n", @"\n");

                HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight 2 Application " + errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        }
    }
}
