/*
 * Saves a time range of recordings from the host that served the page into a file the user picks.
 * Page script calls GetTime to store the range as an XML body, and may dim or re-enable the
 * button. A button release calls GetSelectedTime in the page and then Backup, which asks for a
 * file and POSTs the stored XML to the host. The response is read on a background callback, its
 * trailing block is moved to the front, and the file is written and the button restored through
 * the Dispatcher. _issaving and _megamode are shared across these steps.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using System.Windows.Controls.Primitives;
using System.Diagnostics;
using System.Text;
using SDBackup.Resources;

namespace SDBackup
{
   [ScriptableType]
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// True from the moment a file is chosen until the result is reported; while set,
        /// EnableButton leaves the button dimmed.
        /// </summary>
        private bool _issaving = false;
        private string        _sendrequest;
        private SaveFileDialog _saveFileDialog = null;
        /// <summary>
        /// XML body built by GetTime and sent by BeginRequestStreamCallback; it stays null until
        /// GetTime runs, and then the send throws and is reported as a failure.
        /// </summary>
        private string _timedata;
        private string _ipaddr;
        private string _host;
        private string _port;

        /// <summary>
        /// Picks .avi output with a 2048-byte trailer instead of .stx output with a 232-byte
        /// trailer.
        /// </summary>
        private bool _megamode = false;

        public MainPage()
        {
            InitializeComponent();

            // Marks right clicks as handled, which keeps the Silverlight context menu from
            // opening.
            MouseRightButtonDown += (sender, e) => { e.Handled = true; };

            // Exposes the ScriptableMember methods to page JavaScript under this name.
            HtmlPage.RegisterScriptableObject("SDBackupControl", this);

            _ipaddr = HtmlPage.Document.DocumentUri.Host;
            _port = HtmlPage.Document.DocumentUri.Port.ToString();

            if (Environment.OSVersion.Platform.ToString().Equals("Win32NT"))
            {
                if (Environment.OSVersion.Version.ToString().Contains("5.1.2600"))
                {
                    // Only a bracketed IPv6 literal host contains ']', so only such hosts on this
                    // OS version are rewritten.
                    _ipaddr = _ipaddr.Replace("]","%254]");
                }
            }

            if(HtmlPage.Document.DocumentUri.AbsoluteUri.StartsWith("https"))
            {
                // The https form carries no port, so the request uses the scheme's default port,
                // not the page's.
                _host = "https://" + _ipaddr;
            }
            else
            {
                _host = "http://" + _ipaddr + ":" + _port;
            }


            if (Application.Current.Host.InitParams.ContainsKey("isMEGAMODE"))
            {
                // Equals is case-sensitive, so only the exact text "true" turns the mode on.
                if (Application.Current.Host.InitParams["isMEGAMODE"].Equals("true"))
                {
                    _megamode = true;
                }
                else
                {
                    _megamode = false;
                }
            }
            else
            {
                _megamode = false;
            }
              
        }

        [ScriptableMember()]
        public void DisableButton()
        {
            // The button has three visuals: Normal, Click (the pressed look) and Dim (disabled).
            SDBackupDim.Visibility = Visibility.Visible;
            SDBackupClick.Visibility = Visibility.Collapsed;
            SDBackupNormal.Visibility = Visibility.Collapsed;
        }

        [ScriptableMember()]
        public void EnableButton()
        {
            if (!_issaving)
            {
                SDBackupDim.Visibility = Visibility.Collapsed;
                SDBackupClick.Visibility = Visibility.Visible;
                SDBackupNormal.Visibility = Visibility.Visible;
            }   
        }

        /// <summary>
        /// Makes no request itself; the next Backup sends this text. Values go in as given, with no
        /// range check.
        /// </summary>
        [ScriptableMember()]
        public void GetTime(int fromyear, int frommonth, int fromday, int fromhour, int frommin, int fromsec,
                                                  int toyear,   int tomonth,   int today,    int tohour,   int tomin,   int tosec)
        {

            StringBuilder sb = new StringBuilder();

            sb.Append("<GetBackup>");
            sb.Append("<StartTime>");
            sb.Append("<Year>" + fromyear + "</Year>");
            sb.Append("<Month>" + frommonth + "</Month>");
            sb.Append("<Day>" + fromday + "</Day>");
            sb.Append("<Hour>" + fromhour + "</Hour>");
            sb.Append("<Min>" + frommin + "</Min>");
            sb.Append("<Sec>" + fromsec + "</Sec>");
            sb.Append("</StartTime>");
            sb.Append("<EndTime>");
            sb.Append("<Year>" + toyear + "</Year>");
            sb.Append("<Month>" + tomonth + "</Month>");
            sb.Append("<Day>" + today + "</Day>");
            sb.Append("<Hour>" + tohour + "</Hour>");
            sb.Append("<Min>" + tomin + "</Min>");
            sb.Append("<Sec>" + tosec + "</Sec>");
            sb.Append("</EndTime>");
            sb.Append("</GetBackup>");

            _timedata = sb.ToString();
            Debug.WriteLine(_timedata);


        }

        /// <summary>
        /// Silverlight only lets ShowDialog run from a user-started handler, which is why this is
        /// called from the mouse-up handler.
        /// </summary>
        void Backup()
        {
            _saveFileDialog = new SaveFileDialog();


            if (_megamode)
            {
                _saveFileDialog.Filter = Strings.AVI_FILE + "(*.avi)|*.avi";
                _saveFileDialog.DefaultExt = "avi";
            }
            else
            {
                _saveFileDialog.Filter = Strings.STX_FILE + "(*.stx)|*.stx";
                _saveFileDialog.DefaultExt = "stx";
            }


            if (_saveFileDialog.ShowDialog() == true)
            {
                SDBackupNormal.Visibility = Visibility.Collapsed;
                SDBackupClick.Visibility = Visibility.Collapsed;
                SDBackupDim.Visibility = Visibility.Visible;
                _issaving = true;                

                // The request runs in two asynchronous steps, getting the request stream and then
                // the response, each on a callback thread.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(_host + "/cgi-bin/stw.cgi"));

                request.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
                request.Method = "POST";
                request.BeginGetRequestStream(new AsyncCallback(BeginRequestStreamCallback), request);

            }

        }

        void BeginRequestStreamCallback(IAsyncResult asyncResult)
        {
            HttpWebRequest request = (HttpWebRequest)asyncResult.AsyncState;

            try
            {
                Stream outStream = request.EndGetRequestStream(asyncResult);

                // Reads _timedata when the stream is ready, so a GetTime call made after the click
                // but before this point is what gets sent.
                _sendrequest = _timedata;

                byte[] sendbyte = Encoding.UTF8.GetBytes(_sendrequest);

                outStream.Write(sendbyte, 0, sendbyte.Length);
                outStream.Close();

                request.BeginGetResponse(new AsyncCallback(BeginResponseCallback), request);
            }
            catch (Exception)
            {
                ShowSaveFail();
            }
        }

        private void ShowSaveFail()
        {
            // Callbacks run off the UI thread, so the alert and the visual changes are posted to
            // the Dispatcher.
            Dispatcher.BeginInvoke(delegate
            {
                _issaving = false;
                HtmlPage.Window.Alert(Strings.MESSAGEBOX_SAVEFAIL);
                SDBackupNormal.Opacity = 1;
                SDBackupClick.Opacity = 0;
                SDBackupNormal.Visibility = Visibility.Visible;
                SDBackupClick.Visibility = Visibility.Visible;
                SDBackupDim.Visibility = Visibility.Collapsed;
            });
        }

        void BeginResponseCallback(IAsyncResult asyncResult)
        {
            HttpWebRequest request = (HttpWebRequest)asyncResult.AsyncState;

            WebResponse response;
            Stream receiveStream;
            byte[] recvByte;
            try
            {
                response = request.EndGetResponse(asyncResult);

                receiveStream = response.GetResponseStream();

                // A ContentLength of -1 (unknown) makes this allocation throw, and ReadExactly
                // throws if the stream ends early; both land in the catch.
                recvByte = new byte[response.ContentLength];
                receiveStream.ReadExactly(recvByte, 0, recvByte.Length);
            }
            catch (Exception)
            {
                ShowSaveFail();
                return;
            }

            if (_megamode == false)
            {
                if (recvByte.Length < 232)
                {
                    ShowSaveFail();

                    return;
                }

                // Overwrites the first 232 bytes with the last 232. For a 1000-byte response,
                // bytes 768..999 move to 0..231, and the write below stores 768 bytes: the old
                // trailer, then bytes 232..767.
                for (int i = 0; i < 232; i++)
                {
                    recvByte[i] = recvByte[recvByte.Length - 232 + i];
                }

                // Reads bytes 228..231 as a little-endian 32-bit value; bytes 0x10, 0x27, 0x00,
                // 0x00 give 10000, and the lines below write it back in the same order.
                Int32 filesize = Convert.ToInt32(recvByte[228]) + Convert.ToInt32(recvByte[229] << 8) + Convert.ToInt32(recvByte[230] << 16) + Convert.ToInt32(recvByte[231] << 24);

                recvByte[228] = Convert.ToByte(filesize & 0xFF);
                recvByte[229] = Convert.ToByte((filesize >> 8) & 0xFF);
                recvByte[230] = Convert.ToByte((filesize >> 16) & 0xFF);
                recvByte[231] = Convert.ToByte((filesize >> 24) & 0xFF);
            }
            else
            {
                if (recvByte.Length < 2048)
                {

                    ShowSaveFail();

                    return;
                }


            }
            Dispatcher.BeginInvoke(delegate{
                try
                {
                    // OpenFile is done on the UI thread, inside the Dispatcher delegate.
                    Stream saveFilestream = _saveFileDialog.OpenFile();
                    if (_megamode == false)
                    {
                        saveFilestream.Write(recvByte, 0, recvByte.Length - 232);
                    }
                    else
                    {
                        // Puts the trailing 2048 bytes first, then the rest. For 5000 bytes this
                        // writes 2952..4999 and then 0..2951, keeping all 5000.
                        saveFilestream.Write(recvByte, recvByte.Length - 2048, 2048);
                        saveFilestream.Write(recvByte, 0, recvByte.Length - 2048);
                    }
                    saveFilestream.Flush();
                    saveFilestream.Close();
                    receiveStream.Close();
                    response.Close();

                    _issaving = false;
                    HtmlPage.Window.Alert(Strings.MESSAGEBOX_SAVEOK);
                }
                catch
                {
                    receiveStream.Close();
                    response.Close();

                    _issaving = false;
                    HtmlPage.Window.Alert(Strings.MESSAGEBOX_SAVEFAIL);
                }
                // Runs after both success and failure, so the button always returns to its normal,
                // clickable state.
                SDBackupNormal.Opacity = 1;
                SDBackupClick.Opacity = 0;
                SDBackupNormal.Visibility = Visibility.Visible;
                SDBackupClick.Visibility = Visibility.Visible;
                SDBackupDim.Visibility = Visibility.Collapsed;
            });


        }

        private void SDBackupNormal_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing swaps the visible image by opacity only; visibility is unchanged.
            SDBackupNormal.Opacity = 0;
            SDBackupClick.Opacity = 1;
        }

        private void SDBackupNormal_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            SDBackupNormal.Opacity = 1;
            SDBackupClick.Opacity = 0;

            // Page script gets a chance to push the selected range through GetTime before Backup
            // opens the dialog.
            HtmlPage.Window.Invoke("GetSelectedTime");

            Backup();
        }

    }
}
