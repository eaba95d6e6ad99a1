/*
 * Turns mouse clicks on the video overlay into three kinds of camera shapes: four-corner defence
 * areas, two-point virtual lines and four-corner privacy mask polygons, along with alarm-frame,
 * relay and low-temperature handling. Each left click is mapped from the on-screen
 * imaginaryCrossHair into frame units and then into camera space (CameraSetup or Imagesize),
 * mirrored when _ismirror is set, and sent to the camera through the SetCGI* calls and to the host
 * page through the WriteHtmlP1/WriteHtmlP2 script functions. The handlers share _tempPt, which
 * holds the previous click in frame units, the _current* slot indexes and the _dwell flag, which
 * swallows one click. The Select* handlers set the *_modifying flags, and these decide whether a
 * finished shape opens a settings window or clears a pending modify entry. AddDefArea, AddVLine
 * and AddMaskPoly must fill their arrays before any click handler indexes them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Browser;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.IO;
using System.Windows.Resources;
using System.Windows.Controls.Primitives;

//VNP LIBRARY를 활용하기 위해 참조한다.
using SELRELIA.DRAMEREL.VNPStreamer;
using System.Linq;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using SELRELIA.DRAMEREL.VNPMediaFrame;

namespace WebViewer
{
    [ScriptableType]
    public partial class MainPage : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Mouse-interaction modes compared against the _mode field; the values start at 1, so the
        /// enum holds no member for 0.
        /// </summary>
        private enum MouseControlMode
        {
            DIGIZOOM = 1,
            /// <summary>
            /// OVERLAY gets 2 and MONITORING gets 3 by implicit increment from DIGIZOOM = 1; the
            /// mask handler tests the raw values 0 and 3 rather than these names.
            /// </summary>
            OVERLAY,
            MONITORING,
        }

        /// <summary>
        /// Opens the given link in a new browser window through the hosting page; any exception
        /// from building the Uri or from navigation is caught and dropped, so a bad link simply
        /// does nothing.
        /// </summary>
        void g_OpenURL(String _szURLLink)
        {
            try
            {
                // UriKind.Relative makes an absolute string such as one with a scheme throw
                // UriFormatException, which ends in the empty catch.
                Uri uri = new Uri(_szURLLink, UriKind.Relative);
                HtmlPage.Window.Navigate(uri, "_blank");
            }
            catch (System.Exception exc)
            {
            }
        }
        /// <summary>
        /// Tracks which of the two states DoDefaultAreaMode last applied; true while the drawing
        /// canvas is shown and the page's TALK, DIDO and FACODI elements are hidden.
        /// </summary>
        bool defaultareavisible = false;
        int temperature;

        /// <summary>
        /// Does anything only in Monitoring page mode. Each call flips between two states: either
        /// the three HTML elements are hidden and TransformCanvas is shown, or the elements are set
        /// back to display block and the canvas is collapsed.
        /// </summary>
        public void DoDefaultAreaMode()
        {
            if (((PageMode)_pageMode) == PageMode.Monitoring)
            {
                if (defaultareavisible == false)
                {
                    HtmlPage.Document.GetElementById("TALK").SetStyleAttribute("display", "none");
                    HtmlPage.Document.GetElementById("DIDO").SetStyleAttribute("display", "none");
                    HtmlPage.Document.GetElementById("FACODI").SetStyleAttribute("display", "none");
                    TransformCanvas.Visibility = Visibility.Visible;
                    defaultareavisible = true;
                }
                else
                {
                    HtmlPage.Document.GetElementById("TALK").SetStyleAttribute("display", "block");
                    HtmlPage.Document.GetElementById("DIDO").SetStyleAttribute("display", "block");
                    HtmlPage.Document.GetElementById("FACODI").SetStyleAttribute("display", "block");
                    TransformCanvas.Visibility = Visibility.Collapsed;
                    defaultareavisible = false;
                }
            }
        }

        /// <summary>
        /// Publishes this instance through g_mainpage before InitializeComponent builds the XAML
        /// tree.
        /// </summary>
        public MainPage()
        {
            g_mainpage = this;
            OpenUrlDelegate ouDelegate = new OpenUrlDelegate(g_OpenURL);

            InitializeComponent();
        }

        #region DefArea

        /// <summary>
        /// Hiding sends the entering and exiting markers to ZIndex -1, below siblings at the
        /// default 0, and collapses the polyline; showing does the reverse and raises the markers
        /// to Int32.MaxValue so they draw above every other canvas child.
        /// </summary>
        void SetDefAreaDisplay(int _defArea, bool display)
        {
            // 숨김 / 표시 인수
            if (display == false)
            {
                Canvas.SetZIndex(_defArea_entering, -1);
                Canvas.SetZIndex(_defArea_exiting, -1);
                _polyline_DefArea.Visibility = Visibility.Collapsed;
            }
            else if (display == true)
            {
                _polyline_DefArea.Visibility = Visibility.Visible;
                Canvas.SetZIndex(_defArea_entering, Int32.MaxValue);
                Canvas.SetZIndex(_defArea_exiting, Int32.MaxValue);
            }
        }

        /// <summary>
        /// Fills slots 0 to _maxDefArea - 1 with fresh DefArea objects whose id equals their index;
        /// SelectDefArea_MouseLeftButtonUp relies on id == index to map a clicked path back to its
        /// slot. Calling it again replaces every slot and drops any drawn state held in the old
        /// objects.
        /// </summary>
        void AddDefArea()
        {
            for (int i = 0; i < _maxDefArea; i++)
            {
                _defArea[i] = new DefArea();
                _defArea[i].id = i;
            }
        }

        /// <summary>
        /// Adds one vertex per left click to the defence area at _currentArea until it has four.
        /// The vertex is stored in crosshair (screen) units for drawing, while the frame-unit copy
        /// is used for the page and camera. In Monitoring mode each click also sends the edge from
        /// the previous vertex to the new one.
        /// </summary>
        private void _polyline_DefArea_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only the MONITORING mouse mode (value 3) with IsMouseMonitoring set lets a click
            // through.
            if (((int)this._mode) != (int)MouseControlMode.MONITORING || !IsMouseMonitoring)
                return;

            // _dwell is raised elsewhere; it swallows exactly one button-up and clears itself, so
            // the click that ends a dwell never becomes a vertex.
            if (_dwell)
            {
                _dwell = false;
                return;
            }

            // Scales the crosshair position to frame pixels: for example point.X = 320 on a
            // 640-wide crosshair with _imageFrameWidth 1920 gives relativeX = 960.
            System.Windows.Point point = e.GetPosition(imaginaryCrossHair);
            double relativeX = point.X / imaginaryCrossHair.ActualWidth * _imageFrameWidth;
            double relativeY = point.Y / imaginaryCrossHair.ActualHeight * _imageFrameHeight;

            SetDefAreaDisplay(_currentArea, true);

            // With four vertices already placed, a further click only moves the last stored vertex
            // and refreshes _tempPt; nothing is added, drawn or sent.
            if (_defArea[_currentArea]._polylineCount == 4)
            {
                _defArea[_currentArea]._polyline[_defArea[_currentArea]._polylineCount - 1].Point = point;
                _tempPt.X = relativeX;
                _tempPt.Y = relativeY;

                return;
            }

            // pt is the same position as point, in crosshair units; only these screen-space values
            // go into the polyline and the path segments.
            Point pt = e.GetPosition(imaginaryCrossHair);
            // The count indexes the next free slot before it is incremented, so the _polyline
            // array must hold at least four entries.
            _defArea[_currentArea]._polyline[_defArea[_currentArea]._polylineCount].Point = pt;
            _defArea[_currentArea]._polylineCount++;

            // On the first vertex the figure is wired into the geometry, the path is put on the
            // canvas with its right-click handler, the temporary line is styled as a 2px red dash
            // (4 on, 2 off), and _tempPt is seeded so the next click has a start point.
            if (_defArea[_currentArea]._polylineCount == 1)
            {
                _defArea[_currentArea]._pg.Figures[0] = _defArea[_currentArea]._pf;
                ((System.Windows.Shapes.Path)_defArea[_currentArea]._polygonPath).Data = _defArea[_currentArea]._pg;
                // The path is added only on the first vertex, so each drawing puts it on the
                // canvas once.
                TransformCanvas.Children.Add(_defArea[_currentArea]._polygonPath);
                _defArea[_currentArea]._polygonPath.MouseRightButtonUp += new MouseButtonEventHandler(_polygonPath_MouseRightButtonUp);
                _defArea[_currentArea]._tempLine.Stroke = new SolidColorBrush(Colors.Red);
                _defArea[_currentArea]._tempLine.StrokeThickness = 2;
                _defArea[_currentArea]._tempLine.StrokeDashArray = new DoubleCollection() { 4, 2 };

                _tempPt.X = relativeX;
                _tempPt.Y = relativeY;
            }


            // Keeps one LineSegment per vertex: a segment is appended only while the figure has
            // fewer segments than vertices.
            if (_defArea[_currentArea]._pf.Segments.Count < _defArea[_currentArea]._polylineCount)
            {
                LineSegment temp = new LineSegment();
                temp.Point = pt;
                _defArea[_currentArea]._pf.Segments.Add(temp);

                // In DefenceArea page mode the frame-unit vertex goes to the page as text
                // left-padded with zeros to five characters: 960 becomes "00960", and 960.5 is
                // already five characters and stays "960.5".
                if (((PageMode)_pageMode) == PageMode.DefenceArea)
                {
                    string data = relativeX.ToString().PadLeft(5, '0');
                    ((ScriptObject)HtmlPage.Window.GetProperty("WriteHtmlP1")).InvokeSelf(data);

                    data = relativeY.ToString().PadLeft(5, '0');
                    ((ScriptObject)HtmlPage.Window.GetProperty("WriteHtmlP2")).InvokeSelf(data);
                }
                else
                {
                    // Any page mode other than DefenceArea and Monitoring stops here, after
                    // drawing the segment and before any camera call.
                    if (((PageMode)_pageMode) != PageMode.Monitoring) return;

                    double tempX1, tempX2, tempY, tempY2;
                    // Converts the previous vertex (_tempPt) and the new one into CameraSetup
                    // units: for example CameraSetup.Height 480, _imageFrameHeight 1080 and
                    // relativeY 540 give 240.
                    tempY = CameraSetup.Height * _tempPt.Y / _imageFrameHeight;
                    tempY2 = CameraSetup.Height * relativeY / _imageFrameHeight;

                    // With mirroring, x is measured from the right edge: CameraSetup.Width 640,
                    // frame width 1920 and relativeX 480 give 640 - 160 = 480, while relativeX 0
                    // gives 640.
                    if (_ismirror)
                    {
                        tempX1 = CameraSetup.Width - (_tempPt.X * CameraSetup.Width / _imageFrameWidth);
                        tempX2 = CameraSetup.Width - (relativeX * CameraSetup.Width / _imageFrameWidth);
                    }
                    else
                    {
                        tempX1 = _tempPt.X * CameraSetup.Width / _imageFrameWidth;
                        tempX2 = relativeX * CameraSetup.Width / _imageFrameWidth;
                    }

                    // _tempPt may be overwritten only now, because tempX1 and tempY above had to
                    // read the previous vertex.
                    _tempPt.X = relativeX;
                    _tempPt.Y = relativeY;

                    // The fourth vertex completes the area: it is marked valid, both counters
                    // grow, and the settings window opens unless an existing area is being
                    // re-drawn.
                    if (_defArea[_currentArea]._polylineCount == 4)
					{
						_defArea[_currentArea]._isValid = true;
						_defAreaCount++;
						_areaCount++;

                        if (!_defArea_modifying)
                            CreateDefAreaWindow();
					}

                    // Sends the vertex count, the area index and the edge from the previous vertex
                    // to this one; for the first vertex both ends are the same point, because
                    // _tempPt was just seeded from this click.
                    SetCGIAddDefArea(_defArea[_currentArea]._polylineCount, _currentArea, tempX1, tempY, tempX2, tempY2);

                    // A completed area is followed by a modify call carrying the entering, exiting
                    // and appearing values; when the area was re-drawn from edit mode, its pending
                    // modify entry is then removed.
                    if (_defArea[_currentArea]._polylineCount == 4)
                    {
						if (_ismirror)
						{
							SetCGIModifyDefArea(2, _currentArea, new uint[] { _entering }, new uint[] { _exiting }, new uint[] {_appearing, _appearing});
						}
						else
						{
							SetCGIModifyDefArea(2, _currentArea, new uint[] { _entering }, new uint[] { _exiting }, new uint[] {_appearing, _appearing});
						}
						
						if (_defArea_modifying)
						{
							RemoveCGIModifyDefArea(_currentArea);
						}
                    }
                }
            }
        }
        
        //defarea editing
        void SelectDefArea_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking an existing area's path in Monitoring mode puts that area into edit mode so
            // the next four clicks re-draw it.
            if (((PageMode)_pageMode) != PageMode.Monitoring) return;

            // Finds the slot whose path raised the event; Where is deferred, so each ToList below
            // runs the search again, and the first match wins.
            IEnumerable<DefArea> A = _defArea.Where(x => x._polygonPath == (System.Windows.Shapes.Path)sender);

            if (A.ToList().Count == 0)
                return;

            int index = A.ToList()[0].id;

            // _defArea_modifying makes the next completed drawing skip CreateDefAreaWindow and
            // call RemoveCGIModifyDefArea. The area stays invalid until it is redrawn. Detaching
            // with a new delegate instance works because delegate equality compares target and
            // method, so further clicks on this path no longer re-enter edit mode.
            _defArea_modifying = true;
            _currentArea = index;
            _defArea[_currentArea]._isValid = false;
            ((System.Windows.Shapes.Path)_defArea[_currentArea]._polygonPath).MouseLeftButtonUp -= new MouseButtonEventHandler(SelectDefArea_MouseLeftButtonUp);
            RemoveCGIModifyDefArea(_currentArea);
            // Removes this area's description path from the canvas, then points the existing
            // settings window at the same index.
            TransformCanvas.Children.Remove(_defArea_DescriptionPath[_currentArea]);
            defAreaWin.SetAreaSetting(index);
        }

        #endregion
        #region VLine

        /// <summary>
        /// Same layering rule as the defence-area version: hidden markers go to ZIndex -1, shown
        /// markers go to Int32.MaxValue, and the polyline visibility follows.
        /// </summary>
        void SetVlineDisplay(int _vLine, bool display)
        {
            // 숨김 / 표시 인수

            if (display == false)
            {
                Canvas.SetZIndex(_vLine_enteringLine, -1);
                Canvas.SetZIndex(_vLine_exitingLine, -1);
                _polyline_VLine.Visibility = Visibility.Collapsed;
            }
            else if (display == true)
            {
                _polyline_VLine.Visibility = Visibility.Visible;
                Canvas.SetZIndex(_vLine_enteringLine, Int32.MaxValue);
                Canvas.SetZIndex(_vLine_exitingLine, Int32.MaxValue);
            }
        }

        /// <summary>
        /// Fills every virtual-line slot with a fresh VirtualLine whose id matches its index;
        /// SelectVLine_MouseLeftButtonUp maps a clicked path back to its slot through this id.
        /// </summary>
        void AddVLine()
        {
            for (int i = 0; i < _maxVLine; i++)
            {
                _vLine[i] = new VirtualLine();
                _vLine[i].id = i;
            }
        }

        /// <summary>
        /// Builds a two-point virtual line at _currentVLine, one point per left click. A third
        /// click wipes the finished line and starts a new one with that click as its first point,
        /// so the slot always holds zero, one or two points.
        /// </summary>
        private void _polyline_VLine_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Unlike the defence-area handler, this one is gated on the Monitoring page mode
            // rather than on the mouse mode.
            if (((PageMode)_pageMode) != PageMode.Monitoring || !IsMouseMonitoring)
                return;

            if (_dwell)
            {
                _dwell = false;
                return;
            }

            System.Windows.Point point = e.GetPosition(imaginaryCrossHair);
            double relativeX = point.X / imaginaryCrossHair.ActualWidth * _imageFrameWidth;
            double relativeY = point.Y / imaginaryCrossHair.ActualHeight * _imageFrameHeight;

            SetVlineDisplay(_currentVLine, true);

            // Resets a finished line before reusing the slot: the temporary line, right-click
            // handler, segments, figures, path and both arrows all go, and the count drops to 0 so
            // the click below becomes point one.
            if (_vLine[_currentVLine]._polylineCount2 == 2)
            {
                TransformCanvas.Children.Remove(_vLine[_currentVLine]._tempLine2);
                _vLine[_currentVLine]._polygonPath2.MouseRightButtonUp -= new MouseButtonEventHandler(_polygonPath2_MouseRightButtonUp);
                _vLine[_currentVLine]._polyline2.Initialize();
                _vLine[_currentVLine]._pf2.Segments.Clear();
                _vLine[_currentVLine]._pg2.Figures.Clear();
                TransformCanvas.Children.Remove(_vLine[_currentVLine]._polygonPath2);
                _vLine[_currentVLine]._polylineCount2 = 0;
                _vLine[_currentVLine]._isValid = false;

                // Each line carries two direction arrows, so exactly two are removed.
                for (int i = 0; i < 2; i++)
                    TransformCanvas.Children.Remove(_vLine[_currentVLine]._ObjectArrow[i]);

                _vLine[_currentVLine]._ArrowCount = 0;
            }

            Point pt = e.GetPosition(imaginaryCrossHair);

            // Stores the click in crosshair units at the current count, then advances the count to
            // 1 or 2.
            _vLine[_currentVLine]._polyline2[_vLine[_currentVLine]._polylineCount2].Point = pt;
            _vLine[_currentVLine]._polylineCount2++;


            // On the first point the path is placed on the canvas, the right-click reset handler
            // is attached, the temporary line becomes a 3px purple dash (2 on, 4 off), and _tempPt
            // is seeded.
            if (_vLine[_currentVLine]._polylineCount2 == 1)
            {
                _vLine[_currentVLine]._pg2.Figures[0] = _vLine[_currentVLine]._pf2;
                ((System.Windows.Shapes.Path)_vLine[_currentVLine]._polygonPath2).Data = _vLine[_currentVLine]._pg2;
                TransformCanvas.Children.Add(_vLine[_currentVLine]._polygonPath2);
                _vLine[_currentVLine]._polygonPath2.MouseRightButtonUp += new MouseButtonEventHandler(_polygonPath2_MouseRightButtonUp);

                _vLine[_currentVLine]._tempLine2.Stroke = new SolidColorBrush(Colors.Purple);
                _vLine[_currentVLine]._tempLine2.StrokeThickness = 3;
                _vLine[_currentVLine]._tempLine2.StrokeDashArray = new DoubleCollection() { 2, 4 };

                _tempPt.X = relativeX;
                _tempPt.Y = relativeY;
            }

            // Each point gets its own segment; when the second point lands, the direction codes
            // default to _vl_rt = 2 and _vl_lt = 0 before the orientation test below can replace
            // them.
            if (_vLine[_currentVLine]._pf2.Segments.Count < _vLine[_currentVLine]._polylineCount2)
            {
                LineSegment temp = new LineSegment();
                temp.Point = pt;
                _vLine[_currentVLine]._pf2.Segments.Add(temp);
                //	IR 카메라의 경우 VirtualLine 방향에 따라 in/out의 방향이 결정되도록 해달라는 요청
                if (_vLine[_currentVLine]._polylineCount2 == 2)
                {
                    _vLine[_currentVLine]._vl_rt = 2;
                    _vLine[_currentVLine]._vl_lt = 0;
                }

                // Every point is also written to the page in frame units, padded with zeros to
                // five characters, e.g. 75 becomes "00075".
                string data = relativeX.ToString().PadLeft(5, '0');
                ((ScriptObject)HtmlPage.Window.GetProperty("WriteHtmlP1")).InvokeSelf(data);

                data = relativeY.ToString().PadLeft(5, '0');
                ((ScriptObject)HtmlPage.Window.GetProperty("WriteHtmlP2")).InvokeSelf(data);
            }

            // With both points placed, the endpoints are converted to CameraSetup units using the
            // same scaling and mirroring as the defence-area edges.
            if (_vLine[_currentVLine]._polylineCount2 == 2)
            {
                double tempX1, tempX2, tempY1, tempY2;
                tempY1 = CameraSetup.Height * _tempPt.Y / _imageFrameHeight;
                tempY2 = CameraSetup.Height * relativeY / _imageFrameHeight;

                if (_ismirror)
                {
                    tempX1 = CameraSetup.Width - (_tempPt.X * CameraSetup.Width / _imageFrameWidth);
                    tempX2 = CameraSetup.Width - (relativeX * CameraSetup.Width / _imageFrameWidth);
                }
                else
                {
                    tempX1 = _tempPt.X * CameraSetup.Width / _imageFrameWidth;
                    tempX2 = relativeX * CameraSetup.Width / _imageFrameWidth;
                }

                _tempPt.X = relativeX;
                _tempPt.Y = relativeY;

                //	다시 그리기 및 pt클래스 프로퍼티d를 기존 핀박스 방식에 맞도록 int로 변환
                if (_vLine[_currentVLine]._polyline2[0].Point.Y > _vLine[_currentVLine]._polyline2[1].Point.Y)
                {
                    // When the first point lies lower on screen than the second (a larger Y), the
                    // stored directions switch to _rt2/_lt2, and the arrows are redrawn with the
                    // two values in swapped order under mirroring.
                    _vLine[_currentVLine]._vl_rt = (int)_rt2;
                    _vLine[_currentVLine]._vl_lt = (int)_lt2;

                    if (_ismirror)
                        ReDrawArrow((double)_rt2, (double)_lt2);
                    else
                        ReDrawArrow((double)_lt2, (double)_rt2);
                }

                // A first-time line opens its settings window; a line re-drawn from edit mode does
                // not.
                if (_vLine[_currentVLine]._polylineCount2 == 2)
                {
                    if (!_vLine_modifying)
                        CreateVLineWindow();
                }

                // Sends the index, both camera-space endpoints and the chosen direction codes.
                SetCGIAddVirtualLine(_currentVLine, tempX1, tempY1, tempX2, tempY2, _vLine[_currentVLine]._vl_rt, _vLine[_currentVLine]._vl_lt);

                // After the add call a modify call follows with _rt2 and _lt2; for a re-drawn line
                // the pending modify entry is then removed.
                if (_vLine[_currentVLine]._polylineCount2 == 2)
                {
					if (_ismirror)
					{
						SetCGIModifyVirtualLine(2, _currentVLine, new uint[] { _rt2 }, new uint[] { _lt2 });
					}
					else
					{
						SetCGIModifyVirtualLine(2, _currentVLine, new uint[] { _rt2 }, new uint[] { _lt2 });
					}
					
					if (_vLine_modifying)
					{
						RemoveCGIModifyVLine(_currentVLine);
					}
                }
            }
        }


        //	VirtualLine Editing
        void SelectVLine_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Selecting an existing line in Monitoring mode puts it into edit mode, in the same
            // way as the defence-area selection.
            if (((PageMode)_pageMode) != PageMode.Monitoring) return;

            System.Windows.Point point = e.GetPosition(imaginaryCrossHair);
            double relativeX = point.X / imaginaryCrossHair.ActualWidth * _imageFrameWidth;
            double relativeY = point.Y / imaginaryCrossHair.ActualHeight * _imageFrameHeight;

            // Matches the slot by reference equality of its path with the sender; with no match
            // the click is ignored.
            IEnumerable<VirtualLine> A = _vLine.Where(x => x._polygonPath2 == (System.Windows.Shapes.Path)sender);

            if (A.ToList().Count == 0)
                return;

            int index = A.ToList()[0].id;
            VirtualLine temp = (VirtualLine)A.ToList()[0];

            // Edit mode suppresses the new-line window on completion and triggers
            // RemoveCGIModifyVLine instead. The line is invalid until redrawn, and its select
            // handler is detached so clicks on it no longer reselect it.
            _vLine_modifying = true;
            _currentVLine = index;
            _vLine[_currentVLine]._isValid = false;
            ((System.Windows.Shapes.Path)_vLine[_currentVLine]._polygonPath2).MouseLeftButtonUp -= new MouseButtonEventHandler(SelectVLine_MouseLeftButtonUp);
            RemoveCGIModifyVLine(_currentVLine);
            // The description label for this line is taken off the canvas before the settings
            // window is pointed at the index.
            TransformCanvas.Children.Remove(_vl_DescriptionPath[_currentVLine]);
            vlWin.SetAreaSetting(index);
        }

        /// <summary>
        /// Right-clicking a drawn line discards the line at _currentVLine, whichever path raised
        /// the event, using the same teardown as the third-click reset.
        /// </summary>
        private void _polygonPath2_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (((PageMode)_pageMode) != PageMode.Monitoring) return;

            SetVlineDisplay(_currentVLine, true);

            // The last clicked point, in frame units, is kept for the page write below.
            double relativeX = _tempPt.X;
            double relativeY = _tempPt.Y;

            TransformCanvas.Children.Remove(_vLine[_currentVLine]._tempLine2);
            _vLine[_currentVLine]._polygonPath2.MouseRightButtonUp -= new MouseButtonEventHandler(_polygonPath2_MouseRightButtonUp);
            _vLine[_currentVLine]._polyline2.Initialize();
            _vLine[_currentVLine]._pf2.Segments.Clear();
            _vLine[_currentVLine]._pg2.Figures.Clear();
            TransformCanvas.Children.Remove(_vLine[_currentVLine]._polygonPath2);
            _vLine[_currentVLine]._polylineCount2 = 0;
            _vLine[_currentVLine]._isValid = false;

            for (int i = 0; i < 2; i++)
                TransformCanvas.Children.Remove(_vLine[_currentVLine]._ObjectArrow[i]);

            _vLine[_currentVLine]._ArrowCount = 0;

            if (((PageMode)_pageMode) == PageMode.VirtualLine)
            {
                string data = relativeX.ToString().PadLeft(5, '0');
                ((ScriptObject)HtmlPage.Window.GetProperty("WriteHtmlP1")).InvokeSelf(data);

                data = relativeY.ToString().PadLeft(5, '0');
                ((ScriptObject)HtmlPage.Window.GetProperty("WriteHtmlP2")).InvokeSelf(data);
            }
        }

        #endregion
        #region MaskPolygon

        /// <summary>
        /// Calls DelInvalidMask on every visibility change, which includes every left click in the
        /// mask handler, before it shows or collapses the mask polyline.
        /// </summary>
        void SetMaskPolyDisplay(int _masket, bool display)
        {
            DelInvalidMask();

            // 숨김 / 표시 인수

            if (display == false)
            {
                _polyline_MaskPolygon.Visibility = Visibility.Collapsed;
            }
            else if (display == true)
            {
                _polyline_MaskPolygon.Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// Fills every mask slot with a fresh MaskPolygon whose id equals its index, for the lookup
        /// in SelectMaskPolygon_MouseLeftButtonUp.
        /// </summary>
        void AddMaskPoly()
        {
            for (int i = 0; i < _maxMaskPolygon; i++)
            {
                _maskPolygon[i] = new MaskPolygon();
                _maskPolygon[i].id = i;
            }
        }

        /// <summary>
        /// Adds one corner per left click to the mask polygon at _currentMaskPolygon. Each corner
        /// is converted to Imagesize units; on some camera categories x is then snapped to
        /// multiples of 4 and edge slopes to steps of 1/48. Corners are built in the shared its
        /// array, with the third and fourth derived from offsets, and the polygon is sent to the
        /// camera on every click.
        /// </summary>
        private void _polyline_MaskPolygon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Because && binds tighter than ||, the click is ignored when the page is neither
            // Privacy nor Privacy7000, when _mode is neither 0 nor 3, or when mouse monitoring is
            // off.
            if (((PageMode)_pageMode) != PageMode.Privacy && ((PageMode)_pageMode) != PageMode.Privacy7000 || (this._mode != 0 && this._mode != 3) || !IsMouseMonitoring)
                return;

            // On Privacy pages with 7000 or 8000 category cameras streaming H.264, _rect goes onto
            // the canvas on each click, before the dwell check.
            if (((PageMode)_pageMode) == PageMode.Privacy && ((SimpleUtil.Is7000CameraCategory(ProductName) || SimpleUtil.Is8000CameraCategory(ProductName)) && VideoCodec == "H.264"))
                TransformCanvas.Children.Add(_rect);

            // A pending dwell swallows this single click without adding a corner.
            if (_dwell)
            {
                _dwell = false;
                return;
            }

            System.Windows.Point point = e.GetPosition(imaginaryCrossHair);
            double relativeX = point.X / imaginaryCrossHair.ActualWidth * _imageFrameWidth;
            double relativeY = point.Y / imaginaryCrossHair.ActualHeight * _imageFrameHeight;

            SetMaskPolyDisplay(_currentMaskPolygon, true);

            // Once four corners exist, a click moves the last stored corner and redraws through
            // DrawMaskPolygon from the previous to the current frame point; no camera call is
            // made.
            if (_maskPolygon[_currentMaskPolygon]._polylineCount == 4)
            {
                _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 1].Point = point;
                DrawMaskPolygon(_tempPt.X, _tempPt.Y, relativeX, relativeY);

                _tempPt.X = relativeX;
                _tempPt.Y = relativeY;

                return;
            }

            Point pt = e.GetPosition(imaginaryCrossHair);
            _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount].Point = pt;
            _maskPolygon[_currentMaskPolygon]._polylineCount++;


            // On the first corner the path is put on the canvas with its right-click reset
            // handler, the temporary line is styled as a 2px red dash, and _tempPt is seeded.
            if (_maskPolygon[_currentMaskPolygon]._polylineCount == 1)
            {
                _maskPolygon[_currentMaskPolygon]._pg.Figures[0] = _maskPolygon[_currentMaskPolygon]._pf;
                ((System.Windows.Shapes.Path)_maskPolygon[_currentMaskPolygon]._polygonPath).Data = _maskPolygon[_currentMaskPolygon]._pg;
                TransformCanvas.Children.Add(_maskPolygon[_currentMaskPolygon]._polygonPath);
                _maskPolygon[_currentMaskPolygon]._polygonPath.MouseRightButtonUp += new MouseButtonEventHandler(_polygonPath_MouseRightButtonUp);
                _maskPolygon[_currentMaskPolygon]._tempLine.Stroke = new SolidColorBrush(Colors.Red);
                _maskPolygon[_currentMaskPolygon]._tempLine.StrokeThickness = 2;
                _maskPolygon[_currentMaskPolygon]._tempLine.StrokeDashArray = new DoubleCollection() { 4, 2 };

                _tempPt.X = relativeX;
                _tempPt.Y = relativeY;
            }



            // One segment per corner, appended only while the figure is short of the corner count.
            if (_maskPolygon[_currentMaskPolygon]._pf.Segments.Count < _maskPolygon[_currentMaskPolygon]._polylineCount)
            {
                LineSegment temp = new LineSegment();
                temp.Point = pt;
                _maskPolygon[_currentMaskPolygon]._pf.Segments.Add(temp);
            }

            // sh holds a remainder modulo 4; alf holds an edge slope expressed as x change per
            // unit of y.
            double tempX, tempY;
            double sh = 0.0, alf = 0.0;

            // Scales to Imagesize units: with Imagesize.Width 1920 and frame width 1280, relativeX
            // 320 gives 480, or 1920 - 480 = 1440 when mirrored.
            tempY = Imagesize.Height * relativeY / _imageFrameHeight;

            if (_ismirror)
            {
                tempX = Imagesize.Width - (relativeX * Imagesize.Width / _imageFrameWidth);
            }
            else
                tempX = relativeX * Imagesize.Width / _imageFrameWidth;

            // Default horizontal and vertical offsets used to derive the hidden corners; the
            // snapping branches below may replace them.
            int _hForFPGA = 4;
            int _vForFPGA = 2;

            // For 8000, 9000 and 7020 category cameras, the shfactor fields for every corner index
            // below the current count are reset to 0.
            if (SimpleUtil.Is8000CameraCategory(ProductName) || SimpleUtil.Is9000CameraCategory(ProductName) || SimpleUtil.Is7020CameraCategory(ProductName))
            {
                for (int i = 0; i < _maskPolygon[_currentMaskPolygon]._polylineCount; i++)
                {
                    if (i == 0)
                    {
                        shfactor0 = 0.0;
                        shfactor00 = 0.0;
                    }
                    else if (i == 1)
                    {
                        shfactor1 = 0.0;
                    }
                    else if (i == 2)
                    {
                        shfactor2 = 0.0;
                        shfactor22 = 0.0;
                    }
                    else if (i == 3)
                    {
                        shfactor3 = 0.0;
                    }
                }
            }

            // The snapping below applies only to these categories; other cameras keep the raw
            // scaled coordinates.
            if (SimpleUtil.Is8000CameraCategory(ProductName) || SimpleUtil.Is9000CameraCategory(ProductName) || SimpleUtil.Is7020CameraCategory(ProductName))
            {
                // First corner: without mirroring x is rounded down to a multiple of 4 (963
                // becomes 960); with mirroring it is rounded up (963 becomes 964). Because % works
                // on doubles, 963.5 gives sh = 3.5 and drops to 960.
                if (_maskPolygon[_currentMaskPolygon]._polylineCount == 1)
                {
                    if (!_ismirror)
                    {
                        sh = tempX % 4;

                        if (sh != 0)
                        {
                            tempX = tempX - sh;
                        }
                    }
                    else
                    {
                        sh = tempX % 4;

                        if (sh != 0)
                        {
                            tempX = tempX + (4 - sh);
                        }
                    }
                }

                // Second corner: the slope from this polygon's own _tempPt is rounded to a
                // multiple of 1/48 and x is rebuilt from it. For example, from (960, 100) to
                // (1003, 340) the slope is 43/240 ≈ 0.179, which becomes 9/48 = 0.1875 and gives x
                // = 960 + 45 = 1005. That is snapped down to 1004 in cases 0 and 1, or up to 1008
                // in cases 2 and 3.
                if (_maskPolygon[_currentMaskPolygon]._polylineCount == 2)
                {
                    // The key combines _mflip as the high bit and _mmirror as the low bit into 0
                    // to 3, so 2 means flip only and 1 means mirror only.
                    switch (((int)_mflip << 1) + ((int)_mmirror))
                    {
                        case 0:
                            alf = (tempX - _maskPolygon[_currentMaskPolygon]._tempPt.X) / (tempY - _maskPolygon[_currentMaskPolygon]._tempPt.Y);
                            alf = ((int)Math.Round(alf * 48)) / 48.0;
                            tempX = _maskPolygon[_currentMaskPolygon]._tempPt.X + (alf * (tempY - _maskPolygon[_currentMaskPolygon]._tempPt.Y));
                            sh = tempX % 4;

                            if (sh != 0)
                            {
                                tempX = tempX - sh;
                            }

                            break;

                        case 1:
                            alf = (tempX - _maskPolygon[_currentMaskPolygon]._tempPt.X) / (tempY - _maskPolygon[_currentMaskPolygon]._tempPt.Y);
                            alf = ((int)Math.Round(alf * 48)) / 48.0;
                            tempX = _maskPolygon[_currentMaskPolygon]._tempPt.X + (alf * (tempY - _maskPolygon[_currentMaskPolygon]._tempPt.Y));
                            sh = tempX % 4;

                            if (sh != 0)
                            {
                                tempX = tempX - sh;
                            }

                            break;

                        case 2:
                            alf = (tempX - _maskPolygon[_currentMaskPolygon]._tempPt.X) / (tempY - _maskPolygon[_currentMaskPolygon]._tempPt.Y);
                            alf = ((int)Math.Round(alf * 48)) / 48.0;
                            tempX = _maskPolygon[_currentMaskPolygon]._tempPt.X + (alf * (tempY - _maskPolygon[_currentMaskPolygon]._tempPt.Y));
                            sh = tempX % 4;

                            if (sh != 0)
                            {
                                tempX = tempX + (4 - sh);
                            }

                            break;

                        case 3:
                            alf = (tempX - _maskPolygon[_currentMaskPolygon]._tempPt.X) / (tempY - _maskPolygon[_currentMaskPolygon]._tempPt.Y);
                            alf = ((int)Math.Round(alf * 48)) / 48.0;
                            tempX = _maskPolygon[_currentMaskPolygon]._tempPt.X + (alf * (tempY - _maskPolygon[_currentMaskPolygon]._tempPt.Y));
                            sh = tempX % 4;

                            if (sh != 0)
                            {
                                tempX = tempX + (4 - sh);
                            }

                            break;
                    }
                }


                // Third corner: x is snapped up or down to a multiple of 4 depending on flip and
                // mirror, and parity tests on the snapped x then set _vForFPGA to 100 or 200 and
                // may set _hForFPGA to 400.
                if (_maskPolygon[_currentMaskPolygon]._polylineCount == 3)
                {
                    // Neither flip nor mirror: round up, e.g. 961 becomes 964.
                    if (!_mflip && !_mmirror)
                    {
                        sh = tempX % 4;

                        if (sh != 0)
                        {
                            tempX = tempX + (4 - sh);
                        }

                        if (Math.Floor(tempX / 2) % 2 == 1)
                        {
                            _vForFPGA = 100;
                        }

                        if ((int)Math.Ceiling(tempX) % 4 != 0)
                        {
                            _hForFPGA = 400;
                        }

                    }
                    else if (!_mflip && _mmirror)
                    {
                        sh = tempX % 4;

                        if (sh != 0)
                        {
                            tempX = tempX - sh;
                        }

                        if (((int)Math.Round(tempX / 2)) % 2 == 0)
                        {
                            _vForFPGA = 200;
                        }
                        else
                        {
                            _vForFPGA = 100;
                        }
                        if ((int)Math.Round(tempX) % 4 != 0)
                        {
                            _hForFPGA = 400;
                        }
                    }
                    else if (_mflip && _mmirror)
                    {

                        sh = tempX % 4;

                        if (sh != 0)
                        {
                            tempX = tempX - sh;
                        }

                        if (((int)Math.Round(tempX / 2)) % 2 == 0)
                        {
                            _vForFPGA = 200;
                        }
                        else
                        {
                            _vForFPGA = 100;
                        }
                        if ((int)Math.Round(tempX) % 4 != 0)
                        {
                            _hForFPGA = 400;
                        }
                    }
                    else if (_mflip && !_mmirror)
                    {
                        sh = tempX % 4;

                        if (sh != 0)
                        {
                            tempX = tempX + (4 - sh);
                        }

                        if (((int)Math.Round(tempX / 2)) % 2 == 1)
                        {
                            _vForFPGA = 200;
                        }
                        else
                        {
                            _vForFPGA = 100;
                        }
                        if ((int)Math.Round(tempX) % 4 != 0)
                        {
                            _hForFPGA = 400;
                        }
                    }
                }

                // Fourth corner: the same 1/48 slope quantisation as the second, measured from
                // this polygon's _tempPt and snapped per flip/mirror key.
                if (_maskPolygon[_currentMaskPolygon]._polylineCount == 4)
                {
                    switch (((int)_mflip << 1) + ((int)_mmirror))
                    {
                        case 0:
                            alf = (tempX - _maskPolygon[_currentMaskPolygon]._tempPt.X) / (tempY - _maskPolygon[_currentMaskPolygon]._tempPt.Y);
                            alf = ((int)Math.Round(alf * 48)) / 48.0;
                            tempX = _maskPolygon[_currentMaskPolygon]._tempPt.X + (alf * (tempY - _maskPolygon[_currentMaskPolygon]._tempPt.Y));
                            sh = tempX % 4;

                            if (sh != 0)
                            {
                                tempX = tempX - sh;
                            }

                            break;

                        case 1:
                            alf = (tempX - _maskPolygon[_currentMaskPolygon]._tempPt.X) / (tempY - _maskPolygon[_currentMaskPolygon]._tempPt.Y);
                            alf = ((int)Math.Round(alf * 48)) / 48.0;
                            tempX = _maskPolygon[_currentMaskPolygon]._tempPt.X + (alf * (tempY - _maskPolygon[_currentMaskPolygon]._tempPt.Y));
                            sh = tempX % 4;

                            if (sh != 0)
                            {
                                tempX = tempX - sh;
                            }

                            break;

                        case 2:

                            alf = (tempX - _maskPolygon[_currentMaskPolygon]._tempPt.X) / (tempY - _maskPolygon[_currentMaskPolygon]._tempPt.Y);
                            alf = ((int)Math.Round(alf * 48)) / 48.0;
                            tempX = _maskPolygon[_currentMaskPolygon]._tempPt.X + (alf * (tempY - _maskPolygon[_currentMaskPolygon]._tempPt.Y));
                            sh = tempX % 4;


                            if (sh != 0)
                            {
                                tempX = tempX + (4 - sh);
                            }

                            break;

                        case 3:
                            alf = (tempX - _maskPolygon[_currentMaskPolygon]._tempPt.X) / (tempY - _maskPolygon[_currentMaskPolygon]._tempPt.Y);
                            alf = ((int)Math.Round(alf * 48)) / 48.0;
                            tempX = _maskPolygon[_currentMaskPolygon]._tempPt.X + (alf * (tempY - _maskPolygon[_currentMaskPolygon]._tempPt.Y));
                            sh = tempX % 4;

                            if (sh != 0)
                            {
                                tempX = tempX + (4 - sh);
                            }

                            break;
                    }
                }
            }

            double fixedX = tempX;
            double fixedY = tempY;
            if (_maskPolygon[_currentMaskPolygon]._polylineCount == 3)
            {
                if (!_ismirror)
                    fixedX += 2;

                fixedY += 2;
            }
            else if (_maskPolygon[_currentMaskPolygon]._polylineCount == 2)
            {
                fixedY += 2;
            }

            // Only the first corner is echoed to the page, in Imagesize units rounded and padded
            // with zeros to four digits; 12 becomes "0012". Math.Round rounds halves to even, so
            // 962.5 becomes "0962".
            if (_maskPolygon[_currentMaskPolygon]._polylineCount == 1)
            {
                ((ScriptObject)HtmlPage.Window.GetProperty("WriteHtmlP1")).InvokeSelf(Math.Round(tempX).ToString().PadLeft(4, '0'));
                ((ScriptObject)HtmlPage.Window.GetProperty("WriteHtmlP2")).InvokeSelf(Math.Round(tempY).ToString().PadLeft(4, '0'));
            }

            // Mirrored fourth corner: its[0] comes from the polygon's _tempPt, with y used as
            // stored and not rescaled as in the other branch, and its[1] comes from the current
            // corner.
            if (_ismirror && _maskPolygon[_currentMaskPolygon]._polylineCount == 4)
            {
                uint tx0 = (uint)Math.Round(_maskPolygon[_currentMaskPolygon]._tempPt.X);
                uint ty0 = (uint)Math.Round(_maskPolygon[_currentMaskPolygon]._tempPt.Y);
                its[0] = new iTVisionCGI.CPoint(tx0, ty0);

                uint tx1 = (uint)Math.Round(tempX);
                uint ty1 = (uint)Math.Round(tempY);
                its[1] = new iTVisionCGI.CPoint(tx1, ty1);


                if (_maskPolygon[_currentMaskPolygon]._polylineCount == 2)
                {
                    switch (((int)_mflip << 1) + ((int)_mmirror))
                    {
                        case 0:
                            its[0].x = ((int)Math.Round((its[0].y / its[1].y) * its[1].x));
                            its[1].x = (its[1].x % 4) != 0 ? its[1].x - (its[1].x % 4) : its[1].x;
                            break;

                        case 3:
                            its[0].x = ((int)Math.Round((its[0].y / its[1].y) * its[1].x));
                            its[1].x = (its[1].x % 4) != 0 ? its[1].x + (4 - (its[1].x % 4)) : its[1].x;
                            break;

                        case 1:
                            its[0].x = its[1].x - ((int)Math.Round((its[0].y / its[1].y) * its[1].x));
                            its[1].x = its[1].x % 4 != 0 ? its[1].x - (its[1].x % 4) : its[1].x;
                            break;

                        case 2:
                            its[0].x = its[1].x - ((int)Math.Round((its[0].y / its[1].y) * its[1].x));
                            its[1].x = its[1].x % 4 != 0 ? its[1].x + (4 - (its[1].x % 4)) : its[1].x;
                            break;
                    }
                }
                else
                {
                    // tx0 is snapped to a multiple of 4 per flip/mirror combination, using
                    // unsigned arithmetic (962 rounds up to 964 or down to 960), and _vForFPGA is
                    // then set to 0, 1 or 2 from the parity of tx0 / 2.
                    tx0 = (uint)Math.Round(_maskPolygon[_currentMaskPolygon]._tempPt.X);

                    if (!_mflip && !_mmirror)
                    {
                        tx0 = tx0 % 4 != 0 ? tx0 + (uint)(4 - (tx0 % 4)) : tx0;

                        if ((tx0 / 2) % 2 == 1)
                            _vForFPGA = 2;

                        if (tx0 % 4 != 0)
                            _hForFPGA = 4;
                    }
                    else if (!_mflip && _mmirror)
                    {
                        tx0 = tx0 % 4 != 0 ? tx0 - (uint)(tx0 % 4) : tx0;

                        if ((tx0 / 2) % 2 == 0)
                            _vForFPGA = 2;
                        else
                            _vForFPGA = 1;

                        if (tx0 % 4 != 0)
                            _hForFPGA = 4;
                    }
                    else if (_mflip && _mmirror)
                    {
                        tx0 = tx0 % 4 != 0 ? tx0 - (uint)(tx0 % 4) : tx0;

                        if ((tx0 / 2) % 2 == 0)
                            _vForFPGA = 1;
                        else
                            _vForFPGA = 0;

                        if (tx0 % 4 != 0)
                            _hForFPGA = 4;
                    }
                    else if (_mflip && !_mmirror)
                    {
                        tx0 = tx0 % 4 != 0 ? tx0 + (uint)(4 - (tx0 % 4)) : tx0;

                        if ((tx0 / 2) % 2 == 1)
                            _vForFPGA = 1;
                        else
                            _vForFPGA = 0;

                        if (tx0 % 4 != 0)
                            _hForFPGA = 4;
                    }
                }
            }
            else
            {
                // Non-mirrored or not-yet-complete polygons take y from the polygon's _tempPt
                // scaled into Imagesize units; Math.Max clamps a negative value to 0 before the
                // cast to uint.
                uint tx0 = (uint)Math.Round(_maskPolygon[_currentMaskPolygon]._tempPt.X);
                // 2015-09-25 Add codes
                // tempY값이 마지막 Polygon에 의해 실시간으로 변경되어 Polygon Stop 되는 문제 수정
                // _currentMaskPolygon번째 Polygon의 y값만 갱신됨을 확인
                uint ty0 = (uint)Math.Max(0.0, Math.Round((_maskPolygon[_currentMaskPolygon]._tempPt.Y * Imagesize.Height / _imageFrameHeight)));
                // 2015-10-09 PTZ 상황에서 Mask Polygon을 그릴 때 CGI 명령의 y좌표가 간혹 음수로 생성되는 문제 수정 
                if (ty0 < 0)
                    ty0 = 0;
                // its[0] is the previous corner and its[1] the current one, both in Imagesize
                // units.
                its[0] = new iTVisionCGI.CPoint(tx0, ty0);

                uint tx1 = (uint)Math.Round(tempX);
                uint ty1 = (uint)Math.Round(tempY);
                its[1] = new iTVisionCGI.CPoint(tx1, ty1);
            }

            // Third click: the two remaining corners are derived by shifting corners 0 and 1 by
            // _hForFPGA horizontally (left when mirrored, right otherwise) and by _vForFPGA
            // downward. For example its[0] (960,100), its[1] (1000,340), h 4 and v 2 give its[3]
            // (964,102) and its[2] (1004,342).
            if (_maskPolygon[_currentMaskPolygon]._polylineCount == 3)
            {
                if (_ismirror)
                {
                    its[3] = new iTVisionCGI.CPoint((uint)(its[0].x - _hForFPGA), its[0].y + _vForFPGA);
                    its[2] = new iTVisionCGI.CPoint((uint)(its[1].x - _hForFPGA), its[1].y + _vForFPGA);
                }
                else
                {
                    its[3] = new iTVisionCGI.CPoint((uint)(its[0].x + _hForFPGA), its[0].y + _vForFPGA);
                    its[2] = new iTVisionCGI.CPoint((uint)(its[1].x + _hForFPGA), its[1].y + _vForFPGA);
                }
            }

            // Fourth click: depending on where corner 1 lies relative to corners 0 and 2, one
            // derived corner is rebuilt and its[1].x is nudged left by 1 or 3 when the rebuilt
            // corner lies past corner 2.
            if (_maskPolygon[_currentMaskPolygon]._polylineCount == 4)
            {
                if (_ismirror)
                {
                    // 2015-10-07 시계 반대방향으로 검은화면이 생성되는 문제
                    // 선을 그리면서 2번 점의 X좌표가 2씩 증가하기 때문에 생기는 현상
                    // its[1].x -= 2; 추가
                    if (its[1].y > its[0].y || its[1].x > its[2].x)
                    {
                        // Corner 3 is rebuilt from corner 0; a 1-unit nudge follows when corner 3
                        // falls below or to the left of corner 2.
                        its[3] = new iTVisionCGI.CPoint((uint)(its[0].x - _hForFPGA), its[0].y + _vForFPGA);

                        if (its[3].y > its[2].y || its[3].x < its[2].x)
                            its[1].x -= 1;
                    }
                    else
                    {
                        // Otherwise corner 2 is rebuilt from corner 1, and the nudge is 3 units.
                        its[2] = new iTVisionCGI.CPoint((uint)(its[1].x - _hForFPGA), its[1].y + _vForFPGA);

                        if (its[3].y > its[0].y || its[3].x < its[2].x)
                            its[1].x -= 3;
                    }
                }
                else
                {
                    //노트북, 자동차 등 수직선을 그렸을 때 FPGA Fail이 생기는 문제 수정
                    //사용자는 수직으로 선을 그렸다고 생각하지만 실제로 그은 선은 1~2° 틀어져 있기 때문에
                    //그 각도를 0°로 맞춰줘야 함
                    if ((SimpleUtil.Is8000CameraCategory(ProductName) || SimpleUtil.Is9000CameraCategory(ProductName) || SimpleUtil.Is7020CameraCategory(ProductName)) && its[0].x == its[1].x &&
                        its[1].x == its[2].x && its[2].x == its[3].x)
                    {
                        // When all four x values coincide, corners 1 and 2 move 2 units right, so
                        // 960 on all corners becomes 960, 962, 962 and 960, which gives the mask
                        // non-zero width.
                        its[1].x += 2;
                        its[2].x += 2;
                    }

                    // 2015-10-07 시계 반대방향으로 검은화면이 생성되는 문제
                    // 선을 그리면서 2번 점의 X좌표가 2씩 증가하기 때문에 생기는 현상
                    // its[1].x -= 2; 추가
                    if (its[1].y < its[0].y || its[1].x < its[2].x)
                    {
                        // Non-mirrored mirror image of the rule above, with the offset applied to
                        // the right: corner 3 is rebuilt from corner 0, and corner 1 moves 1 unit
                        // left if corner 3 sits below or right of corner 2.
                        its[3] = new iTVisionCGI.CPoint((uint)(its[0].x + _hForFPGA), its[0].y + _vForFPGA);

                        if (its[3].y > its[2].y || its[3].x > its[2].x)
                            its[1].x -= 1;
                    }
                    else
                    {
                        // Otherwise corner 2 is rebuilt from corner 1 with the 3-unit nudge.
                        its[2] = new iTVisionCGI.CPoint((uint)(its[1].x + _hForFPGA), its[1].y + _vForFPGA);

                        if (its[3].y > its[0].y || its[3].x > its[2].x)
                            its[1].x -= 3;
                    }
                }
            }

            // The fourth corner completes the mask: it is marked valid, the count grows, and the
            // settings window opens unless the mask is being re-drawn.
            if (_maskPolygon[_currentMaskPolygon]._polylineCount == 4)
            {
                _maskPolygon[_currentMaskPolygon]._isValid = true;
                _maskPolygonCount++;

                if (!_mask_modifying)
                    CreateMaskPolygonWindow();
            }

            // The polygon is sent on every click, including partial ones, under the fixed name
            // "Untitled".
            SetCGIAddMaskPolygon(_maskPolygon[_currentMaskPolygon], "Untitled");

            // On completion any pending modify entry for this slot is cleared, whether or not the
            // mask was being edited, and DoMaskPolygon runs.
            if (_maskPolygon[_currentMaskPolygon]._polylineCount == 4)
            {
                RemoveCGIModifyMaskPolygon(_currentMaskPolygon);
                DoMaskPolygon();
            }

            // _tempPt is updated only after all the calculations above have used the previous
            // click.
            _tempPt.X = relativeX;
            _tempPt.Y = relativeY;

        }

        /// <summary>
        /// Selecting an existing mask on a Privacy or Privacy7000 page puts it into edit mode: the
        /// slot is matched by its path, marked invalid, its select handler is detached, its modify
        /// entry is cleared, its label is removed and the privacy window is opened on it.
        /// </summary>
        void SelectMaskPolygon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (((PageMode)_pageMode) != PageMode.Privacy && ((PageMode)_pageMode) != PageMode.Privacy7000) return;

            IEnumerable<MaskPolygon> A = _maskPolygon.Where(x => x._polygonPath == (System.Windows.Shapes.Path)sender);

            if (A.ToList().Count == 0)
                return;

            int index = A.ToList()[0].id;

            _mask_modifying = true;
            _currentMaskPolygon = index;
            _maskPolygon[_currentMaskPolygon]._isValid = false;
            ((System.Windows.Shapes.Path)_maskPolygon[_currentMaskPolygon]._polygonPath).MouseLeftButtonUp -= new MouseButtonEventHandler(SelectMaskPolygon_MouseLeftButtonUp);
            RemoveCGIModifyMaskPolygon(_currentMaskPolygon);
            TransformCanvas.Children.Remove(_privacyDescriptionPath[_currentMaskPolygon]);
            privacyPolygonWin.SetAreaSetting(index);
        }

        /// <summary>
        /// Right-clicking discards the mask polygon at _currentMaskPolygon and writes the last
        /// clicked frame point to the page.
        /// </summary>
        private void _polygonPath_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (((PageMode)_pageMode) != PageMode.Privacy && ((PageMode)_pageMode) != PageMode.Privacy7000) return;

            SetMaskPolyDisplay(_currentMaskPolygon, true);

            // The last click in frame units; _tempPt is read before the teardown below.
            double relativeX = _tempPt.X;
            double relativeY = _tempPt.Y;

            TransformCanvas.Children.Remove(_maskPolygon[_currentMaskPolygon]._tempLine);
            _maskPolygon[_currentMaskPolygon]._polygonPath.MouseRightButtonUp -= new MouseButtonEventHandler(_polygonPath_MouseRightButtonUp);
            _maskPolygon[_currentMaskPolygon]._polyline.Initialize();
            _maskPolygon[_currentMaskPolygon]._pf.Segments.Clear();
            _maskPolygon[_currentMaskPolygon]._pg.Figures.Clear();
            TransformCanvas.Children.Remove(_maskPolygon[_currentMaskPolygon]._polygonPath);
            _maskPolygon[_currentMaskPolygon]._polylineCount = 0;
            _maskPolygon[_currentMaskPolygon]._isValid = false;
            // 2015-10-15 Add : UI 위치상의 Orange Rectangle 위치와 전달된 값의 차이를 보 정
            relativeX = relativeX - 3;
            // After the 3-unit shift the values are rounded and padded to four digits: a last
            // click at (500.4, 200.6) gives "0497" and "0198".
            relativeY = relativeY - 3;
            string data = Math.Round(relativeX).ToString().PadLeft(4, '0');
            ((ScriptObject)HtmlPage.Window.GetProperty("WriteHtmlP1")).InvokeSelf(data);

            data = Math.Round(relativeY).ToString().PadLeft(4, '0');
            ((ScriptObject)HtmlPage.Window.GetProperty("WriteHtmlP2")).InvokeSelf(data);
        }

        #endregion

        #region Event

        #region Metadata Traffic Alarm - Virtual Line Line Crossing
        /// <summary>
        /// Red endpoint of the traffic crossing line; ignored unless the traffic polyline is
        /// visible. Only the click's Y is used: x = render_width - (render_height - relativeY) ×
        /// (render_height / render_width), and y is fixed at 0.
        /// </summary>
        void MetadataTrafficAlarm_MouseLeftButtonDown_Red(object sender, MouseButtonEventArgs e)
        {
            if (_polyline_MetadataTraffci.Visibility != Visibility.Visible)
                return;

            //2014-10-06 MT의 iTranSearch의 Detail Setting과 여기서 보이는 좌표의 부호가 반대이긴 하나 실제 CGI 좌표는 서로 일치했음을 확인
            //mt - virtual line left top은 (width,0) 이설정되어 있음.
            System.Windows.Point point = e.GetPosition(imaginaryCrossHair);
            double relativeX = point.X / imaginaryCrossHair.ActualWidth * _imageFrameWidth;
            double relativeY = point.Y / imaginaryCrossHair.ActualHeight * _imageFrameHeight;
            // With double values 3840 and 2160 and relativeY 1080, this is 3840 - 1080 × 0.5625 =
            // 3232.5, which Math.Round takes to the even 3232.
            uint tx0 = (uint)Math.Round((render_width) - ((render_height - relativeY) * (render_height / render_width)));
            uint ty0 = 0;

            iTVisionCGI.CPoint tmp = new iTVisionCGI.CPoint(tx0, 0);
            // Stored as the first endpoint for the 3D-cross parameters on m_pApp.
            m_pApp._para3dcross_p1 = tmp;

            //2014-10-06 Image Size 조절 필요. RenderWidth가 3840, RenderHeight가 2160임. 여기서는 아래 수치 x 4를 해야 함.
            //이미지 사이즈는 4000, 2960임.
        }

        /// <summary>
        /// Yellow endpoint, using the same formula as the red one; the result becomes the second
        /// endpoint, _para3dcross_p2.
        /// </summary>
        void MetadataTrafficAlarm_MouseLeftButtonDown_Yellow(object sender, MouseButtonEventArgs e)
        {
            if (_polyline_MetadataTraffci.Visibility != Visibility.Visible)
                return;

            System.Windows.Point point = e.GetPosition(imaginaryCrossHair);
            double relativeX = point.X / imaginaryCrossHair.ActualWidth * _imageFrameWidth;
            double relativeY = point.Y / imaginaryCrossHair.ActualHeight * _imageFrameHeight;
            uint tx1 = (uint)Math.Round((render_width) - ((render_height - relativeY) * (render_height / render_width)));
            uint ty1 = 0;

            iTVisionCGI.CPoint tmp = new iTVisionCGI.CPoint(tx1, 0);
            m_pApp._para3dcross_p2 = tmp;
        }

        #endregion

        #region Handler

        /// <summary>
        /// The alarm frame on LayoutRoot; it is replaced by a new Rectangle each time a non-OFF
        /// event arrives.
        /// </summary>
        System.Windows.Shapes.Rectangle _eventrect = new System.Windows.Shapes.Rectangle(); // 포괄 사각형

        /// <summary>
        /// Queues the work on the UI thread through Dispatcher.BeginInvoke, so it can be called
        /// from a non-UI thread and returns before the work runs.
        /// </summary>
        private void SetEventHandler(EventType evtType, int alarmPort)
        {
            this.Dispatcher.BeginInvoke(delegate
            {
                if (evtType != EventType.OFF)
                {
                    // SetEventClear runs before a new frame is built, so this handler and it share
                    // _eventrect.
                    SetEventClear();

                    _eventrect = new Rectangle();
                    // With hit testing off, clicks pass through the frame to the shapes beneath
                    // it.
                    _eventrect.IsHitTestVisible = false;
                    _eventrect.Fill = new SolidColorBrush(Colors.Transparent);
                    _eventrect.Stroke = new SolidColorBrush(Colors.Yellow);
                    _eventrect.StrokeThickness = 5;

                    _eventrect.SetValue(Canvas.TopProperty, 0.00);
                    _eventrect.SetValue(Canvas.LeftProperty, 0.00);
                    // Sized to the control's own Width and Height and pinned to the top-left
                    // corner.
                    _eventrect.Width = Width;
                    _eventrect.Height = Height;
                    LayoutRoot.Children.Add(_eventrect);
                }

                // Ports at or beyond _relayCount go to the single AUX output, and lower ports go
                // to their relay. With _relayCount 2, ports 0 and 1 switch relays and port 2
                // switches AUX; with _relayCount 0, every port goes to RelayOnOff.
                if (evtType == EventType.AUX)
                {
                    Debug.WriteLine("[AUX]11:" + _relayCount + " : " + alarmPort);

                    //2014-12-8 내부 구조 변경에 따른 소스 수정
                    if (_relayCount > 0 && alarmPort >= _relayCount)
                    {
                        Debug.WriteLine("[AUX]22:");
                        ScriptObject scriptObject = (ScriptObject)HtmlPage.Window.GetProperty("AuxOnOff");
                        scriptObject.InvokeSelf(new object[] { "On", 0 });
                    }
                    else
                    {
                        Debug.WriteLine("[AUX]33:");
                        ScriptObject scriptObject = (ScriptObject)HtmlPage.Window.GetProperty("RelayOnOff");
                        scriptObject.InvokeSelf(new object[] { "On", alarmPort });
                    }

                    Debug.WriteLine("[AUX]44:");
                }

                // OFF uses the same relay/AUX split with "Off", and draws no frame.
                if (evtType == EventType.OFF)
                {
                    Debug.WriteLine("[AUX]55:");

                    if (_relayCount > 0 && alarmPort >= _relayCount)
                    {
                        ScriptObject scriptObject = (ScriptObject)HtmlPage.Window.GetProperty("AuxOnOff");
                        scriptObject.InvokeSelf(new object[] { "Off", 0 });
                        Debug.WriteLine("[AUX]66:");
                    }
                    else
                    {
                        ScriptObject scriptObject = (ScriptObject)HtmlPage.Window.GetProperty("RelayOnOff");
                        scriptObject.InvokeSelf(new object[] { "Off", alarmPort });
                    }
                }
            });
        }
        #endregion

        #endregion

        #region

        /* 2014-11-17 : Reconnect Handler는 jpeg frame 수신 error일 때만 수행하도록 수정 및 아래 함수 구현
                     * temperature : 25 -> 20
                     * temperature : 45 -> 55
                     */
        int _tempLowConnectCount = 0; //2014-11-17 Enough!
        /// <summary>
        /// Readings below 20 °C are counted, and action starts only once the counter exceeds 10.
        /// From 0, calls 1 to 11 raise it to 11 and the twelfth low reading stops playback; nothing
        /// here resets the counter, so every later low reading repeats the stop. Readings of 20 °C
        /// or more only hide the warning while playback is running.
        /// </summary>
        private void TemperatureCheckAction(int temperature)
        {
            if (temperature < 20)
            {
                if (_tempLowConnectCount > 10)
                {
                    // 2014-11-17 낮은 온도의 지속되는 경우 성능 저하가 발생하므로 정해진 시간만큼만 무시하도록 수정
                    // 20°C 이하의 낮은 온도가 지속되면 Device Freeze 발생하므로 조치함.
                    this.Dispatcher.BeginInvoke(delegate
                    {
                        // Stops the stream and clears the JPEG viewer's image, then shows the
                        // low-temperature and reconnect messages with the current reading.
                        StopPlay();
                        VNPJpgViewer.Source = null;
                        Debug.WriteLine("### Low Temperature.. RECONNECT!!! ###");
                        TemperatureDisplay.Text = WebViewer.Resources.Strings.TEMPERATURE_TOO_LOW + " : " + temperature + "°C";
                        TemperatureDisplay.Text += System.Environment.NewLine
                            + WebViewer.Resources.Strings.TEMPERATURE_WAIT + System.Environment.NewLine
                            + System.Environment.NewLine
                            + WebViewer.Resources.Strings.TRYING_RECONNECT;
                        TemperatureDisplay.Visibility = Visibility.Visible;
                    });
                }
                else
                {
                    _tempLowConnectCount++;
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(delegate
                {
                    // The warning is hidden only when _isRunning is set, so a stopped player keeps
                    // it on screen.
                    if (_isRunning)
                    {
                        TemperatureDisplay.Visibility = Visibility.Collapsed;
                    }
                });
            }
        }

        #endregion
    }
}
