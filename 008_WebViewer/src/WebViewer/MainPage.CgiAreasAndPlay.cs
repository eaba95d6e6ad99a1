/*
 * Converts area rectangles between camera XML and overlay shapes, and starts, pauses, resumes and
 * stops the streaming client. The Get methods parse XML already held in _xmldata into Rectangles
 * in _privacyRect or _imageAreaRect. The Set methods write those rectangles back as XML into
 * _xmldata, so _xmldata carries the data both ways. _megaMode and _iswide choose the scale and
 * vertical offset used by each pair, and both conversions must use the same values for a round
 * trip to give back the same numbers. StartLivePlay and StartSearch build the media sources,
 * connect on a BackgroundWorker and attach the sources to the media elements on completion, and
 * StopPlay undoes this. Client callbacks can arrive off the UI thread and reach controls through
 * Dispatcher.BeginInvoke.
 */
#pragma warning disable 1591
namespace WebViewer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    using System.Diagnostics;
    using System.ComponentModel;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Threading;
    using System.Windows.Browser;

    public partial class MainPage : UserControl
    {
        #region responses
        /// <summary>
        /// Exposed to page script, as are the other ScriptableMember methods. Removes up to 12
        /// smart-codec rectangles from TransformCanvas, then rebuilds them from the
        /// GetSmartCodecArea element in _xmldata. A missing or zero count attribute returns early
        /// and leaves the canvas without areas, since Convert.ToInt32 turns a null string into 0.
        /// Each SmartCodecArea element becomes a cyan, 30% opaque rectangle stored at slot
        /// _rectcount, and _rectcount ends as the number of areas read.
        /// </summary>
        [ScriptableMember]
        public void GetCGISmartCodecArea()
        {
            int count = 0;
            int index = 0;
            

            // Clears the old shapes before _rectcount is reset, so rectangles from an earlier read
            // do not stay on the canvas.
            for( int i = 0 ; i < 12 ; i++ )
                TransformCanvas.Children.Remove(_privacyRect[i]);

            _rectcount = 0;
            
            double offsetY = 0;
            
            // Device pixels per canvas pixel. The defaults divide a device x of 640 into a canvas
            // x of 100.
            double ratioX = 6.4;
            double ratioY = 6;
            
            // Mega mode 2 uses its own scale pair. Wide mode then overrides only the vertical
            // scale and adds a 152-pixel top offset.
            if (_megaMode == 2)
            {
                ratioX = 6;
                ratioY = 4.21875;
            }

            if (_iswide)
            {
                ratioY = 2.8125;
                offsetY = 152;
            }


            // ReadToFollowing only moves forward, so the elements must appear in the order read
            // here: AreaLeft, AreaTop, AreaRight, then AreaBottom.
            using (XmlReader reader = XmlReader.Create(new StringReader(_xmldata)))
            {
                reader.Read();
                // GetSmartCodecArea
                reader.ReadToFollowing("GetSmartCodecArea");
                count = Convert.ToInt32(reader.GetAttribute("count"));

                if (count == 0)
                    return;

                // SmartCodecArea

                reader.ReadToFollowing("SmartCodecArea");
                do
                {
                    index = _rectcount;
                    _privacyRect[index] = new Rectangle();

                    // AreaLeft
                    reader.ReadToFollowing("AreaLeft");
                    // ReadElementContentAsInt consumes the element, and the next ReadToFollowing
                    // continues from the position after it.
                    _privacyRect[index].SetValue(Canvas.LeftProperty, (reader.ReadElementContentAsInt() / ratioX));

                    // AreaTop
                    reader.ReadToFollowing("AreaTop");
                    // The offset is removed before scaling. In wide mode an AreaTop of 452 gives
                    // (452 - 152) / 2.8125 = 106.67.
                    _privacyRect[index].SetValue(Canvas.TopProperty, (reader.ReadElementContentAsInt() - offsetY) / ratioY);

                    // AreaRight
                    reader.ReadToFollowing("AreaRight");
                    // The device gives a right edge, and the canvas needs a width. With AreaLeft
                    // 640 and AreaRight 1280 at ratio 6.4, the left is 100 and the width is 200 -
                    // 100 = 100.
                    _privacyRect[index].Width = (reader.ReadElementContentAsInt() / ratioX) - (double)_privacyRect[index].GetValue(Canvas.LeftProperty);

                    // AreaBottom
                    reader.ReadToFollowing("AreaBottom");
                    // The bottom edge becomes a height in the same way. With ratio 6 and no
                    // offset, AreaTop 120 and AreaBottom 480 give a top of 20 and a height of 80 -
                    // 20 = 60.
                    _privacyRect[index].Height = ((reader.ReadElementContentAsInt() - offsetY) / ratioY) - (double)_privacyRect[index].GetValue(Canvas.TopProperty);

                    _privacyRect[_rectcount].Fill = new SolidColorBrush(Colors.Cyan);
                    _privacyRect[_rectcount].Stroke = new SolidColorBrush(Colors.Cyan);
                    _privacyRect[_rectcount].Opacity = 0.3;
                    
                    TransformCanvas.Children.Add(_privacyRect[_rectcount]);
                    // Counts the area only after it is added, so slot and count stay in step for
                    // the next iteration.
                    _rectcount++;

                }
                while (reader.ReadToFollowing("SmartCodecArea"));
            }
        }

        /// <summary>
        /// Serialises the first _rectcount rectangles in _privacyRect into XML elements named
        /// SmartCodecArea0, SmartCodecArea1 and so on, and stores the result in _xmldata. It uses
        /// the same scale and offset as GetCGISmartCodecArea, but multiplies where that method
        /// divides. With no rectangles, _xmldata becomes an empty string.
        /// </summary>
        [ScriptableMember]
        public void SetCGISmartCodecArea()
        {
            StringBuilder xmlBuffer = new StringBuilder();

            double offsetY = 0;
            
            double ratioX = 6.4;
            double ratioY = 6;
            
            if (_megaMode == 2)
            {
                ratioX = 6;
                ratioY = 4.21875;
            }

            if (_iswide)
            {
                ratioY = 2.8125;
                offsetY = 152;
            }

            for (int i = 0; i < _rectcount; i++)
            {
                xmlBuffer.AppendLine("<SmartCodecArea" + i + ">");
                xmlBuffer.Append("<Enabled>");
                // Inside this loop i is below _rectcount, so Enabled is written as 1.
                if (i < _rectcount)
                    xmlBuffer.Append(1);
                else
                    xmlBuffer.Append(0);
                xmlBuffer.Append("</Enabled>");
                xmlBuffer.Append("<AreaLeft>");
                if (i < _rectcount)
                    xmlBuffer.Append((int)((((double)_privacyRect[i].GetValue(Canvas.LeftProperty)) * ratioX)));
                else
                    xmlBuffer.Append(0);
                xmlBuffer.AppendLine("</AreaLeft>");

                xmlBuffer.Append("<AreaTop>");
                if (i < _rectcount)
                    xmlBuffer.Append((int)((((double)_privacyRect[i].GetValue(Canvas.TopProperty)) * ratioY)) + offsetY);
                else
                    xmlBuffer.Append(0);
                xmlBuffer.AppendLine("</AreaTop>");

                xmlBuffer.Append("<AreaRight>");
                if (i < _rectcount)
                {
                    // Rebuilds the device right edge from the left plus the width. Left 100 and
                    // width 100 at ratio 6.4 give 1280.
                    double val = (((double)_privacyRect[i].GetValue(Canvas.LeftProperty)) + _privacyRect[i].Width) * ratioX;
                    xmlBuffer.Append((int)val);
                }
                else
                    xmlBuffer.Append(0);
                xmlBuffer.AppendLine("</AreaRight>");

                xmlBuffer.Append("<AreaBottom>");
                if (i < _rectcount)
                {
                    // The bottom edge is top plus height, scaled, plus the offset. Top 20 and
                    // height 60 at ratio 6 give 480.
                    double val = (((double)_privacyRect[i].GetValue(Canvas.TopProperty)) + _privacyRect[i].Height) * ratioY + offsetY;
                    xmlBuffer.Append((int)val);
                }
                else
                    xmlBuffer.Append(0);
                xmlBuffer.AppendLine("</AreaBottom>");
                xmlBuffer.AppendLine("</SmartCodecArea" + i + ">");
            }

            _xmldata = xmlBuffer.ToString();
        }
        
        /// <summary>
        /// Rebuilds the four crop rectangles in _imageAreaRect from the GetUserArea element of
        /// _xmldata. The index attribute of each UserArea element chooses the slot directly, so a
        /// missing attribute gives slot 0. X and Y are scaled like the other areas. Width and
        /// Height are only divided by the scale, because they are sizes, and the vertical offset
        /// does not apply to them.
        /// </summary>
        [ScriptableMember]
        public void GetCGIUserCropArea()
        {
            int count = 0;
            int index = 0;
            
            // Only the four crop slots are taken off the canvas.
            for( int i = 0 ; i < 4 ; i++ )
                TransformCanvas.Children.Remove(_imageAreaRect[i]);

            _rectcount = 0;
            
            double offsetY = 0;
            
            double ratioX = 6.4;
            double ratioY = 6;

            if (_megaMode == 2)
            {
                ratioX = 6;
                ratioY = 4.21875;
            }
            
            if (_iswide)
            {
                ratioY = 2.8125;
                offsetY = 152;
            }


            using (XmlReader reader = XmlReader.Create(new StringReader(_xmldata)))
            {
                reader.Read();
                // GetUserArea
                reader.ReadToFollowing("GetUserArea");

                // UserArea
                reader.ReadToFollowing("UserArea");
                do
                {

                    // Convert.ToInt32 of a missing attribute gives 0, so such an entry overwrites
                    // slot 0.
                    index = Convert.ToInt32(reader.GetAttribute("index"));
                    _imageAreaRect[index] = new Rectangle();
                    
                    // Left
                    reader.ReadToFollowing("X");
                    _imageAreaRect[index].SetValue(Canvas.LeftProperty, (reader.ReadElementContentAsInt() / ratioX));

                    // Top
                    reader.ReadToFollowing("Y");
                    _imageAreaRect[index].SetValue(Canvas.TopProperty, (reader.ReadElementContentAsInt() - offsetY) / ratioY);

                    // Width
                    reader.ReadToFollowing("Width");
                    // A width of 640 device pixels at ratio 6.4 becomes 100 canvas pixels. No left
                    // edge is subtracted, unlike the smart-codec areas.
                    _imageAreaRect[index].Width = (reader.ReadElementContentAsInt() / ratioX);

                    // Height
                    reader.ReadToFollowing("Height");
                    _imageAreaRect[index].Height = (reader.ReadElementContentAsInt() / ratioY);

                    _imageAreaRect[index].Fill = new SolidColorBrush(Colors.Cyan);
                    _imageAreaRect[index].Stroke = new SolidColorBrush(Colors.Blue);
                    _imageAreaRect[index].StrokeThickness = 1;
                    _imageAreaRect[index].Opacity = 0.3;

                }
                while (reader.ReadToFollowing("UserArea"));
            }
        }

        /// <summary>
        /// Writes all four crop rectangles as UserArea1 to UserArea4, numbered from 1 while the
        /// slots run from 0. All four _imageAreaRect slots must hold a rectangle, because each one
        /// is read without a null check.
        /// </summary>
        [ScriptableMember]
        public void SetCGIUserCropArea()
        {
            StringBuilder xmlBuffer = new StringBuilder();

            double offsetY = 0;

            double ratioX = 6.4;
            double ratioY = 6;
            
            if (_megaMode == 2)
            {
                ratioX = 6;
                ratioY = 4.21875;
            }

            if (_iswide)
            {
                ratioY = 2.8125;
                offsetY = 152;
            }

            for (int i = 0; i < 4; i++)
            {
                xmlBuffer.AppendLine("<UserArea" + (i + 1) + ">");

                xmlBuffer.Append("<X>");
                xmlBuffer.Append((int)((((double)_imageAreaRect[i].GetValue(Canvas.LeftProperty)) * ratioX)));
                xmlBuffer.AppendLine("</X>");

                xmlBuffer.Append("<Y>");
                // As with the smart-codec top, the offset is added after truncation.
                xmlBuffer.Append((int)((((double)_imageAreaRect[i].GetValue(Canvas.TopProperty)) * ratioY)) + offsetY);
                xmlBuffer.AppendLine("</Y>");

                xmlBuffer.Append("<Width>");
                // Sizes are multiplied back without the offset. A width of 100 at ratio 6.4 gives
                // 640.
                double val = (_imageAreaRect[i].Width * ratioX);
                xmlBuffer.Append((int)val);
                xmlBuffer.AppendLine("</Width>");

                xmlBuffer.Append("<Height>");
                val = (_imageAreaRect[i].Height * ratioY);
                xmlBuffer.Append((int)val);
                xmlBuffer.AppendLine("</Height>");
                xmlBuffer.AppendLine("</UserArea" + (i + 1) + ">");
            }

            _xmldata = xmlBuffer.ToString();
        }
        
        /// <summary>
        /// Rebuilds motion-detection rectangles from the GetMDArea element of _xmldata, using up to
        /// 16 _privacyRect slots chosen by each ObjectArea index attribute. Unlike the other areas,
        /// the default scale is 4 in both directions, mega mode 2 and mega mode 3 each have their
        /// own pair, and wide mode still overrides the vertical scale and offset.
        /// </summary>
        [ScriptableMember]
        public void GetCGIMDArea()
        {
            int count = 0;
            int index = 0;
            
            for( int i = 0; i < 16 ; i++ )
                TransformCanvas.Children.Remove(_privacyRect[i]);

            _rectcount = 0;

            double offsetY = 0;

            // With no mega mode set, a device x of 400 becomes a canvas x of 100.
            double ratioX = 4;
            double ratioY = 4;

            if (_megaMode == 2)
            {
                ratioX = 6; 
                ratioY = 4.21875;
            }
            else if (_megaMode == 3)
            {
                ratioX = 6.4;
                ratioY = 6;
            }

            if (_iswide)
            {
                ratioY = 2.8125;
                offsetY = 152;
            }

            Debug.WriteLine("ratioX : " + ratioX + "ratioY : " + ratioY);

            using (XmlReader reader = XmlReader.Create(new StringReader(_xmldata)))
            {
                Debug.WriteLine("GetCGIMDArea() : " + _xmldata);
                // No initial Read is needed, because ReadToFollowing starts from the reader's
                // initial position.
                reader.ReadToFollowing("GetMDArea");
                count = Convert.ToInt32(reader.GetAttribute("count"));

                if (count == 0)
                    return;

                // ObjectArea
                reader.ReadToFollowing("ObjectArea");
                do
                {

                    index = Convert.ToInt32(reader.GetAttribute("index"));
                    _privacyRect[index] = new Rectangle();

                    // Left
                    reader.ReadToFollowing("X");
                    _privacyRect[index].SetValue(Canvas.LeftProperty, (reader.ReadElementContentAsInt() / ratioX));

                    // Top
                    reader.ReadToFollowing("Y");
                    // Y is kept in a local because its raw device value also decides below whether
                    // the area counts.
                    double y = reader.ReadElementContentAsInt();
                    _privacyRect[index].SetValue(Canvas.TopProperty, (y - offsetY) / ratioY);

                    // Width
                    reader.ReadToFollowing("Width");
                    _privacyRect[index].Width = (reader.ReadElementContentAsInt()) / ratioX;

                    // Height
                    reader.ReadToFollowing("Height");
                    _privacyRect[index].Height = (reader.ReadElementContentAsInt()) / ratioY;

                    _privacyRect[index].Fill = new SolidColorBrush(Colors.Cyan);
                    _privacyRect[index].Stroke = new SolidColorBrush(Colors.Cyan);
                    _privacyRect[index].StrokeThickness = 1;
                    _privacyRect[index].Opacity = 0.3;

                    // A raw Y of 0 marks an unused area. Its rectangle is still built but is not
                    // flagged valid or counted, so _rectcount counts only areas with a non-zero Y.
                    if (!y.Equals(0))
                    {
                        _IVandMDRectValid[index] = true;
                        ++_rectcount;
                    }
                }
                while (reader.ReadToFollowing("ObjectArea"));
            }
        }

        /// <summary>
        /// Writes four ObjectArea elements, numbered 0 to 3, into _xmldata. Each has two corner
        /// points: MDPoint0 is the top-left and MDPoint1 is the bottom-right, both in device units.
        /// NumPoint is 2 for slots flagged in _IVandMDRectValid and 0 otherwise. A null slot still
        /// produces an element, with every coordinate 0.
        /// </summary>
        [ScriptableMember]
        public void SetCGIMDArea()
        {
            StringBuilder xmlBuffer = new StringBuilder();

            double offsetY = 0;

            // The scale choice must match GetCGIMDArea's, or read-back areas shift or resize.
            double ratioX = 4;
            double ratioY = 4;

            if (_megaMode == 2)
            {
                ratioX = 6;
                ratioY = 4.21875;
            }
            else if (_megaMode == 3)
            {
                ratioX = 6.4;
                ratioY = 6;
            }

            if (_iswide)
            {
                ratioY = 2.8125;
                offsetY = 152;
            }

            for (int i = 0; i < 4; i++)
            {
                xmlBuffer.AppendLine("<ObjectArea" + i + ">");
                
                if (!_IVandMDRectValid[i])
                    xmlBuffer.Append("<NumPoint>0</NumPoint>");
                else
                    xmlBuffer.Append("<NumPoint>2</NumPoint>");

                xmlBuffer.Append("<MDPoint0>");
                xmlBuffer.Append("<PosX>");
                if (_privacyRect[i] == null)
                    xmlBuffer.Append("0");
                else
                    xmlBuffer.Append((int)((((double)_privacyRect[i].GetValue(Canvas.LeftProperty)) * ratioX)));
                xmlBuffer.AppendLine("</PosX>");
                
                xmlBuffer.Append("<PosY>");
                if (_privacyRect[i] == null)
                    xmlBuffer.Append("0");
                else
                    xmlBuffer.Append((int)((((double)_privacyRect[i].GetValue(Canvas.TopProperty)) * ratioY)) + offsetY);
                xmlBuffer.AppendLine("</PosY>");
                xmlBuffer.Append("</MDPoint0>");
                xmlBuffer.Append("<MDPoint1>");
                xmlBuffer.Append("<PosX>");
                if (_privacyRect[i] == null)
                    xmlBuffer.Append("0");
                else
                    xmlBuffer.Append((int)(((((double)_privacyRect[i].GetValue(Canvas.LeftProperty)) + _privacyRect[i].Width) * ratioX)));
                xmlBuffer.AppendLine("</PosX>");
                
                xmlBuffer.Append("<PosY>");
                if (_privacyRect[i] == null)
                    xmlBuffer.Append("0");
                else
                    xmlBuffer.Append((int)(((((double)_privacyRect[i].GetValue(Canvas.TopProperty)) + _privacyRect[i].Height) * ratioY)) + offsetY);
                xmlBuffer.AppendLine("</PosY>");
                xmlBuffer.Append("</MDPoint1>");
                xmlBuffer.AppendLine("</ObjectArea" + i + ">");
            }
            
            // Replaces every occurrence of the full scaled control width with that value minus
            // one, anywhere in the buffer text. With Width 640 and ratio 4, each "2560" becomes
            // "2559", which pulls an edge lying exactly on the scaled width one pixel in.
            xmlBuffer.Replace((this.Width * ratioX).ToString(), ((this.Width * ratioX)-1).ToString());

            _xmldata = xmlBuffer.ToString();
            Debug.WriteLine("SetMDArea() : " + _xmldata);
        }
        
        #endregion
        
        #region IVScriptableObject

        /// <summary>
        /// Only the value 1 shows the button. Any other value collapses it.
        /// </summary>
        [ScriptableMember]
        public void SetTalkButtonVisible(int visible)
        {
            this.TalkBtn.Visibility = (visible == 1) ? Visibility.Visible : Visibility.Collapsed;
        }

        [ScriptableMember]
        public void SetListenButtonVisible(int visible)
        {
            this.ListenBtn.Visibility = (visible == 1) ? Visibility.Visible : Visibility.Collapsed;

        }

        [ScriptableMember]
        public void SetFullScreenButtonVisible(int visible)
        {
            // Keeps the raw value so other code can tell whether the full-screen button should be
            // shown.
            _bIsFullScreenBtnVisible = visible;
            this.FullScreenBtn.Visibility = (visible == 1) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Only stores the mode. It takes effect when the area methods next choose their scale, so
        /// it must be set before calling them.
        /// </summary>
        [ScriptableMember]
        public void SetMegaMode(int mode)
        {
            _megaMode = mode;
        }

        #endregion

        #region Live Mode

        /// <summary>
        /// Builds the video source, and the audio source unless _isNoAudio is set, for the current
        /// codec. It then creates a new VNPClient, wires its events, and connects on a
        /// BackgroundWorker so the blocking Start call runs off the UI thread. The completion
        /// handler runs on the thread that started the worker. It attaches the sources to VNPViewer
        /// and VNPSound, or, for MJPEG, switches to VNPJpgViewer and starts the decode thread.
        /// </summary>
        private void StartLivePlay()
        {
            // Hides any previous temperature reading until a new one arrives.
            TemperatureDisplay.Visibility = Visibility.Collapsed;
            // With no known video codec there is nothing to decode, so the page reports failure
            // and tears down.
            if (_videoCodecType == SELRELIA.DRAMEREL.VNPStreamer.CodecType.NONE)
            {
                MessageBox.Show(WebViewer.Resources.Strings.FAILURE);
                Debug.WriteLine("StopPlay() : 5");
                StopPlay();
                return;
            }

            if (_videoCodecType == SELRELIA.DRAMEREL.VNPStreamer.CodecType.H264)
            {
                // The model init parameter chooses the video source arguments. The second model
                // group gets no audio source here.
                if (Application.Current.Host.InitParams["model"].Equals("SNP-3120V")
                    || Application.Current.Host.InitParams["model"].Equals("SNV-3120")
                    || Application.Current.Host.InitParams["model"].Equals("SNP-3120VH")
                    || Application.Current.Host.InitParams["model"].Equals("SNP-3120")
                    || Application.Current.Host.InitParams["model"].Equals("SPE-1600R")
                      || Application.Current.Host.InitParams["model"].Equals("SPE-400")
                    || Application.Current.Host.InitParams["model"].Equals("SPE-100"))
                {
                    _VNPMediaVideoSource = new SELRELIA.DRAMEREL.VNPMedia.VNPMediaVideoStreamSource(_width, _height, _videoCodecType, 100, 2000000, false);
                    if (!_isNoAudio)
                        _VNPMediaAudioSource = new SELRELIA.DRAMEREL.VNPMedia.VNPMediaAudioStreamSource(_audioCodecType, 100);
                }
                else if(Application.Current.Host.InitParams["model"].Equals("SNB-1000") || Application.Current.Host.InitParams["model"].Equals("SND-1010"))
                {
                    _VNPMediaVideoSource = new SELRELIA.DRAMEREL.VNPMedia.VNPMediaVideoStreamSource(_width, _height, _videoCodecType, 100, 1500000, true);
                }
                else
                {
                    _VNPMediaVideoSource = new SELRELIA.DRAMEREL.VNPMedia.VNPMediaVideoStreamSource(_width, _height, _videoCodecType, 100, 1000000, false);
                    if (!_isNoAudio)
                        _VNPMediaAudioSource = new SELRELIA.DRAMEREL.VNPMedia.VNPMediaAudioStreamSource(_audioCodecType, 100);
                }
                // A low H.264 frame rate of 1 to 5 fps sets SetPrevCount(30). A rate of 0 or above
                // 5 leaves the source's default.
                if (_h264fps > 0 && _h264fps <= 5)
                {
                    _VNPMediaVideoSource.SetPrevCount(30);
                }
            }
            else
            {
                _VNPMediaVideoSource = new SELRELIA.DRAMEREL.VNPMedia.VNPMediaVideoStreamSource(_width, _height, _videoCodecType, 100);
                if (!_isNoAudio)
                    _VNPMediaAudioSource = new SELRELIA.DRAMEREL.VNPMedia.VNPMediaAudioStreamSource(_audioCodecType, 100);
            }
        

            _VNPClient = new SELRELIA.DRAMEREL.VNPStreamer.VNPClient();

            // The client passes decoded frames straight to the sources' OnVideo and OnAudio
            // handlers. StopPlay removes these same handlers.
            _VNPClient.OnVideoFrameCompleted += new SELRELIA.DRAMEREL.VNPStreamer.VNPClient.OnVideoFrameCompletedHandler(_VNPMediaVideoSource.OnVideo);
            if (!_isNoAudio)
                _VNPClient.OnAudioFrameCompleted += new SELRELIA.DRAMEREL.VNPStreamer.VNPClient.OnAudioFrameCompletedHandler(_VNPMediaAudioSource.OnAudio);

            _VNPClient.OnEventOccurred += new SELRELIA.DRAMEREL.VNPStreamer.VNPClient.OnEventOccurredHandler(OnEvent);
            _VNPClient.OnDisconnected += new SELRELIA.DRAMEREL.VNPStreamer.VNPClient.OnDisconnectedHandler(OnDisconnect);
            _VNPClient.OnFrameTimeDisplayed += new SELRELIA.DRAMEREL.VNPStreamer.VNPClient.OnFrameTimeDisplayedHandler(OnFrameTimeDisplayed);
            _VNPClient.OnCommandResponsed += new SELRELIA.DRAMEREL.VNPStreamer.VNPClient.OnResponseHandler(OnCommandResponsed);
            _VNPClient.OnPresetListReceived += new SELRELIA.DRAMEREL.VNPStreamer.VNPClient.OnPresetListReceivedHandler(OnPresetListReceived);
            _VNPClient.OnAreazoomPositionReceived += new SELRELIA.DRAMEREL.VNPStreamer.VNPClient.OnAreazoomPositionReceivedHandler(OnAreazoomPositionReceived);
            _VNPClient.OnTemperatureReceived += new SELRELIA.DRAMEREL.VNPStreamer.VNPClient.OnTemperatureReceivedHandler(_VNPClient_OnTemperatureReceived);
            _VNPMediaVideoSource.OnError += new SELRELIA.DRAMEREL.VNPMedia.VNPMediaVideoStreamSource.OnErrorHandler(VNPClient_OnError);

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += delegate(object s, DoWorkEventArgs e)
            {
                // The request mask always includes VIDEO and adds LISTEN only when an audio codec
                // is known.
                _VNPClient.Start((int)SELRELIA.DRAMEREL.VNPStreamer.MediaRequestMode.VIDEO | ((_audioCodecType == SELRELIA.DRAMEREL.VNPStreamer.CodecType.NONE) ? 0 : (int)SELRELIA.DRAMEREL.VNPStreamer.MediaRequestMode.LISTEN), _ipAddress, _devicePort, _profileID, _username, _password);
                Debug.WriteLine("CONNNECT OK.....");
            };

            bw.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs e)
            {
                // Sources can be cleared by StopPlay while the worker is connecting. In that case
                // playback is abandoned and flagged as failed.
                if (_VNPMediaVideoSource == null)
                {
                    Debug.WriteLine("No VNP Video Source!");
                    Debug.WriteLine("StopPlay() : 6");
                    StopPlay();
                    _isFailedPlay = true;
                }
                else
                {
                    // If attaching or playing a source throws, the stream is torn down, flagged as
                    // failed, and after a 3-second pause the page's Refresh script function is
                    // called.
                    try
                    {
                        VNPViewer.SetSource(_VNPMediaVideoSource);
                        VNPViewer.Play();


                        if (!_isNoAudio)
                        {
                            VNPSound.SetSource(_VNPMediaAudioSource);
                            VNPSound.Play();
                        }
                    }
                    catch
                    {
                        Debug.WriteLine("StopPlay() : 7");
                        StopPlay();
                        _isFailedPlay = true;
                        Debug.WriteLine("ERRoRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRR!");
                        Thread.Sleep(3000);
                        HtmlPage.Window.Invoke("Refresh", "");
                    }

                    if (_videoCodecType == SELRELIA.DRAMEREL.VNPStreamer.CodecType.MJPEG)
                    {
                        VNPViewer.Visibility = Visibility.Collapsed;
                        VNPJpgViewer.Visibility = Visibility.Visible;

                        // Clears the decode-error flag and sets _isRunning before the decode
                        // thread starts. StopPlay clears _isRunning again. The thread is a
                        // background thread, so it does not keep the application alive.
                        _isJpegDecodeError = false;
                        _isRunning = true;
                        _jpegDecoder = new Thread(DecodeAndRenderJPEGFrame);
                        _jpegDecoder.IsBackground = true;
                        _jpegDecoder.Start();
                    }
                    else
                    {
                        VNPViewer.Visibility = Visibility.Visible;
                        VNPJpgViewer.Visibility = Visibility.Collapsed;
                    }
                }
            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Queued on the dispatcher, so the media stop runs on the UI thread after the current
        /// work. _VNPClient must still be set when it runs.
        /// </summary>
        private void PauseLivePlay()
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                _VNPClient.MediaStop();
            });
        }

        private void ResumeLivePlay()
        {
            TemperatureDisplay.Visibility = Visibility.Collapsed;
            this.Dispatcher.BeginInvoke(() =>
            {
                // Asks the client for the current profile again. It uses the raw mask 1, plus 2
                // when an audio codec is known, instead of the MediaRequestMode members used in
                // StartLivePlay.
                _VNPClient.ChangeProfile(1 | (_audioCodecType == SELRELIA.DRAMEREL.VNPStreamer.CodecType.NONE ? 0 : 2), _profileID);
            });
        }

        #endregion

        #region Search Mode

        /// <summary>
        /// Sets up playback for search mode. It uses smaller source arguments than live mode and
        /// always uses an AAC audio source. The connection itself is made by PlaybackWorker_DoWork.
        /// No VNPClient events are wired here, and the completion handler does not check for a null
        /// source as the live path does.
        /// </summary>
        private void StartSearch()
        {
            if (_videoCodecType == SELRELIA.DRAMEREL.VNPStreamer.CodecType.NONE)
            {
                MessageBox.Show(WebViewer.Resources.Strings.FAILURE);
                Debug.WriteLine("StopPlay() : 9");
                StopPlay();
                return;
            }

            if (_videoCodecType == SELRELIA.DRAMEREL.VNPStreamer.CodecType.H264)
            {
                _VNPMediaVideoSource = new SELRELIA.DRAMEREL.VNPMedia.VNPMediaVideoStreamSource(_width, _height, _videoCodecType, 15, 3000000, false);
                if (!_isNoAudio)
                    _VNPMediaAudioSource = new SELRELIA.DRAMEREL.VNPMedia.VNPMediaAudioStreamSource(SELRELIA.DRAMEREL.VNPStreamer.CodecType.AAC, 100);
                // H.264 search playback always uses 15, unlike the live path, which sets this only
                // at low frame rates.
                _VNPMediaVideoSource.SetPrevCount(15);
            }
            else
            {
                _VNPMediaVideoSource = new SELRELIA.DRAMEREL.VNPMedia.VNPMediaVideoStreamSource(_width, _height, _videoCodecType, 15);
                if (!_isNoAudio)
                    _VNPMediaAudioSource = new SELRELIA.DRAMEREL.VNPMedia.VNPMediaAudioStreamSource(SELRELIA.DRAMEREL.VNPStreamer.CodecType.AAC, 50);
            }

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(PlaybackWorker_DoWork);

            bw.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs e)
            {
                VNPViewer.SetSource(_VNPMediaVideoSource);
                VNPViewer.Play();
                if (!_isNoAudio)
                {
                    // Forces full volume for search audio before it starts.
                    VNPSound.Volume = 1;
                    VNPSound.SetSource(_VNPMediaAudioSource);
                    VNPSound.Play();
                }

                if (_videoCodecType == SELRELIA.DRAMEREL.VNPStreamer.CodecType.MJPEG)
                {
                    VNPViewer.Visibility = Visibility.Collapsed;
                    VNPJpgViewer.Visibility = Visibility.Visible;
                    _isRunning = true;
                    _jpegDecoder = new Thread(DecodeAndRenderJPEGFrame);
                    _jpegDecoder.IsBackground = true;
                    _jpegDecoder.Start();
                }
                else
                {
                    VNPViewer.Visibility = Visibility.Visible;
                    VNPJpgViewer.Visibility = Visibility.Collapsed;
                }
            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Tears down in a fixed order. It detaches the frame handlers, stops the client, detaches
        /// the other events and drops the client. It then stops both media elements and closes and
        /// releases both sources. A non-null _VNPClient requires _VNPMediaVideoSource to be set
        /// too, because the detach lines read it without a check. Calling it again with everything
        /// cleared only stops the media elements.
        /// </summary>
        private void StopPlay()
        {
            if (_VNPClient != null)
            {
                // Removing a newly created delegate works because delegate equality compares
                // target and method. Detaching first means the client no longer forwards frames to
                // sources that are closed further down.
                _VNPClient.OnVideoFrameCompleted -= new SELRELIA.DRAMEREL.VNPStreamer.VNPClient.OnVideoFrameCompletedHandler(_VNPMediaVideoSource.OnVideo);
                if (!_isNoAudio)
                    _VNPClient.OnAudioFrameCompleted -= new SELRELIA.DRAMEREL.VNPStreamer.VNPClient.OnAudioFrameCompletedHandler(_VNPMediaAudioSource.OnAudio);

                Debug.WriteLine("Stop() : 7");
                _VNPClient.Stop();

                _VNPClient.OnEventOccurred -= new SELRELIA.DRAMEREL.VNPStreamer.VNPClient.OnEventOccurredHandler(OnEvent);
                _VNPClient.OnDisconnected -= new SELRELIA.DRAMEREL.VNPStreamer.VNPClient.OnDisconnectedHandler(OnDisconnect);
                _VNPClient.OnFrameTimeDisplayed -= new SELRELIA.DRAMEREL.VNPStreamer.VNPClient.OnFrameTimeDisplayedHandler(OnFrameTimeDisplayed);
                _VNPClient.OnCommandResponsed -= new SELRELIA.DRAMEREL.VNPStreamer.VNPClient.OnResponseHandler(OnCommandResponsed);
                _VNPClient.OnPresetListReceived -= new SELRELIA.DRAMEREL.VNPStreamer.VNPClient.OnPresetListReceivedHandler(OnPresetListReceived);
                _VNPClient.OnAreazoomPositionReceived -= new SELRELIA.DRAMEREL.VNPStreamer.VNPClient.OnAreazoomPositionReceivedHandler(OnAreazoomPositionReceived);
                _VNPClient.OnTemperatureReceived -= new SELRELIA.DRAMEREL.VNPStreamer.VNPClient.OnTemperatureReceivedHandler(_VNPClient_OnTemperatureReceived);
                _VNPMediaVideoSource.OnError -= new SELRELIA.DRAMEREL.VNPMedia.VNPMediaVideoStreamSource.OnErrorHandler(VNPClient_OnError);
                _VNPMediaVideoSource.OnFrameTimeDisplayed -= new SELRELIA.DRAMEREL.VNPMedia.VNPMediaVideoStreamSource.OnFrameTimeDisplayedHandler(OnFrameTimeDisplayed);

                _VNPClient = null;
            }

            Debug.WriteLine("Stop() : 8");
            VNPViewer.Stop();
            if (!_isNoAudio)
            {
                Debug.WriteLine("Stop() : 9");
                VNPSound.Stop();
            }
            
            // Clears _isRunning and drops the thread reference. The thread is not joined.
            _isRunning = false;
            _jpegDecoder = null;

            if (_VNPMediaVideoSource != null)
            {
                _VNPMediaVideoSource.Close();
                _VNPMediaVideoSource = null;
            }

            // The audio source is closed only when audio is in use, matching how it was created.
            if (!_isNoAudio)
            {
                if (_VNPMediaAudioSource != null)
                {
                    _VNPMediaAudioSource.Close();
                    _VNPMediaAudioSource = null;
                }
            }
        }

        #endregion

        #region events
        /// <summary>
        /// Alarm input, analytics rule start and motion start events draw a yellow 5-pixel frame
        /// over the whole control in live mode. All other event types, and any event in other page
        /// modes, are ignored. The drawing is queued onto the UI thread because the client raises
        /// events from its own thread.
        /// </summary>
        private void OnEvent(SELRELIA.DRAMEREL.VNPStreamer.EventType evtType, int alarmPort)
        {
            // DIDO, IVA, MD : alarm
            if (evtType == SELRELIA.DRAMEREL.VNPStreamer.EventType.EVENT_ALARM || evtType == SELRELIA.DRAMEREL.VNPStreamer.EventType.IV_RULEEVENT_START || evtType == SELRELIA.DRAMEREL.VNPStreamer.EventType.MOTION_DETECTION_START)
            {
                if (_pageMode == PageMode.Live)
                {
                    this.Dispatcher.BeginInvoke(() => 
                    {
                        // alarm for live image
                        SetEventClear();
                        _eventrect = new Rectangle();
                        // Not hit-testable, so mouse input passes through the frame to the
                        // controls beneath.
                        _eventrect.IsHitTestVisible = false;
                        _eventrect.Fill = new SolidColorBrush(Colors.Transparent);
                        _eventrect.Stroke = new SolidColorBrush(Colors.Yellow);
                        _eventrect.StrokeThickness = 5;
                        _eventrect.Width = Width;
                        _eventrect.Height = Height;
                        LayoutRoot.Children.Add(_eventrect);
                    });
                }
            }
        }

        /// <summary>
        /// Shows a sensor reading and schedules a reconnect 10 seconds later. The raw value is
        /// offset by 20000 in hundredths of a degree, so 22550 displays as 25.5°C. Each reading
        /// starts its own reconnect thread. Nulling _lowTemp only drops the reference and does not
        /// stop a thread already running.
        /// </summary>
        private void _VNPClient_OnTemperatureReceived(int temperature)
        {
            _lowTemp = null;

            this.Dispatcher.BeginInvoke(() => {
                this.TemperatureDisplay.Text = String.Format("Current Sensor : {0:0.0}°C", (double)(temperature - 20000) / 100);
                this.TemperatureDisplay.Visibility = Visibility.Visible;
            });

            _lowTemp = new Thread(LowTempReconnect);
            _lowTemp.IsBackground = true;
            _lowTemp.Start();
        }

        /// <summary>
        /// Runs on the background thread started above. It waits there, then restarts live play on
        /// the UI thread with a full StopPlay and StartLivePlay.
        /// </summary>
        private void LowTempReconnect()
        {
            Thread.Sleep(10000);
            this.Dispatcher.BeginInvoke(() =>
            {
                StopPlay();
                StartLivePlay();
            });
        }

        // zoom of 1x .. 12x in the camera's units, as DrawOverlay_MouseLeftButtonUp sends it
        static readonly int[] AREAZOOM_STEPS = { 32772, 34010, 34558, 34894, 35134, 35322, 35476, 35608, 35720, 35818, 35900, 35952 };

        /// <summary>
        /// Stores the camera's reported area-zoom position in SetAreaZoom's units, on the UI
        /// thread. In _AZMode 0, x of 1000 gives a pan of 9.375, y of 1000 gives a tilt of 6.25,
        /// and the raw zoom has 0x8000 (32768) added. Other modes keep the values as received.
        /// </summary>
        private void OnAreazoomPositionReceived(int mode, int x, int y, int zoom)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                // in SetAreaZoom's units: VNPClient converts those of _AZMode 0 for the camera
                _curPan = _AZMode == 0 ? x * 0.009375 : x;
                _curTilt = _AZMode == 0 ? y * 0.01125 - 5 : y;
                _curZoom_org = _AZMode == 0 ? zoom + 0x8000 : zoom;
                // The zoom level is the count of steps at or below the raw zoom, and never less
                // than 1. A raw 32772 matches one step, so the level is 1. A raw 34010 gives level
                // 2.
                _curZoom = Math.Max(1, AREAZOOM_STEPS.Count(step => step <= _curZoom_org));
                // The first reply after a new area-zoom request resets the position history. Slot
                // 0 then holds this position, and the index restarts at 0.
                if (_isNewAreazoomRequestSent)
                {
                    _isNewAreazoomRequestSent = false;
                    _nPTZindex = 0;
                    _nStepPT[0, 0] = _curPan;
                    _nStepPT[0, 1] = _curTilt;
                    _nStepZ[0] = _curZoom_org;
                }
                // DisableAreaZoomMove is called with false once the position is stored, whether or
                // not a request was pending.
                DisableAreaZoomMove(false);
            });
        }

        #endregion
    }
}
#pragma warning restore 1591
