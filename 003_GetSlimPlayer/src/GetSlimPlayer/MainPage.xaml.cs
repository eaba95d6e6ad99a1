/*
 * Lets a browser-hosted button download a zip from the host that served the page and save it where
 * the user chooses. The constructor builds the base address from the page URI and registers the
 * control with page script, which can call DisappearButton to shrink the HTML element and the
 * control to nothing or restore them to 40 by 33. Releasing the normal button calls Get, which
 * opens the save dialog and starts an empty POST. The request-stream callback writes the body and
 * asks for the response, and the response callback reads the body and hands the file write and
 * messages to the UI thread. The shared _saveFileDialog carries the chosen file from Get to that
 * final write, while the three button images' visibility shows whether a download is running.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using System.IO;

using GetSlimPlayer.Resources;

namespace GetSlimPlayer
{
    [ScriptableType]
    public partial class MainPage : UserControl
    {
                /// <summary>
                /// Set in Get and read later by the response callback; OpenFile is only reached
                /// after ShowDialog has returned true.
                /// </summary>
                private SaveFileDialog _saveFileDialog;
        private string _ipaddr;
        private string _host;
        private string _port;
        
        public MainPage()
        {
            InitializeComponent();
            
            // Marks every right-button press on the control as handled so it goes no further.
            this.MouseRightButtonDown += (sender, e) => { e.Handled = true; };
            
            // Exposes the ScriptableMember methods to page script under the name
            // "GetSlimPlayerControl".
            HtmlPage.RegisterScriptableObject("GetSlimPlayerControl", this);
            
            // The download goes to the same host and port the page was loaded from.
            _ipaddr = HtmlPage.Document.DocumentUri.Host;
            _port = HtmlPage.Document.DocumentUri.Port.ToString();
            
            if (Environment.OSVersion.Platform.ToString().Equals("Win32NT"))
            {
                string osver = Environment.OSVersion.Version.ToString();
                // With this OS version string, "%254" is inserted before the closing bracket of a
                // bracketed host, e.g. "[fe80::1]" becomes "[fe80::1%254]".
                if (osver.Contains("5.1.2600"))
                {
                    _ipaddr = _ipaddr.Replace("]", "%254]");
                }
            }

            if (HtmlPage.Document.DocumentUri.AbsoluteUri.StartsWith("https"))
            {
                _host = "https://" + _ipaddr;
            }
            else
            {
                _host = "http://" + _ipaddr + ":" + _port;
            }
        }

        [ScriptableMember]
        public void DisappearButton(bool value)
        {
            // true zeroes the HTML element, this control and LayoutRoot; false sets all three to
            // 40 by 33 and shows the idle images. The dim image is collapsed either way.
            if (value)
            {
                HtmlElement e = HtmlPage.Document.GetElementById("slimplayerbtn");
                e.SetStyleAttribute("width", 0.ToString() + "px");
                e.SetStyleAttribute("height", 0.ToString() + "px");

                this.Width = 0;
                this.Height = 0;
                LayoutRoot.Width = 0;
                LayoutRoot.Height = 0;

                btn_slim_dim.Visibility = Visibility.Collapsed;
                btn_slim_nor.Visibility = Visibility.Collapsed;
                btn_slim_cli.Visibility = Visibility.Collapsed;
            }
            else
            {
                HtmlElement e = HtmlPage.Document.GetElementById("slimplayerbtn");
                e.SetStyleAttribute("width", 40.ToString() + "px");
                e.SetStyleAttribute("height", 33.ToString() + "px");

                this.Width = 40;
                this.Height = 33;
                LayoutRoot.Width = 40;
                LayoutRoot.Height = 33;

                btn_slim_dim.Visibility = Visibility.Collapsed;
                btn_slim_nor.Visibility = Visibility.Visible;
                btn_slim_cli.Visibility = Visibility.Visible;
            }
        }

        private void Get()
        {
                        // A new dialog on each call, so the response callback writes to the most
                        // recently chosen file.
                        _saveFileDialog = new SaveFileDialog();
            _saveFileDialog.Filter = Strings.ZIP_FILE + "(*.zip)|*.zip" ;
            _saveFileDialog.DefaultExt = "zip";

            // Cancelling sends nothing and leaves the buttons unchanged.
            if (_saveFileDialog.ShowDialog() == true)
            {
                // Only the dim image is shown while the request runs, so the normal image that
                // starts Get cannot be pressed again until a callback restores it.
                btn_slim_dim.Visibility = Visibility.Visible;
                btn_slim_nor.Visibility = Visibility.Collapsed;
                btn_slim_cli.Visibility = Visibility.Collapsed;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(
                    new Uri(_host + "/home/SlimPlayer.zip"));

                request.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
                request.Method = "POST"; 
                IAsyncResult asynchronousResult = request.BeginGetRequestStream(new AsyncCallback(BeginRequestStreamCallback), request);
            }
        }

        private void BeginRequestStreamCallback(IAsyncResult asyncResult)
        {
            HttpWebRequest request = (HttpWebRequest)asyncResult.AsyncState;
            Stream postStream = request.EndGetRequestStream(asyncResult);

            byte[] byteArray;
            // The POST body is empty, so zero bytes are written; the stream is closed before the
            // response is requested.
            string postData = "";
            byteArray = System.Text.Encoding.UTF8.GetBytes(postData);
            
            postStream.Write(byteArray, 0, byteArray.Length);
            postStream.Close();

            request.BeginGetResponse(new AsyncCallback(BeginResponseCallback), request);
        }

        private void BeginResponseCallback(IAsyncResult asyncResult)
        {
            HttpWebRequest request = (HttpWebRequest)asyncResult.AsyncState;
            WebResponse response;
            Stream recvStream;
            byte[] recvByte;
            try
            {
                response = request.EndGetResponse(asyncResult);
                recvStream = response.GetResponseStream();
                // The buffer is sized from the response's ContentLength and filled in one read.
                recvByte = new byte[response.ContentLength];
                recvStream.ReadExactly(recvByte, 0, (int)response.ContentLength);
            }
            catch
            {
                // Any failure while getting or reading the response shows the failure message and
                // restores the idle images, through the Dispatcher because this callback runs off
                // the UI thread.
                this.Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show(Strings.MESSAGEBOX_SAVEFAIL);
                    btn_slim_dim.Visibility = Visibility.Collapsed;
                    btn_slim_nor.Visibility = Visibility.Visible;
                    btn_slim_cli.Visibility = Visibility.Visible;
                });
                return;
            }
            
            // The file is written on the UI thread; the finally block restores the idle images
            // whether saving succeeded or failed.
            this.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    Stream uploadfileStream = _saveFileDialog.OpenFile();
                    uploadfileStream.Write(recvByte, 0, recvByte.Length);
                    uploadfileStream.Flush();
                    uploadfileStream.Close();

                    MessageBox.Show(Strings.MESSAGEBOX_SAVEOK);
                }
                catch
                {
                    MessageBox.Show(Strings.MESSAGEBOX_SAVEFAIL);
                }
                finally
                {
                    btn_slim_dim.Visibility = Visibility.Collapsed;
                    btn_slim_nor.Visibility = Visibility.Visible;
                    btn_slim_cli.Visibility = Visibility.Visible;
                }
            });
            
            recvStream.Close();
            response.Close();
        }
        
        private void btn_slim_nor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing shows the clicked image; releasing swaps back and starts the download.
            btn_slim_cli.Opacity = 1;
            btn_slim_nor.Opacity = 0;
        }

        private void btn_slim_nor_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            btn_slim_cli.Opacity = 0;
            btn_slim_nor.Opacity = 1;

            Get();
        }
    }
}
