/*
 * Turns left-button presses on the drawing overlay into shapes on TransformCanvas. When _isShape
 * is set, a press starts a zero-size rectangle for area zoom, IV/MD rules or privacy masks.
 * Otherwise each press adds one vertex to a detection polygon, a two-point virtual line or a
 * privacy-mask polygon, and points that cross the outline or lie too close to a vertex are
 * rejected. A finished shape opens a settings window, whose Closed handler writes the choices back
 * into the shared _defArea, _vLine or _maskPolygon entry or calls the SetCGI methods. Right-button
 * handlers reopen these windows using the id stored in each shape's Tag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Browser;
namespace WebViewer
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Runs for every left press on the overlay. The rectangle section and the three polygon
        /// sections are gated by separate flags, and an early return ends the whole handler. pt is
        /// relative to the sender and is used by all sections.
        /// </summary>
        private void DrawOverlay_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            Point pt = e.GetPosition(sender as UIElement);
            // In these two mode strings the press position is stored as integers. Convert.ToInt32
            // rounds half to even, so X = 10.5 becomes 10 and X = 11.5 becomes 12. This happens
            // before the context-menu check, so it is recorded even when the press does nothing
            // else.
            if (_setmode == "Privacy_5190" || _setmode == "VAMask")
            {
                _mouseLeftButtonDownX = Convert.ToInt32(pt.X);
                _mouseLeftButtonDownY = Convert.ToInt32(pt.Y);
                System.Diagnostics.Debug.WriteLine("[Privacy] Mouse Left Button Down : X - " + _mouseLeftButtonDownX + ", Y -" + _mouseLeftButtonDownY);
            }
            // While the context menu is open, a press only records the position above and starts
            // no drawing.
            if (ContextMenu.Visibility == Visibility.Visible)
            {
                return;
            }
            else
            {   
                #region MD, IV, AREAZOOM setting start
                #region Rectangle drawing start
                // Rectangle section: the press fixes the anchor corner and creates a rectangle of
                // zero width and height.
                if (_isShape == true)
                {
                    // Privacy mask limitation
                    if (_rectcount >= _maxMaskRect && _isDrawingAreaZoom == false)
                    {
                        // Once _rectcount reaches _maxMaskRect outside area zoom, shape mode is
                        // switched off, so later presses skip this section until something sets
                        // _isShape again.
                        _isShape = false;
                        return;
                    }
                    if (_isDrawingAreaZoom)
                    {
                        // Area zoom keeps one region, so the previous _blcRect is taken off the
                        // canvas before any new drawing.
                        TransformCanvas.Children.Remove(_blcRect);
                    }
                    
                    // PAS : Area Zoom : User can draw only one area zoom region area.
                    if (_isDrawingAreaZoom && _isAZMoving)
                    {
                        // This return comes after the removal above, so while an area-zoom region
                        // is moving, a press still removes _blcRect but does not start a new
                        // rectangle.
                        return;
                    }
                    #region Area configurations
                    // CGI Specification - Privacy Mask
                    // CGI 2.3 If there are not window in camera's view, privacy masking does not work properly.
                    //         If there are multiple Privacy Mask window, overlapping masking can cause unexpected result.
                    // So, overlapping the privacy masking window is not allowed. After applying changes, change _isShape to false.
                    if (_pageMode == PageMode.VAMaskRect || _pageMode == PageMode.BackLightCompensation || _pageMode == PageMode.Privacy7000)
                    {
                        // to prevent overlapping
                        if (_isCGIApplying)
                            return;
                        // Leaves _currentRect at the highest index whose _privacyRect slot is
                        // filled. With slots 0 and 2 filled it becomes 2; with every slot null it
                        // keeps its old value.
                        for (int i = 0; i < _maxMaskRect; i++)
                        {
                            if (_privacyRect[i] != null)
                                _currentRect = i;
                        }
                    }
                    #endregion
                    // Draw rectangle for identifying area
                    _beginPt = e.GetPosition(sender as UIElement);
                    // _isMouseDown marks a drag in progress. Capturing the mouse on
                    // TransformCanvas routes later mouse events to the canvas even when the
                    // pointer leaves it.
                    _isMouseDown = true;
                    TransformCanvas.CaptureMouse();
                    // Removing the previous _rect first keeps only one in-progress rectangle on
                    // the canvas.
                    TransformCanvas.Children.Remove(_rect);
                    // PAS : Area Zoom - Draw A Rectangle.
                    #region Rectangle For Area
                    Rectangle rectangle = new Rectangle();
                    // The rectangle is added to the canvas first, then positioned at _beginPt with
                    // zero size, so it is invisible until its size changes.
                    TransformCanvas.Children.Add(rectangle);
                    rectangle.SetValue(Canvas.LeftProperty, _beginPt.X);
                    rectangle.SetValue(Canvas.TopProperty, _beginPt.Y);
                    rectangle.Width = 0;
                    rectangle.Height = 0;
                    if (_isDrawingAreaZoom)
                    {
                        // Area zoom shows a yellow outline with a transparent fill, so the video
                        // stays visible inside the region.
                        rectangle.Stroke = new SolidColorBrush(Colors.Yellow);
                        rectangle.Fill = new SolidColorBrush(Colors.Transparent);
                    }
                    else
                    // PAS : IV Draw || MD Draw.
                    if (_pageMode == PageMode.IVandMDRule || _pageMode == PageMode.ROIArea)
                    {
                        // For IV?
                        rectangle.Stroke = new SolidColorBrush(Colors.Cyan);
                        // For MD?
                        rectangle.Fill = new SolidColorBrush(Colors.Cyan);
                        // At opacity 0.3 the cyan fill tints the rule area without hiding the
                        // picture underneath.
                        rectangle.Opacity = 0.3;
                    }
                    else    // PAS : Privacy Masking Rect
                    {
                        // Privacy-mask rectangles have no visible outline and are filled solid
                        // with _currentPrivacyColor.
                        rectangle.Stroke = new SolidColorBrush(Colors.Transparent);
                        // PRIVATE FACING OBJECT DETECTION (PFOD) : group alarm privacy mask area
                        rectangle.Fill = new SolidColorBrush(_currentPrivacyColor);
                    }
                    rectangle.StrokeThickness = 1;
                    // _rect keeps a reference to the new rectangle so the next press can remove it
                    // from the canvas.
                    _rect = rectangle;
                    #endregion
                }
                #endregion
                #endregion

                #region Detection Area Setting
                // Draw polygon for detection area
                // PAS : Detection Area.
                if (_isDrawingPolygon && _defAreaCount < 3 && _areaCount < 3)
                {
                    // Presses with Y outside the range 8 to 248 are ignored. For example, Y = 250
                    // returns before any state changes, so no vertex or flag is touched.
                    if (pt.Y > 248 || pt.Y < 8)
                        return;
                    // Calls the host page's JavaScript function DisableIVSelect with "1" while a
                    // polygon is being drawn.
                    HtmlPage.Window.Invoke("DisableIVSelect", new object[] { "1" });
                    // MouseLost Workaround Option
                    _isDrawingProgress = true;
                    // A fresh LineSegment is placed in the next slot before the point is
                    // validated. If the point is rejected below, _polylineCount does not advance,
                    // so the next press overwrites that slot.
                    _defArea[_currentArea]._polyline[_defArea[_currentArea]._polylineCount] = new LineSegment();
                    // It's a first point
                    if (_defArea[_currentArea]._polylineCount == 0)
                    {
                        // Set the start point of first line.
                        _defArea[_currentArea]._pf.StartPoint = pt;
                        // On the first press, StartPoint and the temporary line all collapse onto
                        // pt. The same point is also stored as segment 0 further down, so it
                        // counts as vertex one.
                        _defArea[_currentArea]._tempLine.X1 = _defArea[_currentArea]._pf.StartPoint.X;
                        _defArea[_currentArea]._tempLine.Y1 = _defArea[_currentArea]._pf.StartPoint.Y;
                        _defArea[_currentArea]._tempLine.X2 = _defArea[_currentArea]._pf.StartPoint.X;
                        _defArea[_currentArea]._tempLine.Y2 = _defArea[_currentArea]._pf.StartPoint.Y;
                    }
                    else
                    {   // Not a first point.
                        // On later presses, the temporary line starts and ends at _tempPt.
                        _defArea[_currentArea]._tempLine.X1 = _defArea[_currentArea]._tempPt.X;
                        _defArea[_currentArea]._tempLine.Y1 = _defArea[_currentArea]._tempPt.Y;
                        _defArea[_currentArea]._tempLine.X2 = _defArea[_currentArea]._tempPt.X;
                        _defArea[_currentArea]._tempLine.Y2 = _defArea[_currentArea]._tempPt.Y;
                    }
                    // The temporary line is yellow and 3 units thick so the edge in progress
                    // stands out from finished shapes.
                    _defArea[_currentArea]._tempLine.Stroke = new SolidColorBrush(Colors.Yellow);
                    _defArea[_currentArea]._tempLine.StrokeThickness = 3;
                    // The Contains check keeps the temporary line from being added twice; adding
                    // an element that already has a parent raises an exception.
                    if (!TransformCanvas.Children.Contains(_defArea[_currentArea]._tempLine)) TransformCanvas.Children.Add(_defArea[_currentArea]._tempLine);
                    // Once three or more vertices exist, the new edge from the last vertex to pt
                    // is tested with CheckIntersectLine.
                    if(_defArea[_currentArea]._polylineCount > 2){
                        // When that check returns true, the point is dropped and the temporary
                        // line is re-anchored at the last accepted vertex, so the polygon stays
                        // unchanged.
                        if (CheckIntersectLine(pt, _defArea[_currentArea]._polyline[_defArea[_currentArea]._polylineCount - 1].Point))
                        {
                            _defArea[_currentArea]._tempLine.X1 = _defArea[_currentArea]._polyline[_defArea[_currentArea]._polylineCount - 1].Point.X;
                            _defArea[_currentArea]._tempLine.Y1 = _defArea[_currentArea]._polyline[_defArea[_currentArea]._polylineCount - 1].Point.Y;
                            return;
                        }
                    }                   
                    // Accepts the vertex: the segment gets pt, joins the PathFigure and the count
                    // advances.
                    _defArea[_currentArea]._polyline[_defArea[_currentArea]._polylineCount].Point = pt;
                    _defArea[_currentArea]._pf.Segments.Add(_defArea[_currentArea]._polyline[_defArea[_currentArea]._polylineCount]);
                    _defArea[_currentArea]._polylineCount++;
                    // The detection area closes automatically at the fourth vertex, so it is
                    // always a quadrilateral.
                    if (_defArea[_currentArea]._polylineCount >= 4)
                    {
                        // Tests the closing edge from the last vertex back to StartPoint. If
                        // CheckIntersectLine returns true, the fourth vertex is removed, the count
                        // drops back to 3, and the temporary line restarts from the third vertex.
                        if (CheckIntersectLine(_defArea[_currentArea]._pf.StartPoint, _defArea[_currentArea]._polyline[_defArea[_currentArea]._polylineCount - 1].Point))
                        {
                            _defArea[_currentArea]._tempLine.X1 = _defArea[_currentArea]._polyline[_defArea[_currentArea]._polylineCount - 2].Point.X;
                            _defArea[_currentArea]._tempLine.Y1 = _defArea[_currentArea]._polyline[_defArea[_currentArea]._polylineCount - 2].Point.Y;
                            _defArea[_currentArea]._pf.Segments.Remove(_defArea[_currentArea]._polyline[_defArea[_currentArea]._polylineCount - 1]);
                            _defArea[_currentArea]._polylineCount--;
                            return;
                        }
                        // Closing and filling the figure turns the open polyline into a filled
                        // quadrilateral.
                        _defArea[_currentArea]._pf.IsClosed = true;
                        _defArea[_currentArea]._pf.IsFilled = true;
                        // Alpha 100 of 255 gives a translucent light grey, so the video shows
                        // through the area.
                        _defArea[_currentArea]._polygonPath.Fill = new SolidColorBrush(Color.FromArgb(100, 200, 200, 200));
                        _isDrawingPolygon = false;
                        _defArea[_currentArea]._isValid = true;
                        // Both counters rise together. _areaCount is shared with virtual lines, so
                        // the two shape kinds together stay under 3 through the entry conditions.
                        _defAreaCount++;
                        _areaCount++;
                        // Set unique id for each polygonPath
                        _defArea[_currentArea]._polygonPath.Tag = _defArea[_currentArea].id;
                        _defArea[_currentArea]._polygonPath.MouseRightButtonUp += _polygonPath_MouseRightButtonUp;
                        
                        // MouseLost Workaround Option
                        _isDrawingProgress = false;
                        // Opens the settings window for the new area with isModifying false. That
                        // popup may also discard the area if it is too small.
                        _polygonPath_popUp(_defArea[_currentArea].id, false);

                    }
                }
                #endregion

                #region VLine Setting
                // Virtual-line section: this mirrors the polygon logic but finishes after two
                // points. It uses the same Y range and the shared _areaCount limit.
                if (_isDrawingVLine && _vlineCount < 3 && _areaCount < 3)
                {
                    if (pt.Y > 248 || pt.Y < 8)
                        return;
                    HtmlPage.Window.Invoke("DisableIVSelect", new object[] { "1" });
                    // MouseLost Workaround Option
                    _isDrawingProgress = true;
                    // Allocates the slot for the next point before validation, the same way as the
                    // detection-area section.
                    _vLine[_currentVLine]._polyline2[_vLine[_currentVLine]._polylineCount2] = new LineSegment();
                    // It's a first point
                    if (_vLine[_currentVLine]._polylineCount2 == 0)
                    {
                        // Set the start point of first line.
                        _vLine[_currentVLine]._pf2.StartPoint = pt;
                        // On the first point, the temporary line collapses onto the start point.
                        _vLine[_currentVLine]._tempLine2.X1 = _vLine[_currentVLine]._pf2.StartPoint.X;
                        _vLine[_currentVLine]._tempLine2.Y1 = _vLine[_currentVLine]._pf2.StartPoint.Y;
                        _vLine[_currentVLine]._tempLine2.X2 = _vLine[_currentVLine]._pf2.StartPoint.X;
                        _vLine[_currentVLine]._tempLine2.Y2 = _vLine[_currentVLine]._pf2.StartPoint.Y;
                    }
                    else
                    {   // Not a first point.
                        _vLine[_currentVLine]._tempLine2.X1 = _vLine[_currentVLine]._tempPt2.X;
                        _vLine[_currentVLine]._tempLine2.Y1 = _vLine[_currentVLine]._tempPt2.Y;
                        _vLine[_currentVLine]._tempLine2.X2 = _vLine[_currentVLine]._tempPt2.X;
                        _vLine[_currentVLine]._tempLine2.Y2 = _vLine[_currentVLine]._tempPt2.Y;
                    }
                    _vLine[_currentVLine]._tempLine2.Stroke = new SolidColorBrush(Colors.Yellow);
                    _vLine[_currentVLine]._tempLine2.StrokeThickness = 3;
                    // The Contains check keeps the temporary line from being added to the canvas a
                    // second time.
                    if (!TransformCanvas.Children.Contains(_vLine[_currentVLine]._tempLine2)) TransformCanvas.Children.Add(_vLine[_currentVLine]._tempLine2);
                    if (_vLine[_currentVLine]._polylineCount2 > 2)
                    {
                        // This check only applies once more than two points exist. Because the
                        // line completes at two points, it does not come into play in the flow
                        // shown here.
                        if (CheckIntersectLine2(pt, _vLine[_currentVLine]._polyline2[_vLine[_currentVLine]._polylineCount2 - 1].Point))
                        {
                            _vLine[_currentVLine]._tempLine2.X1 = _vLine[_currentVLine]._polyline2[_vLine[_currentVLine]._polylineCount2 - 1].Point.X;
                            _vLine[_currentVLine]._tempLine2.Y1 = _vLine[_currentVLine]._polyline2[_vLine[_currentVLine]._polylineCount2 - 1].Point.Y;                            
                            return;
                        }
                    }
                    if (_vLine[_currentVLine]._polylineCount2 >= 1)
                    {
                        // Euclidean distance from pt to the first point. With the first point at
                        // (100,100) and a press at (120,120), the distance is sqrt(400+400) ≈
                        // 28.3, which is within 32, so the press is rejected and the line stays at
                        // one point.
                        double dist2 = Math.Sqrt(Math.Abs(Math.Pow((pt.X - _vLine[_currentVLine]._polyline2[0].Point.X), 2))
                                        + Math.Abs(Math.Pow((pt.Y - _vLine[_currentVLine]._polyline2[0].Point.Y), 2)));
                        // Requiring more than 32 units between the two ends keeps a virtual line
                        // from being a near-zero stub.
                        if (dist2 <= 32)
                        {

                            _vLine[_currentVLine]._tempLine2.X1 = _vLine[_currentVLine]._polyline2[_vLine[_currentVLine]._polylineCount2 - 1].Point.X;
                            _vLine[_currentVLine]._tempLine2.Y1 = _vLine[_currentVLine]._polyline2[_vLine[_currentVLine]._polylineCount2 - 1].Point.Y;
                            return;
                        }
                    }
                    _vLine[_currentVLine]._polyline2[_vLine[_currentVLine]._polylineCount2].Point = pt;
                    _vLine[_currentVLine]._pf2.Segments.Add(_vLine[_currentVLine]._polyline2[_vLine[_currentVLine]._polylineCount2]);
                    _vLine[_currentVLine]._polylineCount2++;
                    // The second point completes the line. The figure stays open and unfilled, so
                    // it draws as a single segment.
                    if (_vLine[_currentVLine]._polylineCount2>= 2)
                    {
                        _vLine[_currentVLine]._pf2.IsClosed = false;
                        _vLine[_currentVLine]._pf2.IsFilled = false;
                        _isDrawingVLine = false;
                        _vLine[_currentVLine]._isValid = true;
                        _vlineCount++;
                        _areaCount++;
                        _vLine[_currentVLine]._polygonPath2.Fill = new SolidColorBrush(Color.FromArgb(100, 200, 200, 200));
                        // Set unique id for each polygonPath
                        _vLine[_currentVLine]._polygonPath2.Tag = _vLine[_currentVLine].id;
                        // Right-button up on the finished line reopens its settings through the id
                        // stored in the Tag.
                        _vLine[_currentVLine]._polygonPath2.MouseRightButtonUp += _polygonPath2_MouseRightButtonUp;

                        // MouseLost Workaround Option
                        _isDrawingProgress = false;
                        // Opens the virtual-line settings window for the new line.
                        _polygonPath2_popUp(_vLine[_currentVLine].id, false);

                    }
                }
                #endregion

                #region Privacy Mask Setting

                // Draw polygon for privacy mask
                // CGI 3-1 Since Polygon privacy masks are not supported by the XP products,
                // draw only rectangular privacy mask.
                // PAS : 7000 Privacy Mask.
                if (_isDrawingMaskPolygon && _maskPolygonCount < _maxMaskPolygon && _isCGIApplying == false)
                {
                    // For 7000, disable the brush
                    if (_pageMode == PageMode.Privacy7000)
                    {
                        // For Privacy7000, shape selection on the host page is disabled with "1"
                        // while the polygon is drawn. The reject branches below restore it with
                        // "0".
                        HtmlPage.Window.Invoke("DisableShapeSelect", new object[] { "1" });
                    }
                    // MouseLost Workaround Option
                    _isDrawingProgress = true;
                    // Slot allocation before validation, as in the other polygon sections.
                    _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount] = new LineSegment();
                    // It's a first point
                    if (_maskPolygon[_currentMaskPolygon]._polylineCount == 0)
                    {
                        // Set the start point of first line.
                        _maskPolygon[_currentMaskPolygon]._pf.StartPoint = pt;
                        _maskPolygon[_currentMaskPolygon]._tempLine.X1 = _maskPolygon[_currentMaskPolygon]._pf.StartPoint.X;
                        _maskPolygon[_currentMaskPolygon]._tempLine.Y1 = _maskPolygon[_currentMaskPolygon]._pf.StartPoint.Y;
                        _maskPolygon[_currentMaskPolygon]._tempLine.X2 = _maskPolygon[_currentMaskPolygon]._pf.StartPoint.X;
                        _maskPolygon[_currentMaskPolygon]._tempLine.Y2 = _maskPolygon[_currentMaskPolygon]._pf.StartPoint.Y;
                    }
                    else
                    {   // Not a first point.
                        _maskPolygon[_currentMaskPolygon]._tempLine.X1 = _maskPolygon[_currentMaskPolygon]._tempPt.X;
                        _maskPolygon[_currentMaskPolygon]._tempLine.Y1 = _maskPolygon[_currentMaskPolygon]._tempPt.Y;
                        _maskPolygon[_currentMaskPolygon]._tempLine.X2 = _maskPolygon[_currentMaskPolygon]._tempPt.X;
                        _maskPolygon[_currentMaskPolygon]._tempLine.Y2 = _maskPolygon[_currentMaskPolygon]._tempPt.Y;
                    }
                    _maskPolygon[_currentMaskPolygon]._tempLine.Stroke = new SolidColorBrush(Colors.Yellow);
                    _maskPolygon[_currentMaskPolygon]._tempLine.StrokeThickness = 3;
                    // The Contains check keeps the temporary line from being added twice.
                    if (!TransformCanvas.Children.Contains(_maskPolygon[_currentMaskPolygon]._tempLine)) TransformCanvas.Children.Add(_maskPolygon[_currentMaskPolygon]._tempLine);

                    if (_maskPolygon[_currentMaskPolygon]._polylineCount > 2)
                    {
                        // From the fourth point on, an edge that CheckMaskPolygonIntersectLine
                        // flags is rejected and the temporary line stays anchored at the last
                        // vertex.
                        if (CheckMaskPolygonIntersectLine(pt, _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 1].Point))
                        {
                            _maskPolygon[_currentMaskPolygon]._tempLine.X1 = _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 1].Point.X;
                            _maskPolygon[_currentMaskPolygon]._tempLine.Y1 = _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 1].Point.Y;

                            return;
                        }
                    }
                    if (_maskPolygon[_currentMaskPolygon]._polylineCount >= 1)
                    {
                        // Distance from pt to the previous vertex. With the last vertex at
                        // (50,50), a press at (70,60) gives sqrt(400+100) ≈ 22.4, which is within
                        // 32, so it is rejected.
                        double dist2 = Math.Sqrt(Math.Abs(Math.Pow((pt.X - _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 1].Point.X), 2))
                                        + Math.Abs(Math.Pow((pt.Y - _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 1].Point.Y), 2)));
                        if (dist2 <= 32)
                        {

                            _maskPolygon[_currentMaskPolygon]._tempLine.X1 = _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 1].Point.X;
                            _maskPolygon[_currentMaskPolygon]._tempLine.Y1 = _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 1].Point.Y;
                            return;
                        }
                    }


                    // Accepts the vertex and advances the count.
                    _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount].Point = pt;
                    _maskPolygon[_currentMaskPolygon]._pf.Segments.Add(_maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount]);
                    _maskPolygon[_currentMaskPolygon]._polylineCount++;
                    // The mask polygon also closes at the fourth vertex. dist is the gap between
                    // the first and the newest vertex.
                    if (_maskPolygon[_currentMaskPolygon]._polylineCount >= 4)
                    {
                        double dist = Math.Sqrt(Math.Abs(Math.Pow((_maskPolygon[_currentMaskPolygon]._polyline[0].Point.X - _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 1].Point.X), 2))
                                     + Math.Abs(Math.Pow((_maskPolygon[_currentMaskPolygon]._polyline[0].Point.Y - _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 1].Point.Y), 2)));
                        // If the closing edge crosses the outline, the fourth vertex is withdrawn
                        // and drawing continues from the third vertex.
                        if (CheckMaskPolygonIntersectLine(_maskPolygon[_currentMaskPolygon]._pf.StartPoint, _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 1].Point))
                        {
                            _maskPolygon[_currentMaskPolygon]._tempLine.X1 = _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 2].Point.X;
                            _maskPolygon[_currentMaskPolygon]._tempLine.Y1 = _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 2].Point.Y;
                            _maskPolygon[_currentMaskPolygon]._pf.Segments.Remove(_maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 1]);
                            _maskPolygon[_currentMaskPolygon]._polylineCount--;
                            // For 7000, workaround bug
                            if (_pageMode == PageMode.Privacy7000)
                            {
                                HtmlPage.Window.Invoke("DisableShapeSelect", new object[] { "0" });
                            }
                            return;
                        }
                        // A fourth vertex within 32 units of the first is also withdrawn. For
                        // example, first (10,10) and fourth (30,30) gives about 28.3, so the
                        // polygon stays at three vertices.
                        if (dist <= 32)
                        {
                            _maskPolygon[_currentMaskPolygon]._tempLine.X1 = _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 2].Point.X;
                            _maskPolygon[_currentMaskPolygon]._tempLine.Y1 = _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 2].Point.Y;
                            _maskPolygon[_currentMaskPolygon]._pf.Segments.Remove(_maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 1]);
                            _maskPolygon[_currentMaskPolygon]._polylineCount--;
                            // For 7000, workaround bug
                            if (_pageMode == PageMode.Privacy7000)
                            {
                                HtmlPage.Window.Invoke("DisableShapeSelect", new object[] { "0" });
                            }
                            return;
                        }
                        // A completed mask is closed and filled solid gray, and drawing mode ends.
                        _maskPolygon[_currentMaskPolygon]._pf.IsClosed = true;
                        _maskPolygon[_currentMaskPolygon]._pf.IsFilled = true;
                        _maskPolygon[_currentMaskPolygon]._polygonPath.Fill = new SolidColorBrush(Colors.Gray);
                        _isDrawingMaskPolygon = false;
                        // Set unique id for each polygonPath
                        _maskPolygon[_currentMaskPolygon]._polygonPath.Tag = _maskPolygon[_currentMaskPolygon].id;
                        // MouseLost Workaround Option
                        _isDrawingProgress = false;
                        // Opens the mask naming window for the new mask. Only a confirmed dialog
                        // sends it to the device.
                        MaskPolygon_popUp(_maskPolygon[_currentMaskPolygon].id, false);
                    }
                }
                #endregion
            }
        }
        // PAS : Get Area Size(No useable "width X height" for custom polygon(11 angles poygon])
        private double GetAreaSize(DefArea target)
        {
            // Shoelace formula over the stored vertices, wrapping the last vertex back to the
            // first with a modulo. For the square (0,0), (10,0), (10,10), (0,10) the terms are 0,
            // 100, 100 and 0, giving 200 / 2 = 100.
            double total = 0;
            // With a count of 0 the loop never runs, so the modulo is never evaluated and the
            // result is 0.
            int count = target._polylineCount;
            for (int i = 0; i < count; i++)
            {
                int j = (i + 1) % count;
                Point p1 = target._polyline[i].Point;
                Point p2 = target._polyline[j].Point;
                total += p1.X * p2.Y;
                total -= p1.Y * p2.X;
            }
            
            total /= 2;
            // Taking the absolute value makes the result independent of whether the vertices run
            // clockwise or anticlockwise.
            total = Math.Abs(total);
            return total;
        }
        #region IV, MD Rule, PageMode.ROIArea MouseDouble Event
        /// <summary>
        /// Reopens the settings window for an existing detection area. It does nothing in Live
        /// mode, and it needs the sender to be a Path whose Tag is a boxed int id.
        /// </summary>
        private void _polygonPath_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_pageMode == PageMode.Live)
                return;
            
            int id = (int)(sender as System.Windows.Shapes.Path).Tag;
            _polygonPath_popUp(id, true);
        }
        #endregion

        #region IV VirtualLine MouseDouble Event
        /// <summary>
        /// Same pattern for virtual lines, using _polygonPath2_popUp.
        /// </summary>
        private void _polygonPath2_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_pageMode == PageMode.Live)
                return;

            int id = (int)(sender as System.Windows.Shapes.Path).Tag;
            _polygonPath2_popUp(id, true);
        }
        #endregion

        #region Privacy Mask Setting
        #region PAS : 7000 Privacy Mask MouseDouble
        // Privacy Mask Ignore Processing Code Sequence 1 : Double Click On Exist Privacy Mask Area 
        private void MaskPolygon_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_pageMode == PageMode.Live)
                return;

            // Tag must hold the int id set when the mask was created; otherwise the unboxing cast
            // throws.
            int id = (int)(sender as System.Windows.Shapes.Path).Tag;
            MaskPolygon_popUp(id, true);
        }
        #endregion
        #region PAS : Area Zoom Setting for C8000
        /// <summary>
        /// Reopens the mask window for a virtual-area rectangle. Here the sender must be a
        /// Rectangle tagged with an int id.
        /// </summary>
        private void VAMask_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_pageMode == PageMode.Live)
                return;

            int id = (int)(sender as Rectangle).Tag;
            VAMask_popUp(id, true);
        }

        // PAS : B0289-1
        private void EntireRuleRect_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Right-button up on the entire-area rectangle opens the entire-area rule window.
            // Unlike the other handlers, there is no Live-mode check.
            SetEntireRule();
        }
        #endregion
        #endregion

        // PAS : C14-6
        private void SetEntireRule()
        {
            // Disables IV selection on the host page, then opens a window seeded with the four
            // current entire-area values.
            HtmlPage.Window.Invoke("DisableIVSelect", new object[] { "1" });
            EntireAreaWindow eaWin = new EntireAreaWindow(
                _entArea_appearing, _entArea_disappearing, _entArea_scenechange, _isEntAreaEnabled);
            eaWin.Show();
            // When the window closes, all four values are copied back. There is no DialogResult
            // check, so whatever the window holds at that moment is kept.
            eaWin.Closed += (ss, ee) =>
            {
                // PAS : 1st step Fix
                _entArea_appearing = eaWin._appearing;
                _entArea_disappearing = eaWin._disappearing;
                _entArea_scenechange = eaWin._scenechange;
                _isEntAreaEnabled = eaWin._isEnabled;
            };
        }

        #region IV, MD Rule, ROIArea Popup
        /// <summary>
        /// Opens the detection-area settings window for an entry, but first measures its area with
        /// GetAreaSize.
        /// </summary>
        public void _polygonPath_popUp(int id, bool isModifying)
        {

            HtmlPage.Window.Invoke("DisableIVSelect", new object[] { "1" });
            DefAreaWindow defAreaWin = new DefAreaWindow(_defArea[id]._defArea_entering, _defArea[id]._defArea_exiting,_defArea[id]._defArea_appearing);
            double area = GetAreaSize(_defArea[id]);
            // An area of 2000 or less is discarded and the window is never shown. For example, a
            // 40 by 40 quadrilateral (1600) is dropped, while a 50 by 50 one (2500) is kept.
            if (area <= 2000)
            {
                TransformCanvas.Children.Remove(_defArea[id]._tempLine);
                _defArea[id]._polyline.Initialize();
                // Clears the figure's segments and the geometry's figures, and removes the path
                // from the canvas, so the slot can be drawn again.
                _defArea[id]._pf.Segments.Clear();
                _defArea[id]._pg.Figures.Clear();
                TransformCanvas.Children.Remove(_defArea[id]._polygonPath);
                _defArea[id]._polylineCount = 0;
                _defArea[id]._isValid = false;
                // Both counters are decremented so the discarded area no longer counts toward the
                // limit of 3.
                _defAreaCount--;
                _areaCount--;
                ReDoDefArea(defAreaWin._entering, defAreaWin._exiting,defAreaWin._appearing);
                // Re-enables IV selection on the host page, because no window will do it later.
                HtmlPage.Window.Invoke("DisableIVSelect", new object[] { "0" });
                return;
            }
            defAreaWin.Show();
            // On close, ReDoDefArea runs first, then the window's three flags are stored in the
            // entry. There is no DialogResult check.
            defAreaWin.Closed += (ss, ee) =>
            {
                ReDoDefArea(defAreaWin._entering, defAreaWin._exiting, defAreaWin._appearing);
                _defArea[id]._defArea_entering = defAreaWin._entering;
                _defArea[id]._defArea_exiting = defAreaWin._exiting;
                _defArea[id]._defArea_appearing = defAreaWin._appearing;
            };

        }
        public void _polygonPath2_popUp(int id, bool isModifying)
        {
            HtmlPage.Window.Invoke("DisableIVSelect", new object[] { "1" });
            // The window is seeded with the line's two current flags, which are copied back when
            // it closes.
            VirtualLineWindow vlWin = new VirtualLineWindow(_vLine[id]._vl_rt, _vLine[id]._vl_lt);
            vlWin.Show();
            vlWin.Closed += (ss, ee) =>
            {
                ReDoVLine(vlWin._vl_rt, vlWin._vl_lt);
                _vLine[id]._vl_rt = vlWin._vl_rt;
                _vLine[id]._vl_lt = vlWin._vl_lt;

            };
        }
        #endregion

        #region Privacy Mask setting PopUp
        public void MaskPolygon_popUp(int id, bool isModifying)
        {

            // MaskPolygonWindow is given the mode flag and the id.
            MaskPolygonWindow privacyPolygonWin = new MaskPolygonWindow(isModifying, id);

            privacyPolygonWin.Show();
            privacyPolygonWin.Closed += (ss, ee) =>
            {
                // Only a dialog confirmed with true changes anything; cancelling leaves both the
                // mask and the device state as they were.
                if (privacyPolygonWin.DialogResult != true)
                    return;
                // When modifying, the mask's token is sent for removal; when new, the entry is
                // sent with the name typed in the window.
                if (isModifying)
                    SetCGIRemoveMaskPolygon(_maskPolygon[id].token);
                else
                    SetCGIAddMaskPolygon(_maskPolygon[id], privacyPolygonWin._name);
            };
        }
        #endregion
        #region PAS : Area Zoom setting Popup
        // PAS : VirtualMask Drawing window
        public void VAMask_popUp(int id, bool isModifying)
        {
            // Reuses MaskPolygonWindow for virtual-area masks.
            MaskPolygonWindow vaMaskWin = new MaskPolygonWindow(isModifying, id);

            vaMaskWin.Show();
            vaMaskWin.Closed += (ss, ee) =>
            {
                if (vaMaskWin.DialogResult != true)
                    return;
                // Removal works by id; adding sends _tempVARect with the entered name.
                if (isModifying)
                    SetCGIRemoveVAMask(id);
                else
                    SetCGIAddVAMask(_tempVARect, vaMaskWin._name);
            };
        }
        #endregion
        #region PAS : ReDoDefArea
        /// <summary>
        /// The three flags are not used here; the call simply runs DoDefArea.
        /// </summary>
        private void ReDoDefArea(bool entering, bool exiting, bool appearing)
        {
            DoDefArea();
        }
        #endregion
        #region PAS : ReDoVLine
        /// <summary>
        /// The two flags are not used here; the call simply runs DoVLine.
        /// </summary>
        private void ReDoVLine(bool rt, bool lt)
        {
            DoVLine();
        }
        #endregion
        
        
    }
}
