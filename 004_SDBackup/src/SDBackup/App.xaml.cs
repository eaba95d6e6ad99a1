using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using System.Globalization;
using System.Threading;
using System.Windows.Controls.Primitives;
using System.Diagnostics;

using SDBackup.Resources;

namespace SDBackup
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
            //detect whether initParams has culture param or not, if not, set culture to en-US
            CultureInfo culture;
            
            if(Application.Current.Host.InitParams.ContainsKey("culture"))
            {
                try
                {
                    // An unknown culture name throws here and falls back to en-US.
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

            // This must be set before MainPage is built below, so its resource lookups use the
            // chosen culture.
            Strings.Culture = culture;

            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            this.RootVisual = new MainPage();
    	}

        private void Application_Exit(object sender, EventArgs e)
    	{

    	}

    	private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
    	{
    		// If the app is running outside of the debugger then report the exception using
    		// the browser's exception mechanism.
    		if (!Debugger.IsAttached)
    		{
    
    			// NOTE: This will allow the application to continue running after an exception has been thrown
    			// but not handled. 
    			e.Handled = true;
                // Reporting is queued on the dispatcher, so it runs after this handler returns.
                Deployment.Current.Dispatcher.BeginInvoke(delegate { ReportErrorToDOM(e); });
    		}
    	}

    	private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
    	{
    		try
    		{
    			string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
    			// The text is placed inside a double-quoted JavaScript string passed to Eval, so
    			// double quotes become single quotes and CRLF becomes a literal \n; either left
    			// raw would end the string early.
    			errorMsg = errorMsg.Replace('"','\'').Replace("\r\n", @"\n");
    
    			System.Windows.Browser.HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight 2 Application " + errorMsg + "\");");
    		}
    		catch (Exception)
    		{
    		}
    	}
    }
}
