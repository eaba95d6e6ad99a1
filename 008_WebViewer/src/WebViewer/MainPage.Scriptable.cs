/*
 * Gives browser script (through ScriptableMember) control of the viewer's drawing overlays, stream
 * and camera. Most of the drawing-mode methods here set the same shared flags: _isShape,
 * _isDrawingPolygon, _isDrawingVLine, _isDrawingAreaZoom and _isDrawingMaskPolygon. Several of
 * them also show or hide the same rule shapes on TransformCanvas: virtual lines with their arrows,
 * defined areas, the entire-area rectangle and the two object-size rectangles. LivePlay,
 * ChangeProfile and SearchReady store connection and codec settings, then reset digital zoom and
 * pan before starting or changing a stream. PTZ, preset, focus, area-zoom and search-playback
 * calls go to _VNPClient with little or no local state change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Browser;
using System.Net.NetworkInformation;
using System.Diagnostics;

using SELRELIA.DRAMEREL.VNPMedia;
using SELRELIA.DRAMEREL.VNPStreamer;

namespace WebViewer
{
    public partial class MainPage : UserControl
    {
        #region Play "Privacy Zone" From Start-up


        /// <summary>
        /// Hides the entire-area rectangle, every virtual line with its arrows, every defined area
        /// and both object-size rectangles. It then puts the privacy rectangles back on top and
        /// switches to shape mode with the other drawing modes off.
        /// </summary>
        [ScriptableMember]
        public void DoPrivacyZone()
        {
            EntireRuleRect.Visibility = System.Windows.Visibility.Collapsed;

            foreach (VLine rectTemp in _vLine)
            {
                if (rectTemp != null)
                {
                    rectTemp._polygonPath2.Visibility = System.Windows.Visibility.Collapsed;

                    foreach (Path arrowTemp in rectTemp._ObjectArrow)
                    {
                        if (arrowTemp != null)
                            arrowTemp.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }

            foreach (DefArea rectTemp in _defArea)
            {
                if (rectTemp != null)
                    rectTemp._polygonPath.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (_os_rect1 != null)
                _os_rect1.Visibility = System.Windows.Visibility.Collapsed;

            if (_os_rect2 != null)
                _os_rect2.Visibility = System.Windows.Visibility.Collapsed;

            if (_pageMode == PageMode.IVandMDRule)
            {
                // In IVandMDRule mode the shared _rect is taken off the canvas before the privacy
                // rectangles are restacked.
                if (TransformCanvas.Children.Contains(_rect))
                    TransformCanvas.Children.Remove(_rect);

                // Walks 0x10 (16) privacy slots. Removing and re-adding each non-null rectangle
                // moves it to the end of Children, so it is drawn above anything added to the
                // canvas earlier.
                for (int i = 0; i < 0x10; i++)
                {
                    TransformCanvas.Children.Remove(_privacyRect[i]);

                    if (_privacyRect[i] != null)
                        TransformCanvas.Children.Add(_privacyRect[i]);
                }

            }

            // Shape mode stays on, while polygon, line, area-zoom and mask drawing are all
            // switched off.
            _isShape = true;

            _isDrawingPolygon = false;
            _isDrawingVLine = false;
            _isDrawingAreaZoom = false;

            //--Added for Mask Type, 2012.9.5
            _isDrawingMaskPolygon = false;
        }

        // Mask Polygon Drawing
        [ScriptableMember]
        public void DoMaskPolygon()
        {
            // Enters mask-drawing mode and prepares a mask polygon slot with an empty green
            // outline on the canvas. The entire-area rectangle is hidden even when the call
            // returns early.
            EntireRuleRect.Visibility = System.Windows.Visibility.Collapsed;

            // A repeat call while a mask is already being drawn does nothing more, so a second
            // slot is not taken for the same drawing.
            if (_isDrawingMaskPolygon)
                return;

            _isShape = false;

            _isDrawingPolygon = false;
            _isDrawingVLine = false;
            _isDrawingAreaZoom = false;

            _isDrawingMaskPolygon = true;


            // A new slot is prepared only while fewer than _maxMaskPolygon masks exist. At the
            // limit, the mode flags are still switched but no polygon is created.
            if (_maskPolygonCount < _maxMaskPolygon)
            {

                // Picks the first slot that is empty or holds an invalid polygon. For example, if
                // slots 0 and 1 are valid and slot 2 is invalid, slot 2 is reused. If no slot
                // matches, _currentMaskPolygon keeps its previous value.
                for (int i = 0; i < _maxMaskPolygon; i++)
                {
                    if ((_maskPolygon[i] != null) && (_maskPolygon[i]._isValid == false))
                    {
                        _currentMaskPolygon = i;
                        break;
                    }
                    else if (_maskPolygon[i] == null)
                    {
                        _currentMaskPolygon = i;
                        break;
                    }
                }

                // A fresh DefArea replaces whatever was in the chosen slot. Its id is the slot
                // index, so the two stay in step.
                _maskPolygon[_currentMaskPolygon] = new DefArea();

                _maskPolygon[_currentMaskPolygon].id = _currentMaskPolygon;

                // Starts as an open, unfilled figure, not yet marked valid, with its polyline
                // counter at zero.
                _maskPolygon[_currentMaskPolygon]._isValid = false;
                _maskPolygon[_currentMaskPolygon]._pf.IsFilled = false;
                _maskPolygon[_currentMaskPolygon]._pf.IsClosed = false;

                _maskPolygon[_currentMaskPolygon]._polylineCount = 0;

                // Puts the figure into the geometry and the geometry into the path, so points
                // later added to _pf show up in the drawn path.
                _maskPolygon[_currentMaskPolygon]._pg.Figures.Add(_maskPolygon[_currentMaskPolygon]._pf);
                _maskPolygon[_currentMaskPolygon]._polygonPath.Data = _maskPolygon[_currentMaskPolygon]._pg;

                _maskPolygon[_currentMaskPolygon]._polygonPath.Stroke = new SolidColorBrush(Colors.Green);
                _maskPolygon[_currentMaskPolygon]._polygonPath.StrokeThickness = 3;


                // The path must be on TransformCanvas to be seen; it is drawn with a 3-pixel green
                // stroke.
                TransformCanvas.Children.Add(_maskPolygon[_currentMaskPolygon]._polygonPath);
            }

        }

        #endregion

        /// <summary>
        /// Stops any PTZ motion, then enters area-zoom mode with shape mode on and the other
        /// drawing modes off. It marks a new area-zoom request as sent and asks the device for the
        /// current area-zoom position; the reply is not handled in this method.
        /// </summary>
        [ScriptableMember]
        public void DoAreaZoom()
        {
            PtzStop(0);

            _isNewAreazoomRequestSent = true;

            _isShape = true;

            _isDrawingPolygon = false;
            _isDrawingVLine = false;
            _isDrawingAreaZoom = true;

            //--Added for Mask Type, 2012.9.6 
            _isDrawingMaskPolygon = false;

            _VNPClient.SendGetAreaZoomPositionRequest();

            // Shrinks the area-zoom dot to 6 by 6 and sets _isAZMoving.
            DisableAreaZoomMove(true);
        }

        [ScriptableMember]
        public void DoLockDrawing()
        {
            // Switches off every drawing mode and both object-size flags, leaving no shape
            // editable. DisplayIVRule ends by calling this.
            _isShape = false;

            _isDrawingPolygon = false;
            _isDrawingVLine = false;
            _isDrawingAreaZoom = false;

            //--Added for Mask Type, 2012.9.6 
            _isDrawingMaskPolygon = false;

            _isobj1 = false;
            _isobj2 = false;
        }

        /// <summary>
        /// Hides the line and area rules and shows both object-size rectangles. It then replaces
        /// the first object-size rectangle with a new draggable one at the given position.
        /// </summary>
        [ScriptableMember]
        public void DoObjectSize1(int x, int y, int width, int height)
        {
            EntireRuleRect.Visibility = System.Windows.Visibility.Collapsed;

            foreach (VLine rectTemp in _vLine)
            {
                if (rectTemp != null)
                {
                    rectTemp._polygonPath2.Visibility = System.Windows.Visibility.Collapsed;

                    foreach (Path arrowTemp in rectTemp._ObjectArrow)
                    {
                        if (arrowTemp != null)
                            arrowTemp.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }

            foreach (DefArea rectTemp in _defArea)
            {
                if (rectTemp != null)
                    rectTemp._polygonPath.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (_os_rect1 != null)
                _os_rect1.Visibility = System.Windows.Visibility.Visible;

            if (_os_rect2 != null)
                _os_rect2.Visibility = System.Windows.Visibility.Visible;

            // The range check comes after the visibility changes, so an out-of-range call such as
            // x = 321 still hides the rules and shows the rectangles. Width and height are not
            // checked.
            if (x > 320 || y > 256 || x < 0 || y < 0)
                return;

            _isShape = false;

            _isDrawingPolygon = false;
            _isDrawingVLine = false;
            _isDrawingAreaZoom = false;
            //--Added for Mask Type, 2012.9.6 
            _isDrawingMaskPolygon = false;

            // The old rectangle is taken off the canvas before its field is replaced; otherwise it
            // would stay drawn with nothing referring to it.
            TransformCanvas.Children.Remove(_os_rect1);
            _os_rect1 = new Rectangle();

            // The cast matters because Canvas.Left and Canvas.Top are double-typed attached
            // properties, and SetValue takes an object.
            _os_rect1.SetValue(Canvas.LeftProperty, (double)x);
            _os_rect1.SetValue(Canvas.TopProperty, (double)y);
            _os_rect1.Width = width;
            _os_rect1.Height = height;

            _os_rect1.Stroke = new SolidColorBrush(Colors.Blue);
            _os_rect1.StrokeThickness = 3;
            // Semi-transparent fill (opacity 0.5) keeps the video visible under the rectangle.
            _os_rect1.Fill = new SolidColorBrush(Colors.Brown);
            _os_rect1.Opacity = 0.5;

            TransformCanvas.Children.Add(_os_rect1);
            _isobj1 = true;

            // Makes the new rectangle draggable inside TransformCanvas. The helper is only a local
            // and is not kept in a field.
            DragDropControl ddc = new DragDropControl();
            ddc.SetTarget(this.TransformCanvas, this._os_rect1);
        }

        /// <summary>
        /// Same steps as DoObjectSize1, but for the second object-size rectangle, drawn in red and
        /// purple and flagged through _isobj2.
        /// </summary>
        [ScriptableMember]
        public void DoObjectSize2(int x, int y, int width, int height)
        {
            EntireRuleRect.Visibility = System.Windows.Visibility.Collapsed;

            foreach (VLine rectTemp in _vLine)
            {
                if (rectTemp != null)
                {
                    rectTemp._polygonPath2.Visibility = System.Windows.Visibility.Collapsed;

                    foreach (Path arrowTemp in rectTemp._ObjectArrow)
                    {
                        if (arrowTemp != null)
                        arrowTemp.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }

            foreach (DefArea rectTemp in _defArea)
            {
                if (rectTemp != null)
                    rectTemp._polygonPath.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (_os_rect1 != null)
                _os_rect1.Visibility = System.Windows.Visibility.Visible;

            if (_os_rect2 != null)
                _os_rect2.Visibility = System.Windows.Visibility.Visible;

            // The same 320 by 256 bounds apply, and this check also runs after the visibility
            // changes.
            if (x > 320 || y > 256 || x < 0 || y < 0)
                return;

            _isShape = false;

            _isDrawingPolygon = false;
            _isDrawingVLine = false;
            _isDrawingAreaZoom = false;
            //--Added for Mask Type, 2012.9.6 
            _isDrawingMaskPolygon = false;

            TransformCanvas.Children.Remove(_os_rect2);
            _os_rect2 = new Rectangle();

            _os_rect2.SetValue(Canvas.LeftProperty, (double)x);
            _os_rect2.SetValue(Canvas.TopProperty, (double)y);
            _os_rect2.Width = width;
            _os_rect2.Height = height;

            _os_rect2.Stroke = new SolidColorBrush(Colors.Red);
            _os_rect2.StrokeThickness = 3;
            _os_rect2.Fill = new SolidColorBrush(Colors.Purple);
            _os_rect2.Opacity = 0.5;

            TransformCanvas.Children.Add(_os_rect2);
            _isobj2 = true;

            DragDropControl ddc = new DragDropControl();
            ddc.SetTarget(this.TransformCanvas, this._os_rect2);
        }

        [ScriptableMember]
        public void ChangeVLine(bool rt, bool lt)
        {
            // Redraws the arrows of the virtual line at _currentVLine for the given right and left
            // directions.
            ReDrawArrow(rt, lt, _currentVLine);
        }
    

        [ScriptableMember]
        public void ChangeDefAreaRules(bool entering, bool exiting, bool appearing, bool disappearing)
        {
            // Writes the four event flags into the defined area at _currentArea. That slot must be
            // non-null, or this throws a NullReferenceException.
            _defArea[_currentArea]._defArea_entering = entering;
            _defArea[_currentArea]._defArea_exiting = exiting;
            _defArea[_currentArea]._defArea_appearing = appearing;
            _defArea[_currentArea]._defArea_disappearing = disappearing;
        }

        [ScriptableMember]
        public void ChangeEntAreaRules(bool appearing, bool disappearing, bool scenechange)
        {
            // Any one of the three flags enables the entire-area rule and fills its rectangle red.
            // With all three false, the rule is disabled and the fill becomes transparent.
            _entArea_appearing = appearing;
            _entArea_disappearing = disappearing;
            _entArea_scenechange = scenechange;

            // The else-if condition is the exact complement of this one, so exactly one branch
            // runs. For example, (false, true, false) enables the rule.
            if (_entArea_appearing || _entArea_disappearing || _entArea_scenechange)
            {
                _isEntAreaEnabled = true;
                EntireRuleRect.Fill = new SolidColorBrush(Colors.Red);
            }
            else if (!_entArea_appearing && !_entArea_disappearing && !_entArea_scenechange)
            {
                _isEntAreaEnabled = false;
                EntireRuleRect.Fill = new SolidColorBrush(Colors.Transparent);
            }
        }

        [ScriptableMember]
        public void ChangePrivacyColor(int color)
        {
            // Codes 0 to 5 select a color, and any other code falls back to Gray, the same as 5.
            switch (color)
            {
                case 0:
                    _currentPrivacyColor = Colors.Green;
                    break;
                case 1:
                    _currentPrivacyColor = Colors.Red;
                    break;
                case 2:
                    _currentPrivacyColor = Colors.Blue;
                    break;
                case 3:
                    _currentPrivacyColor = Colors.Black;
                    break;
                case 4:
                    _currentPrivacyColor = Colors.White;
                    break;
                case 5:
                    _currentPrivacyColor = Colors.Gray;
                    break;
                default:
                    _currentPrivacyColor = Colors.Gray;
                    break;
            }

            // Recolors the first 12 privacy slots. A zero stroke thickness means only the fill
            // shows.
            for (int i = 0; i < 12; i++)
            {
                if (_privacyRect[i] != null)
                {
                    _privacyRect[i].Fill = new SolidColorBrush(_currentPrivacyColor);
                    _privacyRect[i].Stroke = new SolidColorBrush(_currentPrivacyColor);
                    _privacyRect[i].StrokeThickness = 0;
                }

            }

            // Stores the raw code even when it is out of range. For example, 9 is stored while the
            // rectangles are gray.
            _privacyColor = color;
        }


        [ScriptableMember]
        public void SetWideResolution(bool iswide)
        {
            // Only stores the flag; nothing is redrawn here.
            _iswide = iswide;
        }

        [ScriptableMember]
        public void SetPAL()
        {
            // Only sets the flag to true; this method never clears it.
            _3120PAL = true;
        }

        [ScriptableMember]
        public void SetStartTime(int year, int month, int day, int hour, int minute, int second)
        {
            Debug.WriteLine("START TIME = {0}/{1}/{2} {3}:{4}:{5}", year, month, day, hour, minute, second);

            // Converts the six values through Struct_TM into the byte form kept in _abytStartTime.
            _abytStartTime = (new Struct_TM(year, month, day, hour, minute, second)).ToByte();
        }

        [ScriptableMember]
        public void SetEndTime(int year, int month, int day, int hour, int minute, int second)
        {
            // The separate end fields treat year as an offset from 1900 and month as zero-based:
            // year y is stored as y + 1900 and month m as m + 1. Struct_TM still receives the raw
            // values.
            _endyear = year + 1900;
            _endmonth = month + 1;
            _endday = day;
            _endhour = hour;
            _endminute = minute;
            _endsecond = second;
            Debug.WriteLine("END TIME = {0}/{1}/{2} {3}:{4}:{5}", year, month, day, hour, minute, second);

            _abytEndTime = (new Struct_TM(year, month, day, hour, minute, second)).ToByte();
        }

        [ScriptableMember]
        public void LivePlay(string ipAddress, int devicePort, int width, int height, int profileID, int videoCodecType, int audioCodecType, string username, string password)
        {
            // Address, port and credentials are kept in fields so that ChangeProfile can restart
            // live play without being given them again.
            _ipAddress = ipAddress;
            _devicePort = devicePort;

            // Each comparison only guards an assignment, so the result is the same as assigning
            // directly.
            if (_width != width)
                _width = width;

            if (_height != height)
                _height = height;
            
            _profileID = profileID;
            // Integer codec codes are cast straight to CodecType without range checking.
            _videoCodecType = (CodecType)videoCodecType;
            _audioCodecType = (CodecType)audioCodecType;
            _username = username;
            _password = password;

            // Resets digital zoom to 1 and moves the pan transform back to the origin offsets
            // before the stream starts, so the new picture opens unzoomed.
            Zoom(new Point(0, -1), 1);

            _zoomValue = 1;
            DigitalPTTranslateTransform.X = _originX;
            DigitalPTTranslateTransform.Y = _originY;

            StartLivePlay();
        }

        [ScriptableMember]
        public void ChangeProfile(int width, int height, int profileID, int videoCodecType, int audioCodecType)
        {
            // After a failed play, a profile change becomes a full LivePlay restart that reuses
            // the stored address, port and credentials. The failure flag is cleared only after
            // LivePlay returns.
            if (_isFailedPlay == true) 
            {
                Debug.WriteLine("*** Change Profile Err... Restart Liveplay");
                LivePlay(_ipAddress, _devicePort, width, height, profileID, videoCodecType, audioCodecType, _username, _password);

                _isFailedPlay = false;
                return;
            }

            // The new profile values and zoom reset are applied before the in-progress check, so
            // they are stored even when no change is started.
            _width = width;
            _height = height;
            _profileID = profileID;
            _videoCodecType = (CodecType)videoCodecType;
            _audioCodecType = (CodecType)audioCodecType;

            Zoom(new Point(0, -1), 1);

            _zoomValue = 1;
            DigitalPTTranslateTransform.X = _originX;
            DigitalPTTranslateTransform.Y = _originY;

            // While a profile change is already running, this call only updates the stored values
            // and returns.
            if (_isProfileChanging == true)
            {
                Debug.WriteLine("diff");
                return;
            }

            // The error handler is detached from the current video source before the two
            // profile-change steps run in this order.
            _VNPMediaVideoSource.OnError -= VNPClient_OnError;

            ProfileChange_ParseOnly();
            ProfileChange();
        }

        /// <summary>
        /// This and the PTZ, zoom, focus, preset and tour methods below pass their arguments
        /// unchanged to _VNPClient. No validation or local state change happens here, so any range
        /// rules for value or presetIndex lie with the client.
        /// </summary>
        [ScriptableMember]
        public void PtzUp(int value)
        {
            _VNPClient.PtzUp(value);
        }

        [ScriptableMember]
        public void PtzDown(int value)
        {
            _VNPClient.PtzDown(value);
        }

        [ScriptableMember]
        public void PtzLeft(int value)
        {
            _VNPClient.PtzLeft(value);
        }

        [ScriptableMember]
        public void PtzRight(int value)
        {
            _VNPClient.PtzRight(value);
        }

        [ScriptableMember]
        public void PtzUpLeft(int value)
        {
            _VNPClient.PtzUpLeft(value);
        }

        [ScriptableMember]
        public void PtzUpRight(int value)
        {
            _VNPClient.PtzUpRight(value);
        }

        [ScriptableMember]
        public void PtzDownLeft(int value)
        {
            _VNPClient.PtzDownLeft(value);
        }

        [ScriptableMember]
        public void PtzDownRight(int value)
        {
            _VNPClient.PtzDownRight(value);
        }

        [ScriptableMember]
        public void ZoomIn(int value)
        {
            _VNPClient.ZoomIn(value);
        }

        [ScriptableMember]
        public void ZoomOut(int value)
        {
            _VNPClient.ZoomOut(value);
        }

        [ScriptableMember]
        public void PtzStop(int value)
        {
            _VNPClient.PtzStop(value);
        }

        [ScriptableMember]
        public void MovePreset(int presetIndex, string presetName)
        {
            _VNPClient.MovePreset(presetIndex, presetName);
        }

        [ScriptableMember]
        public void AddPreset(int presetIndex, string presetName)
        {
            _VNPClient.AddPreset(presetIndex, presetName);
        }

        [ScriptableMember]
        public void DeletePreset(int presetIndex, string presetName)
        {
            _VNPClient.DeletePreset(presetIndex, presetName);
        }

        [ScriptableMember]
        public void DeleteAllPreset()
        {
            _VNPClient.DeleteAllPreset();
        }

        [ScriptableMember]
        public void GetPresetList()
        {
            _VNPClient.GetPresetList();
        }


        [ScriptableMember]
        public void StartAutoPan()
        {
            _VNPClient.StartAutoPan();
        }

        [ScriptableMember]
        public void StopAutoPan()
        {
            _VNPClient.StopAutoPan();
        }

        [ScriptableMember]
        public void StartScan()
        {
            _VNPClient.StartScan();
        }

        [ScriptableMember]
        public void StopScan()
        {
            _VNPClient.StopScan();
        }

        [ScriptableMember]
        public void StartPattern()
        {
            _VNPClient.StartPattern();
        }

        [ScriptableMember]
        public void StopPattern()
        {
            _VNPClient.StopPattern();
        }

        [ScriptableMember]
        public void SetFocusNear(int value)
        {
            _VNPClient.SetFocusNear(value);
        }

        [ScriptableMember]
        public void SetFocusFar(int value)
        {
            _VNPClient.SetFocusFar(value);
        }

        [ScriptableMember]
        public void SetAreaZoom(double x, double y, int zoom)
        {
            // Skips the request when pan, tilt and zoom equal the cached values. This is exact
            // double comparison, so any difference in x or y still sends a request. The stored
            // _AZMode is passed along.
            if (x == _curPan &&
                y == _curTilt &&
                zoom == _curZoom_org)
                return;

            _VNPClient.SetAreaZoom(x, y, zoom, _AZMode);
        }

        [ScriptableMember]
        public void SetAreaZoom2(int left, int top, int right, int bottom, int screen_width, int screen_height, int src_width, int src_height)
        {
            // Marks a request as sent, then forwards the rectangle together with the screen and
            // source sizes the client needs to relate the two.
            _isNewAreazoomRequestSent = true;

            _VNPClient.SetAreaZoom2(left, top, right, bottom, screen_width, screen_height, src_width, src_height);
        }

        /// <summary>
        /// true sets _isAZMoving and shrinks the area-zoom dot to 6 by 6; false clears _isAZMoving
        /// and restores the dot to _max on both sides.
        /// </summary>
        private void DisableAreaZoomMove(bool value)
        {
            if (value)
            {
                _isAZMoving = true;
                areazoom_dot.Width = 6;
                areazoom_dot.Height = 6;
            }
            else
            {
                _isAZMoving = false;
                areazoom_dot.Width = _max;
                areazoom_dot.Height = _max;
            }
        }

        [ScriptableMember]
        public void Stop()
        {
            Debug.WriteLine("StopPlay() : 4");
            // Script-facing wrapper that logs and then calls StopPlay.
            StopPlay();
        }

        [ScriptableMember]
        public void SearchPlay()
        {
            // The local viewer is resumed first, then the device-side search playback; SearchPause
            // mirrors this order.
            VNPViewer.Play();
            _VNPClient.SearchPlay();
        }

        [ScriptableMember]
        public void SearchPause()
        {
            VNPViewer.Pause();
            _VNPClient.SearchPause();
        }

        [ScriptableMember]
        public void SearchReady(string ipAddress, int devicePort, int width, int height, int eventType, int codecType, string username, string password)
        {
            // Stores search settings and resets zoom and pan, then stops current playback before
            // starting the search.
            _isSearchStart = true;

            _ipAddress = ipAddress;
            _devicePort = devicePort;
            _width = width;
            _height = height;
            _videoCodecType = (CodecType)codecType;
            _eventType = eventType;
            _username = username;
            _password = password;

            Zoom(new Point(0, -1), 1);

            _zoomValue = 1;
            DigitalPTTranslateTransform.X = _originX;
            DigitalPTTranslateTransform.Y = _originY;

            Debug.WriteLine("Stop() : 3");
            Stop();

            // Cleared after Stop() returns, just before StartSearch runs.
            _isPlaybackStopping = false;

            StartSearch();
        }

        [ScriptableMember]
        public void ChangeImageSize(int width, int height)
        {
            // Rebuilds the original image before the new resolution is applied.
            ChangeOriginalImage();
            SetResolution(width, height);
        }

        /// <summary>
        /// Reflects every privacy rectangle about the control's center: "Flip" mirrors vertically
        /// and "Mirror" horizontally, and any other string does nothing. It relies on this.Width
        /// and this.Height being set, since unset they are NaN.
        /// </summary>
        [ScriptableMember]
        public void DoPrivacyTransform(string method)
        {
            var centerX = this.Width / 2;
            var centerY = this.Height / 2;

            switch (method)
            {
                case "Flip":

                    for (int i = 0; i < 12; i++)
                    {
                        if (_privacyRect[i] != null)
                        {
                            var top = (double)_privacyRect[i].GetValue(Canvas.TopProperty);

                            // Both branches reduce to 2 * center - top - height. For example, with
                            // Height 480 (center 240), a rectangle at top 300 with height 40 moves
                            // to 140, and flipping again returns it to 300.
                            if (top >= centerY)
                                _privacyRect[i].SetValue(Canvas.TopProperty, centerY - (top - centerY + _privacyRect[i].Height));
                            else
                                _privacyRect[i].SetValue(Canvas.TopProperty, centerY + ( centerY - (top + _privacyRect[i].Height)  ));

                        }
                    }
                    break;
                case "Mirror":

                    for (int i = 0; i < 12; i++)
                    {

                        if (_privacyRect[i] != null)
                        {
                            var left = (double)_privacyRect[i].GetValue(Canvas.LeftProperty);

                            // Same reflection on the horizontal axis: new left = 2 * centerX -
                            // left - width.
                            if (left >= centerX)
                                _privacyRect[i].SetValue(Canvas.LeftProperty, centerX - (left - centerX + _privacyRect[i].Width ));
                            else
                                _privacyRect[i].SetValue(Canvas.LeftProperty, centerX + (centerX - (left + _privacyRect[i].Width)));

                        }
                    }

                    break;
            }
        }



        [ScriptableMember]
        public void DisplayIVRule(bool visible)
        {
            // The entire-area rectangle is always hidden here; virtual lines, arrows and defined
            // areas follow the visible argument. The object-size rectangles are left as they are.
            // Drawing is then locked.
            EntireRuleRect.Visibility = System.Windows.Visibility.Collapsed;

            foreach (VLine rectTemp in _vLine)
            {
                if (rectTemp != null)
                {   
                    rectTemp._polygonPath2.Visibility = visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                    foreach (Path arrowTemp in rectTemp._ObjectArrow)
                    {
                        if (arrowTemp != null)
                            arrowTemp.Visibility = visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    }
                }
            }

            foreach (DefArea rectTemp in _defArea)
            {
                if (rectTemp != null)
                    rectTemp._polygonPath.Visibility = visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }

            DoLockDrawing();
        }


        // Event-Notice Player Text Event
        [ScriptableMember]
        public void SetEventClear()
        {
            // Removes the event rectangle from LayoutRoot and drops the reference; a later event
            // display has to create a new one.
            LayoutRoot.Children.Remove(_eventrect);
            _eventrect = null;
        }

        [ScriptableMember]
        public void DisablePlaybackTime(bool value)
        {
            // Net effect: true hides the playback time (opacity 0) and false shows it (opacity 1).
            TimeDisplay.Opacity = 0;
            
            if ( value == true)
                TimeDisplay.Opacity = 0;   
            else if( value == false)
                TimeDisplay.Opacity = 1;        
        }

        [ScriptableMember]
        public void SetH264FrameRate(int value)
        {
            // One value sets both the H.264 and the JPEG frame rate.
            _h264fps = value;
            _jpegfps = value;
        }
    }
}
