/*
 * Handles mouse movement and left-button release on a drawing overlay. On movement, it stretches
 * the loose end of whichever polygon, line or mask outline is being drawn. During a shape drag, it
 * clamps the cursor to the page and reshapes the shared `_rect` so it spans from `_beginPt` to the
 * cursor in any direction. On release, the same `_rect` is turned into an action that depends on
 * the mode: an area-zoom command with a history entry, a mask region passed to `VAMask_popUp`, an
 * image-area rectangle, or a stored privacy, ROI or rule rectangle in `_privacyRect`. Both
 * handlers rely on `_isShape`, `_isMouseDown`, `_beginPt` and `_rect` having been set when the
 * drag started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
        /// Each drawing flag is tested on its own, so more than one preview can update in the same
        /// event.
        /// </summary>
        private void DrawOverlay_MouseMove(object sender, MouseEventArgs e)
        {
            // The position is relative to the element that raised the event.
            Point pt = e.GetPosition(sender as UIElement);

            if (_isDrawingPolygon)
            {
                // Moves the free end of the in-progress segment to the cursor, which gives the
                // rubber-band preview.
                _defArea[_currentArea]._tempLine.X2 = pt.X;
                _defArea[_currentArea]._tempLine.Y2 = pt.Y;
                // `_tempPt` copies the segment's end, so other code can read the pending vertex
                // without touching the Line.
                _defArea[_currentArea]._tempPt = new Point(_defArea[_currentArea]._tempLine.X2, _defArea[_currentArea]._tempLine.Y2);
            }

            if (_isDrawingVLine == true)
            {
                // Same rubber-band update for the second temporary line of the current `_vLine`
                // entry.
                _vLine[_currentVLine]._tempLine2.X2 = pt.X;
                _vLine[_currentVLine]._tempLine2.Y2 = pt.Y;
                _vLine[_currentVLine]._tempPt2 = new Point(_vLine[_currentVLine]._tempLine2.X2, _vLine[_currentVLine]._tempLine2.Y2);
            }

            if (_isDrawingMaskPolygon)
            {
                // Same update for the current mask polygon's temporary segment.
                _maskPolygon[_currentMaskPolygon]._tempLine.X2 = pt.X;
                _maskPolygon[_currentMaskPolygon]._tempLine.Y2 = pt.Y;
                _maskPolygon[_currentMaskPolygon]._tempPt = new Point(_maskPolygon[_currentMaskPolygon]._tempLine.X2, _maskPolygon[_currentMaskPolygon]._tempLine.Y2);

            }

            // With the button up, the method returns here, so hovering never resizes `_rect`.
            if (_isShape == true)
            {
                if (_isMouseDown == false)
                    return;

                // Clamps to 0..`Width` and 0..`Height` of the page. For example, with `Height`
                // 240, the point (-12, 300) becomes (0, 240).
                if (pt.X > this.Width)
                    pt.X = this.Width;

                if (pt.Y > this.Height)
                    pt.Y = this.Height;

                if (pt.X < 0)
                    pt.X = 0;

                if (pt.Y < 0)
                    pt.Y = 0;
            }

            if (_isShape == true)
            {
                // Width and Height cannot be negative, so `x` and `y` record whether the cursor is
                // left of or above the anchor. The smaller coordinate on each axis becomes the
                // rectangle's left or top. Example: anchor (100,50) and cursor (40,80) give `x`
                // true and `y` false, so Left 40, Width 60, Top 50, Height 30.
                bool x = (_beginPt.X > pt.X ? true : false);
                bool y = (_beginPt.Y > pt.Y ? true : false);
                if (x || y)
                {
                    if (x)
                    {
                        _rect.SetValue(Canvas.LeftProperty, pt.X);
                        _rect.Width = _beginPt.X - pt.X;
                        if (y == false)
                        {
                            _rect.SetValue(Canvas.TopProperty, _beginPt.Y);
                            _rect.Height = pt.Y - _beginPt.Y;
                        }
                    }

                    // When both flags are true, both blocks run and each sets its own axis,
                    // skipping the inner fallbacks.
                    if (y)
                    {
                        _rect.SetValue(Canvas.TopProperty, pt.Y);
                        _rect.Height = _beginPt.Y - pt.Y;
                        if (x == false)
                        {
                            _rect.SetValue(Canvas.LeftProperty, _beginPt.X);
                            _rect.Width = pt.X - _beginPt.X;
                        }
                    }
                }
                else
                {
                    // Cursor at or right of and below the anchor. Equal coordinates give a zero
                    // width or height, which the release handler rejects.
                    _rect.SetValue(Canvas.LeftProperty, _beginPt.X);
                    _rect.SetValue(Canvas.TopProperty, _beginPt.Y);
                    _rect.Width = pt.X - _beginPt.X;
                    _rect.Height = pt.Y - _beginPt.Y;
                }
            }
        }

        /// <summary>
        /// The order of the early exits matters. A click that closes the context menu is consumed
        /// first, then non-shape modes and area-zoom moves leave before the drag state is cleared.
        /// </summary>
        private void DrawOverlay_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            // Despite its name, this holds the release position.
            Point _mouseDownPosition = e.GetPosition(sender as UIElement);
            // Slot index for the IV/MD rule path. It is set by the free-slot search further down.
            int temprectcnt = 0;

            // Returns before `_isMouseDown` is cleared and before capture is released.
            if (ContextMenu.Visibility == Visibility.Visible)
            {
                ContextMenu.Visibility = Visibility.Collapsed;
                return;
            }

            if (_isShape == false)
                return;

            if (_isDrawingAreaZoom && _isAZMoving == true)
                return;

            // Ends the drag and releases the mouse capture held on `TransformCanvas`.
            _isMouseDown = false;
            TransformCanvas.ReleaseMouseCapture();

            double left;
            double top;

            if (_rect == null)
                return;

            // While `_isCGIApplying` is set, the release is ignored and `_rect` stays on the
            // canvas.
            if (_isCGIApplying == true)
                return;

            // A rectangle of 8 px or less on either side counts as a click. The view is re-centred
            // on the release point without a new zoom box.
            if (_azStart == true && (_rect.Width <= 8 || _rect.Height <= 8))
            {
                System.Diagnostics.Debug.WriteLine("Areazoom : moving w/o zooming ::" + _mouseDownPosition.X + " , " + _mouseDownPosition.Y);

                // `_AZMode` 1 passes the click as a box with identical corners, together with the
                // control size and `_width`/`_height`.
                if (_AZMode == 1)
                {
                    SetAreaZoom2((int)_mouseDownPosition.X, (int)_mouseDownPosition.Y, (int)_mouseDownPosition.X, (int)_mouseDownPosition.Y, (int)Width, (int)Height, _width, _height);
                }
                else
                {
                    double pan = 0;
                    double tilt = 0;
                    double ratio = 0;

                    
                    // The offsets for the release point are computed at `_curZoom`, then damped by
                    // the ratio below.
                    pan = CalculateAreaZoomX(_mouseDownPosition.X, _mouseDownPosition.Y, 0, _curZoom);
                    tilt = CalculateAreaZoomY(_mouseDownPosition.X, _mouseDownPosition.Y, 0, _curZoom);

                    System.Diagnostics.Debug.WriteLine("pan, tilt " + pan + " , " + tilt);

                    // A larger `_curZoom_diff` gives a smaller ratio. Example: 700 falls in the
                    // 640..767 band, giving 0.74, so a pan offset of 10 becomes 7.4. Any value
                    // below 256, including negatives, gives 0.97, and exactly 0 gives 1.
                    if (_curZoom_diff != 0)
                    {
                      if(_curZoom_diff >= 1152)            ratio = 0.6;
                      else if( (_curZoom_diff < 1152) && (_curZoom_diff >= 1024))  ratio = 0.63;
                      else if( (_curZoom_diff < 1024) && (_curZoom_diff >= 896))   ratio = 0.66;
                      else if( (_curZoom_diff < 896) && (_curZoom_diff >= 768))    ratio = 0.69;
                      else if( (_curZoom_diff < 768) && (_curZoom_diff >= 640))    ratio = 0.74;
                      else if( (_curZoom_diff < 640) && (_curZoom_diff >= 512))    ratio = 0.8;
                      else if( (_curZoom_diff < 512) && (_curZoom_diff >= 384))    ratio = 0.86;
                      else if( (_curZoom_diff < 384) && (_curZoom_diff >= 256))    ratio = 0.93;
                      else if( (_curZoom_diff < 256))              ratio = 0.97;
                    }
                    else
                     ratio = 1;

                    pan = pan *ratio;
                    tilt = tilt *ratio;
                    

                    // Absolute targets are the current position plus the damped offsets.
                    double panR = _curPan + pan;
                    double tiltR = _curTilt + tilt;                  
                   
                    // When both the current and the target tilt are past 90, the offset is
                    // subtracted instead. Example: `_curTilt` 100 and `tilt` 5 give 105, which
                    // becomes 95.
                    if(tiltR > 90 && _curTilt > 90 ) 
                      tiltR = _curTilt - tilt;
                    
                    // Wraps the pan once into 0..360. Example: 370 becomes 10, and -20 becomes
                    // 340.
                    if (panR >= 360)
                        panR -= 360;
                    else if (panR < 0)
                        panR = 360 + panR;

                    // Tilt is clamped to the range -5..185.
                    if (tiltR > 185)
                        tiltR = 185;
                    else if (tiltR < -5)
                        tiltR = -5;
                      

                    // Keeps `_curZoom_org`, so a click only pans and tilts. The history gets the
                    // same triple.
                    SetAreaZoom(panR, tiltR, _curZoom_org);
                    AddAreazoomHistory( panR, tiltR, _curZoom_org);
                }

                // This path returns without removing `_rect` from `TransformCanvas`.
                return;
            }

            // `left` and `top` are read once here and reused by every branch below. The IV/MD path
            // may adjust `top`.
            left = (double)_rect.GetValue(Canvas.LeftProperty);
            top = (double)_rect.GetValue(Canvas.TopProperty);    

            // A rectangle with zero width or height is dropped.
            if (_rect.Width <= 0 || _rect.Height <= 0)
                return;

            if (_isDrawingAreaZoom == true)
            {
                if (_AZMode == 1)
                {
                    // `Convert.ToInt32` rounds each corner to the nearest integer, using banker's
                    // rounding at .5.
                    SetAreaZoom2(Convert.ToInt32(_rect.GetValue(Canvas.LeftProperty)), Convert.ToInt32(_rect.GetValue(Canvas.TopProperty)), Convert.ToInt32((double)(_rect.GetValue(Canvas.LeftProperty)) + _rect.Width), Convert.ToInt32((double)(_rect.GetValue(Canvas.TopProperty)) + _rect.Height), (int)Width, (int)Height, _width, _height);
                }
                else
                {

                    System.Diagnostics.Debug.WriteLine("CaLLLLLL" + (left + _rect.Width / 2) + " , " + (top + _rect.Height / 2));
                    double pan = 0;
                    double tilt = 0;
                    // Pan and tilt offsets are taken at the centre of the drawn box.
                    pan = CalculateAreaZoomX(left + _rect.Width / 2, top + _rect.Height / 2, 0, _curZoom);
                    System.Diagnostics.Debug.WriteLine("PaNNNNN" + pan);
                    tilt = CalculateAreaZoomY(left + _rect.Width / 2, top + _rect.Height / 2, 0, _curZoom);                    
                    System.Diagnostics.Debug.WriteLine("pan, tilt " + pan + " , " + tilt);
                    int zoom2 = 0;
                    // The zoom factor comes from the box size, truncated to whole pixels.
                    double curzoom = CalculateAreaZoomZ((int)_rect.Width, (int)_rect.Height);
                    double panR = _curPan + pan;
                    double tiltR = _curTilt + tilt;

                    // Same tilt fold, pan wrap and tilt clamp as the click path.
                    if(tiltR > 90 && _curTilt > 90 ) 
                      tiltR = _curTilt - tilt;
                    
                    if (panR >= 360)
                        panR -= 360;
                    else if (panR < 0)
                        panR = 360 + panR;

                    if (tiltR > 185)
                        tiltR = 185;
                    else if (tiltR < -5)
                        tiltR = -5;
                                                                               
                    // Maps the zoom factor to a device zoom value in whole-number steps. Example:
                    // `curzoom` 4.7 falls in the >= 4 step and gives 34894. Anything at or above
                    // 12 takes the top value, and anything below 2 the bottom.
                    if (curzoom >= 12)
                    {
                        zoom2 = 35952;
                    }
                    else if (curzoom >= 11)
                    {
                        zoom2 = 35900;
                    }
                    else if (curzoom >= 10.0)
                    {
                        zoom2 = 35818;
                    }
                    else if (curzoom >= 9)
                    {
                        zoom2 = 35720;
                    }
                    else if (curzoom >= 8)
                    {
                        zoom2 = 35608;
                    }
                    else if (curzoom >= 7)
                    {
                        zoom2 = 35476;
                    }
                    else if (curzoom >= 6)
                    {
                        zoom2 = 35322;
                    }
                    else if (curzoom >= 5)
                    {
                        zoom2 = 35134;
                    }
                    else if (curzoom >= 4)
                    {
                        zoom2 = 34894;
                    }
                    else if (curzoom >= 3)
                    {
                        zoom2 = 34558;
                    }
                    else if (curzoom >= 2)
                    {
                        zoom2 = 34010;
                    }
                    else
                    {
                        zoom2 = 32772;
                    }                                        
                    SetAreaZoom(panR, tiltR, zoom2);
                    AddAreazoomHistory(panR, tiltR, zoom2);
                }
                //zoom in to the square
                TransformCanvas.Children.Remove(_rect);
                // The drag rectangle is removed in both area-zoom modes before returning.
                return;
            }           


            // In these modes the rectangle becomes a pending mask region, handed to `VAMask_popUp`
            // rather than drawn directly.
            if (_pageMode == PageMode.VAMaskRect || _pageMode == PageMode.BackLightCompensation || _pageMode == PageMode.Privacy7000) 
            {
                System.Diagnostics.Debug.WriteLine("[Privacy]page mode : " + _setmode);

                // For these two set modes, `_mouseLeftButtonDownX`/`Y` work as a one-shot marker.
                // A negative value discards the rectangle; otherwise both are reset to -1, so the
                // next release needs a new recorded press.
                if (_setmode == "Privacy_5190" || _setmode == "VAMask")
                {
                    if (_mouseLeftButtonDownX < 0 || _mouseLeftButtonDownY < 0)
                    {
                        TransformCanvas.Children.Remove(_rect);
                        return;
                    }
                    else
                    {
                        _mouseLeftButtonDownX = -1;
                        _mouseLeftButtonDownY = -1;
                    }
                }
                

                // The listed modes skip the left-edge test; every other mode here goes through it.
                if (_setmode == "Privacy_5190" || _setmode == "VAMask" || _pageMode == PageMode.Privacy7000 || _pageMode == PageMode.ROIArea)
                {
                }
                else
                {
                   // A release with x below 2 discards the rectangle.
                   if (_mouseDownPosition.X < 2)
                   {
                      System.Diagnostics.Debug.WriteLine("[Privacy] x < 2");
                      TransformCanvas.Children.Remove(_rect);
                      return;
                   }
                }

                System.Diagnostics.Debug.WriteLine("[Privacy]Width : " + _rect.Width + " Height : " + _rect.Height);

                // An area under 500 px² is discarded. Example: 20×24 = 480 is rejected, while
                // 25×20 = 500 passes.
                if (_rect.Width*_rect.Height < 500)
                {
                    TransformCanvas.Children.Remove(_rect);
                    return;

                }

                // Each side must also be at least 7. A 6×100 rectangle passes the area test but is
                // rejected here.
                if (_rect.Width < 7 || _rect.Height < 7)
                {
                    TransformCanvas.Children.Remove(_rect);
                    return;
                }
            
                // A translucent gray copy is created. Its Tag holds the `_rectcount` index it will
                // use. It is not added to the canvas here, and `_rect` is left in place.
                _tempVARect = new Rectangle {
                    Width = _rect.Width,
                        Height = _rect.Height,
                        StrokeThickness = 0,
                        Fill = new SolidColorBrush(Colors.Gray),
                        Opacity = 0.4,
                        Stroke = new SolidColorBrush(Colors.Gray),
                        Tag = _rectcount
                };

                _tempVARect.SetValue(Canvas.LeftProperty, left);
                _tempVARect.SetValue(Canvas.TopProperty, top);
                VAMask_popUp(_rectcount, false);                
            }
            else if(_pageMode == PageMode.ImageArea) 
            {
                // Each `_currentImageArea` slot holds one rectangle, so any previous one is taken
                // off the canvas and cleared before the new one is made.
                if (_imageAreaRect[_currentImageArea] != null || TransformCanvas.Children.Contains(_imageAreaRect[_currentImageArea]))
                {
                    TransformCanvas.Children.Remove(_imageAreaRect[_currentImageArea]);
                    _imageAreaRect[_currentImageArea] = null;
                }
                _imageAreaRect[_currentImageArea] = new Rectangle
                {
                    Width = _rect.Width,
                        Height = _rect.Height,
                        Fill = new SolidColorBrush(Colors.Cyan),
                        Stroke = new SolidColorBrush(Colors.Blue),
                        StrokeThickness = 1,
                        Opacity = 0.4
                };

                // The new rectangle takes the drag rectangle's position.
                _imageAreaRect[_currentImageArea].SetValue(Canvas.LeftProperty, left);
                _imageAreaRect[_currentImageArea].SetValue(Canvas.TopProperty, top);
                TransformCanvas.Children.Add(_imageAreaRect[_currentImageArea]);
                // The drag rectangle is replaced by the persistent cyan one.
                TransformCanvas.Children.Remove(_rect);
                
                return; 
            }           

            else //PIAREA   
            {

                // In ROI mode, a new rectangle is rejected if any corner of it lies inside an
                // existing `_privacyRect`, or any corner of an existing one lies inside it.
                // `Rect.Contains` counts edges, so rectangles that only touch are rejected too.
                if (_pageMode == PageMode.ROIArea)
                {
                    for (int i = 0; i < _rectcount; i++)
                    {

                        //down left
                        Rect rect = new Rect((double)_privacyRect[i].GetValue(Canvas.LeftProperty), (double)_privacyRect[i].GetValue(Canvas.TopProperty), _privacyRect[i].Width, _privacyRect[i].Height);
                        // Example: an existing (0,0,50,50) and a new rectangle at left 50, top 10
                        // share an edge point, so the new one is dropped.
                        if (rect.Contains(new Point((double)_rect.GetValue(Canvas.LeftProperty), (double)_rect.GetValue(Canvas.TopProperty))))
                        {
                            TransformCanvas.Children.Remove(_rect);
                            return;
                        }

                        //down right
                        if (rect.Contains(new Point((double)_rect.GetValue(Canvas.LeftProperty) + _rect.Width, (double)_rect.GetValue(Canvas.TopProperty))))
                        {
                            TransformCanvas.Children.Remove(_rect);
                            return;
                        }

                        //up left
                        if (rect.Contains(new Point((double)_rect.GetValue(Canvas.LeftProperty), (double)_rect.GetValue(Canvas.TopProperty) + _rect.Height)))
                        {
                            TransformCanvas.Children.Remove(_rect);
                            return;
                        }

                        //up right
                        if (rect.Contains(new Point((double)_rect.GetValue(Canvas.LeftProperty) + _rect.Width, (double)_rect.GetValue(Canvas.TopProperty) + _rect.Height)))
                        {
                            TransformCanvas.Children.Remove(_rect);
                            return;
                        }

                        // The reverse test catches a new rectangle that fully surrounds an
                        // existing one.
                        Rect rect2 = new Rect((double)_rect.GetValue(Canvas.LeftProperty), (double)_rect.GetValue(Canvas.TopProperty), _rect.Width, _rect.Height);
                        // point rect
                        if (rect2.Contains(new Point((double)_privacyRect[i].GetValue(Canvas.LeftProperty), (double)_privacyRect[i].GetValue(Canvas.TopProperty))))
                        {
                            TransformCanvas.Children.Remove(_rect);
                            return;
                        }

                        //down right
                        if (rect2.Contains(new Point((double)_privacyRect[i].GetValue(Canvas.LeftProperty) + _privacyRect[i].Width, (double)_privacyRect[i].GetValue(Canvas.TopProperty))))
                        {
                            TransformCanvas.Children.Remove(_rect);
                            return;
                        }

                        //up left
                        if (rect2.Contains(new Point((double)_privacyRect[i].GetValue(Canvas.LeftProperty), (double)_privacyRect[i].GetValue(Canvas.TopProperty) + _privacyRect[i].Height)))
                        {
                            TransformCanvas.Children.Remove(_rect);
                            return;
                        }

                        //up right
                        if (rect2.Contains(new Point((double)_privacyRect[i].GetValue(Canvas.LeftProperty) + _privacyRect[i].Width, (double)_privacyRect[i].GetValue(Canvas.TopProperty) + _privacyRect[i].Height)))
                        {
                            TransformCanvas.Children.Remove(_rect);
                            return;
                        }
                    }

                }
                else if (_pageMode == PageMode.IVandMDRule)
                {
                    // IV/MD rules are confined to the vertical band 8..248. A rectangle entirely
                    // outside the band is dropped.
                    if (top + _rect.Height <= 8 || top >= 248)
                    {
                        TransformCanvas.Children.Remove(_rect);
                        return;
                    }

                    // A partial overlap is trimmed to the band. Example: top 2 with height 30
                    // becomes top 8 with height 24, and top 230 with height 40 becomes height 18.
                    // Only the local `top` changes, not `_rect`'s canvas top.
                    if (top < 8) { _rect.Height -= (8 - top); top = 8; }

                    if (top + _rect.Height > 248)
                    { _rect.Height -= (top + _rect.Height) - 248; }
                }
                if (_pageMode == PageMode.IVandMDRule)
                {
                    // Takes the first of the four rule slots not marked valid, and marks it used.
                    for (int i = 0; i < 4; i++)
                    {
                        if (_IVandMDRectValid[i] == false)
                        {
                            temprectcnt = i;
                            _IVandMDRectValid[i] = true;

                            break;
                        }    
                    }

                    System.Diagnostics.Debug.WriteLine("temprectcnt : " + temprectcnt);
                    // The stored rule rectangle copies the trimmed size and position.
                    _privacyRect[temprectcnt] = new Rectangle
                    {
                       Width = _rect.Width,
                       Height = _rect.Height
                    };

                    _privacyRect[temprectcnt].SetValue(Canvas.LeftProperty, left);
                    _privacyRect[temprectcnt].SetValue(Canvas.TopProperty, top);							
                }
                else
                {
                    // Other modes write at index `_rectcount`.
                    _privacyRect[_rectcount] = new Rectangle
                    {
                       Width = _rect.Width,
                       Height = _rect.Height
                    };

                    _privacyRect[_rectcount].SetValue(Canvas.LeftProperty, left);
                    _privacyRect[_rectcount].SetValue(Canvas.TopProperty, top);
                }

                if (_pageMode == PageMode.IVandMDRule)
                {
                    // Rule rectangles are cyan at 30% opacity with no visible stroke.
                    _privacyRect[temprectcnt].Fill = new SolidColorBrush(Colors.Cyan);
                    _privacyRect[temprectcnt].Stroke = new SolidColorBrush(Colors.Cyan);
                    _privacyRect[temprectcnt].Opacity = 0.3;
                    _privacyRect[temprectcnt].StrokeThickness = 0;

                    TransformCanvas.Children.Add(_privacyRect[temprectcnt]);
                    TransformCanvas.Children.Remove(_rect);
                }
                else if (_pageMode == PageMode.ROIArea)
                {
                    _privacyRect[_rectcount].Fill = new SolidColorBrush(Colors.Cyan);
                    _privacyRect[_rectcount].Stroke = new SolidColorBrush(Colors.Cyan);
                    _privacyRect[_rectcount].Opacity = 0.3;
                    _privacyRect[_rectcount].StrokeThickness = 0;
                    // An ROI rectangle that reaches the control's bottom edge is shortened by one
                    // pixel.
                    if( (double)_privacyRect[_rectcount].GetValue(Canvas.TopProperty) + _privacyRect[_rectcount].Height >= Height )
                        _privacyRect[_rectcount].Height -= 1;
                            
                   TransformCanvas.Children.Add(_privacyRect[_rectcount]);
                   TransformCanvas.Children.Remove(_rect);
                }
                else
                {
                    // Privacy rectangles take `_currentPrivacyColor` and stay fully opaque.
                    _privacyRect[_rectcount].Fill = new SolidColorBrush(_currentPrivacyColor);
                    _privacyRect[_rectcount].Stroke = new SolidColorBrush(_currentPrivacyColor);
                    _privacyRect[_rectcount].StrokeThickness = 0;

                    TransformCanvas.Children.Add(_privacyRect[_rectcount]);
                    TransformCanvas.Children.Remove(_rect);
                }

                // The count goes up on every path that reaches here, the IV/MD path included, even
                // though that path writes to `temprectcnt` rather than `_rectcount`.
                _rectcount++;
                System.Diagnostics.Debug.WriteLine("Rect cnt : " + _rectcount);

                return;
            }
        }
    }
}
