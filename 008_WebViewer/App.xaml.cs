/*
 * Sets up the Silverlight application. At startup it takes the culture from the "culture" init
 * parameter, or uses en-US when that parameter is missing or is not a valid culture name. It
 * applies that culture to the resource strings and to the current thread's formatting and UI
 * culture, and then shows MainPage. When no debugger is attached, an unhandled exception is marked
 * handled and reported later, through the dispatcher, as a JavaScript Error thrown in the hosting
 * page.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Browser;
using System.Resources;
using WebViewer.Resources;
using System.Globalization;
using System.Threading;


namespace WebViewer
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
            CultureInfo culture;

            if (Application.Current.Host.InitParams.ContainsKey("culture"))
            {
                try
                {
                    // The CultureInfo constructor throws on an unknown name, and the catch below
                    // then falls back to en-US.
                    culture = new CultureInfo(e.InitParams["culture"]);
                }
                catch
                {
                    culture = new CultureInfo("en-US");
                }
            }
            else
            {
                culture = new CultureInfo("en-US");
            }

            Strings.Culture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            // The root visual is created after the culture is set, so the page's resource strings
            // load in that culture.
            this.RootVisual = new MainPage();
        }

        private void Application_Exit(object sender, EventArgs e)
        {

        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // With a debugger attached, the exception stays unhandled so the debugger can break on
            // it.
            if (!Debugger.IsAttached)
            {
                e.Handled = true;
                Deployment.Current.Dispatcher.BeginInvoke(delegate { ReportErrorToDOM(e); });
            }
        }

        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                String errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // The message goes inside a double-quoted JavaScript string, so double quotes
                // become single quotes and CRLF becomes a literal \n, e.g. a"b becomes a'b.
                errorMsg = errorMsg.Replace('"', '\'').Replace("\r\n", "\\n");

                HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight Application " + errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        }
    }
}
