/*
 * Exposes script-callable methods that let the hosting HTML page switch the viewer between live,
 * playback, PTZ and several overlay-editing modes. They also resize the plugin and its layers, and
 * start or clear overlay drawing. All of them work on shared state: the children of
 * TransformCanvas, the privacy, image-area, BLC and motion-band rectangles, the three-slot
 * _defArea and _vLine arrays, and drawing flags such as _isDrawingPolygon. Most editing modes
 * detach the normal rectangle, reveal stored rectangles, hide the full-screen button and switch
 * the mouse to overlay handling. DoDefArea and DoVLine each claim a free slot and put a fresh
 * empty path on the canvas for later mouse drawing.
 */
namespace WebViewer
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    using System.Windows.Controls.Primitives;
    using System.Windows.Threading;
    using System.Windows.Browser;

    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Maps a mode string to _pageMode and sets the per-mode shape limits (_maxMaskRect,
        /// _maxMaskPolygon) and _maskMode. Matching is exact and case-sensitive. A string that
        /// matches no branch leaves _pageMode and the mouse mode unchanged. A null mode throws at
        /// the first Equals call.
        /// </summary>
        [ScriptableMember]
        public void SetMode (string mode)
        {
            // Stored before any matching, so even an unrecognised mode string is recorded here.
            _setmode = mode;

            if ( mode.Equals("Monitoring")) {
                _pageMode = PageMode.Live;
            } else if (mode.Equals("Playback")) {
                _pageMode = PageMode.Playback;
            } else if (mode.Equals("PTZ")) {
                _pageMode = PageMode.PTZ;
            } else if (mode.Equals("PrivacyZone")) {
                // The "model" init parameter picks the rectangle limit: any of the six listed
                // model strings gives 8 privacy rectangles, and every other model gives 12.
                if ( System.Windows.Application.Current.Host.InitParams["model"].Equals("SNP-5190H") || System.Windows.Application.Current.Host.InitParams["model"].Equals("SNZ-5190") ||
                         System.Windows.Application.Current.Host.InitParams["model"].Equals("SNP-5190")  || System.Windows.Application.Current.Host.InitParams["model"].Equals("SNP-5200H") ||
                         System.Windows.Application.Current.Host.InitParams["model"].Equals("SNZ-5200")  || System.Windows.Application.Current.Host.InitParams["model"].Equals("SNP-5200"))
                     {
                        _maxMaskRect = 8;
                     }
                     else
                {
                        _maxMaskRect = 12;
                    }

                    // clear normal rect
                    if ( this.TransformCanvas.Children.Contains(_rect) ) this.TransformCanvas.Children.Remove(_rect);

                    // display and setting privacy rect when enter the privacy mode
                    foreach( Rectangle r in _privacyRect ) {
                        if (r != null) r.Visibility = Visibility.Visible;
                    }
                    // Hides the BLC rectangle, so only privacy rectangles show while editing
                    // privacy zones.
                    if (_blcRect != null) _blcRect.Visibility = Visibility.Collapsed;

                    FullScreenBtn.Visibility = Visibility.Collapsed;
                    _pageMode = PageMode.PrivacyZone;
                    // SetMouseControlMode returns early while _azStart is set, so the page mode
                    // can change here while the mouse mode stays as it was.
                    SetMouseControlMode("Overlay");

            } else if (mode.Equals("BLCMask")) {
                // A backlight-compensation mask allows a single rectangle. This branch leaves
                // _blcRect's visibility untouched, unlike the privacy branch, and tags _maskMode
                // so later code can tell it apart.
                _maxMaskRect = 1;

                // clear normal rect
                if ( this.TransformCanvas.Children.Contains(_rect) ) this.TransformCanvas.Children.Remove(_rect);
                
                // display and setting privacy rect when enter the privacy mode
                foreach( Rectangle r in _privacyRect ) {
                    if (r != null) r.Visibility = Visibility.Visible;
                }

                FullScreenBtn.Visibility = Visibility.Collapsed;
                _pageMode = PageMode.BackLightCompensation;
                SetMouseControlMode("Overlay");
                _maskMode = "BLCMask";

            } else if (mode.Equals("IVRules")) {
                // IV rule editing only switches the page and mouse mode; it does not detach _rect
                // or touch any rectangle visibility.
                FullScreenBtn.Visibility = Visibility.Collapsed;
                _pageMode = PageMode.IVRule;
                SetMouseControlMode("Overlay");
            } else if (mode.Equals("IVandMDRule")) {
                // The combined IV and motion-detection mode allows up to 4 rectangles.
                _maxMaskRect = 4;

                // clear normal rect
                if ( this.TransformCanvas.Children.Contains(_rect) ) this.TransformCanvas.Children.Remove(_rect);

                // display and setting privacy rect when enter the privacy mode
                foreach( Rectangle r in _privacyRect ) {
                    if (r != null) r.Visibility = Visibility.Visible;
                }
                if (_blcRect != null) _blcRect.Visibility = Visibility.Collapsed;

                FullScreenBtn.Visibility = Visibility.Collapsed;
                _pageMode = PageMode.IVandMDRule;
                SetMouseControlMode("Overlay");

                // Bands from an earlier entry into this mode are removed first, so entering it
                // repeatedly does not stack copies on the canvas.
                foreach (Rectangle band in _mdBands)
                    this.TransformCanvas.Children.Remove(band);

                // Builds two red bands at 30% opacity, each 7 px tall: one at y 0 to 7 and one at
                // y 249 to 256. Each band gets a 1 px black line on its inner edge, at y 7 and y
                // 248. The width is fixed at 320 and does not follow SetResolution.
                Rectangle os_rect1 = new Rectangle();
                Rectangle os_rect2 = new Rectangle();
                Rectangle os_rect1_opa = new Rectangle();
                Rectangle os_rect2_opa = new Rectangle();

                os_rect1.Height = 7;
                os_rect1.Width = 320;

                os_rect1_opa.Height = 1;
                os_rect1_opa.Width = 320;

                os_rect2.Height = 7;
                os_rect2.Width = 320;
                os_rect2_opa.Height = 1;
                os_rect2_opa.Width = 320;

                os_rect1.Fill = new SolidColorBrush(Colors.Red);
                os_rect2.Fill = new SolidColorBrush(Colors.Red);

                os_rect1_opa.Fill = new SolidColorBrush(Colors.Black);
                os_rect2_opa.Fill = new SolidColorBrush(Colors.Black);

                os_rect1.Opacity = 0.3;
                os_rect2.Opacity = 0.3;

                os_rect1.SetValue(Canvas.TopProperty, 0.0);
                os_rect1.SetValue(Canvas.LeftProperty, 0.0);

                os_rect1_opa.SetValue(Canvas.TopProperty, 7.0);
                os_rect1_opa.SetValue(Canvas.LeftProperty, 0.0);


                os_rect2.SetValue(Canvas.TopProperty, 249.0);
                os_rect2.SetValue(Canvas.LeftProperty, 0.0);

                os_rect2_opa.SetValue(Canvas.TopProperty, 248.0);
                os_rect2_opa.SetValue(Canvas.LeftProperty, 0.0);

                this.TransformCanvas.Children.Add(os_rect2);
                this.TransformCanvas.Children.Add(os_rect1);
                this.TransformCanvas.Children.Add(os_rect1_opa);
                this.TransformCanvas.Children.Add(os_rect2_opa);
                // Keeping the four bands here lets the next entry into this mode and ClearOverlay
                // find and remove them.
                _mdBands = new Rectangle[] { os_rect1, os_rect2, os_rect1_opa, os_rect2_opa };

            } else if (mode.Equals("PrivacyPolygon")) {
                // Polygon privacy masking allows up to 12 polygons and does not detach _rect or
                // show the stored rectangles.
                _maxMaskPolygon = 12;
                _maskMode = "Privacy";
                FullScreenBtn.Visibility = Visibility.Collapsed;
                _pageMode = PageMode.MaskPolygon;
                SetMouseControlMode("Overlay");
            } else if (mode.Equals("VAMask")) {
                // Video-analytics masking allows 4 rectangles and tags _maskMode as "VAMask".
                _maxMaskRect = 4;

                // clear normal rect
                if ( this.TransformCanvas.Children.Contains(_rect) ) this.TransformCanvas.Children.Remove(_rect);

                // display and setting privacy rect when enter the privacy mode
                foreach( Rectangle r in _privacyRect ) {
                    if (r != null) r.Visibility = Visibility.Visible;
                }

                FullScreenBtn.Visibility = Visibility.Collapsed;
                _pageMode = PageMode.VAMaskRect;
                SetMouseControlMode("Overlay");
                _maskMode = "VAMask";
            } else if (mode.Equals("Privacy_5190")) {
                // Uses the same PageMode.VAMaskRect as the VAMask branch. The two differ only in
                // the limit of 8 and in _maskMode being "Privacy".
                _maxMaskRect = 8;

                // clear normal rect
                if ( this.TransformCanvas.Children.Contains(_rect) ) this.TransformCanvas.Children.Remove(_rect);

                // display and setting privacy rect when enter the privacy mode
                foreach( Rectangle r in _privacyRect ) {
                    if (r != null) r.Visibility = Visibility.Visible;
                }

                FullScreenBtn.Visibility = Visibility.Collapsed;
                _pageMode = PageMode.VAMaskRect;
                SetMouseControlMode("Overlay");
                _maskMode = "Privacy";

            } else if (mode.Equals("Privacy_7000")) {
                // This mode allows both 16 rectangles and one polygon, sharing _maskMode
                // "Privacy".
                _maxMaskRect = 16;
                _maxMaskPolygon = 1;
                _maskMode = "Privacy";

                // clear normal rect
                if ( this.TransformCanvas.Children.Contains(_rect) ) this.TransformCanvas.Children.Remove(_rect);

                // display and setting privacy rect when enter the privacy mode
                foreach( Rectangle r in _privacyRect ) {
                    if (r != null) r.Visibility = Visibility.Visible;
                }
                if (_blcRect != null) _blcRect.Visibility = Visibility.Collapsed;

                FullScreenBtn.Visibility = Visibility.Collapsed;
                _pageMode = PageMode.Privacy7000;
                SetMouseControlMode("Overlay");

            } else if (mode.Equals("ImageArea")) {
                // The image-area mode works on _imageAreaRect rather than _privacyRect, with up to
                // 4 areas.
                _maxMaskRect = 4;

                // clear normal rect
                if ( this.TransformCanvas.Children.Contains(_rect) ) this.TransformCanvas.Children.Remove(_rect);

                // display image area rect when enter the image area mode
                foreach( Rectangle r in _imageAreaRect ) {
                    if (r != null) r.Visibility = Visibility.Visible;
                }
                if (_blcRect != null) _blcRect.Visibility = Visibility.Collapsed;
                FullScreenBtn.Visibility = Visibility.Collapsed;

                // Fills every empty one of the four slots with a blank Rectangle, so
                // ChangeImageArea later finds a non-null entry for each index from 0 to 3.
                for (int i=0;i<4;i++)
                {
                    if (_imageAreaRect[i] == null) _imageAreaRect[i] = new Rectangle();
                }
                _pageMode = PageMode.ImageArea;
                SetMouseControlMode("Overlay");
            }
            else if (mode.Equals("ROIArea")) {
                // ROI editing allows 5 rectangles. ClearOverlay treats ROIArea like PrivacyZone
                // and keeps polygons and lines.
                _maxMaskRect = 5;

                // clear normal rect
                if ( this.TransformCanvas.Children.Contains(_rect) ) this.TransformCanvas.Children.Remove(_rect);

                // display and setting privacy rect when enter the privacy mode
                foreach( Rectangle r in _privacyRect ) {
                    if (r != null) r.Visibility = Visibility.Visible;
                }

                if (_blcRect != null) _blcRect.Visibility = Visibility.Collapsed;
                FullScreenBtn.Visibility = Visibility.Collapsed;

                _pageMode = PageMode.ROIArea;
                SetMouseControlMode("Overlay");
            }
        }

        /// <summary>
        /// Resizes the hosting HTML element, the plugin and each layer to width by height. In full
        /// screen the HTML element is left as it is, and only the Silverlight elements are resized.
        /// </summary>
        [ScriptableMember]
        public void SetResolution(int width, int height)
        {
            if(!Application.Current.Host.Content.IsFullScreen)
            {
                // Looks up the page element whose id is held in _viewerName and sets its CSS size
                // in pixels, for example "640px" by "480px".
                HtmlElement he = HtmlPage.Document.GetElementById(_viewerName);
                
                he.SetStyleAttribute("width", width.ToString()+"px");
                he.SetStyleAttribute("height", height.ToString() + "px");
            }

            // Plugin Size
            this.Width = width;
            this.Height = height;

            // Media Size
            this.LayoutRoot.Width = width;
            this.LayoutRoot.Height = height;

            // The background, the drawing canvas and both video viewers get the same size, so
            // overlay coordinates line up with the picture.
            this.ViewerBackGround.Width = width;
            this.ViewerBackGround.Height = height;

            this.TransformCanvas.Width = width;
            this.TransformCanvas.Height = height;

            this.VNPViewer.Width = width;
            this.VNPViewer.Height = height;

            this.VNPJpgViewer.Width = width;
            this.VNPJpgViewer.Height = height;

            // _eventrect may not have been created yet, so it is resized only when present.
            if(_eventrect != null)
            {
                _eventrect.Width = width;
                _eventrect.Height = height;
            }

            // Centres the area-zoom dot using double division: 640 by 480 puts it at (320, 240),
            // and an odd width of 641 gives 320.5.
            areazoom_dot.SetValue(Canvas.LeftProperty, width / 2.0);
            areazoom_dot.SetValue(Canvas.TopProperty, height / 2.0);
        }

        /// <summary>
        /// Sets _mouseMode from "DigiZoom", "Overlay" or "Monitoring". Any other string leaves the
        /// current mouse mode as it is.
        /// </summary>
        [ScriptableMember]
        public void SetMouseControlMode(string mode)
        {
            // Digital Zoom Area after Do Overlay
            if ( _azStart ) return;

            if (mode.Equals("DigiZoom")) {
                _mouseMode = MouseControlMode.DIGIZOOM;
            } else if (mode.Equals("Overlay")) {
                _mouseMode = MouseControlMode.OVERLAY;
            }
            else if (mode.Equals("Monitoring"))
            {
                _mouseMode = MouseControlMode.MONITORING;
            }
        }

        /// <summary>
        /// Removes drawn overlays from the canvas and resets the counters and selection flags. In
        /// PrivacyZone and ROIArea it keeps polygons and lines and then calls DoPrivacyZone.
        /// </summary>
        [ScriptableMember]
        public void ClearOverlay()
        {
            int i;
            VLine[] vLineArray;
            DefArea[] areaArray;
            _isShape = false;
            _isDrawingAreaZoom = false;

            // Clear Normal Rect
            if ( this.TransformCanvas.Children.Contains(_rect) ) this.TransformCanvas.Children.Remove(_rect);

            // Clear Privacy Rect
            for (i = 0; i < 16; i++)
                this.TransformCanvas.Children.Remove(_privacyRect[i]);
            // The privacy rectangles are only detached from the canvas; their references stay in
            // _privacyRect. Resetting _rectcount restarts the count from zero. DeleteMDArea, by
            // contrast, also nulls the slots.
            _rectcount = 0;

            // Clear BLC Rect
            this.TransformCanvas.Children.Remove(_blcRect);

            _isobj1 = false;
            _isobj2 = false;

            _isobj1clicked = false;
            _isobj2clicked = false;

            // Polygon areas and virtual lines are emptied only outside PrivacyZone and ROIArea.
            if (_pageMode != PageMode.PrivacyZone && _pageMode != PageMode.ROIArea) // clear overlay 
            {
                _isDrawingPolygon = false;

                // Clear Polygon Lines
                areaArray = _defArea;
                foreach (DefArea eachArea1 in areaArray)
                {
                    if(eachArea1 != null) {
                        this.TransformCanvas.Children.Remove(eachArea1._tempLine);
                        // Each area object stays in _defArea but loses its points, figure and
                        // path, and is marked invalid. DoDefArea's slot search therefore treats it
                        // as free.
                        eachArea1._polyline.Initialize();
                        eachArea1._pf.Segments.Clear();
                        eachArea1._pg.Figures.Clear();
                        this.TransformCanvas.Children.Remove(eachArea1._polygonPath);
                        eachArea1._polylineCount = 0;
                        eachArea1._isValid = false;
                    }
                }
                _defAreaCount = 0;
                
                _isDrawingVLine = false;

                // Clear Vertical Lines & Object Arrows
                vLineArray = _vLine;
                foreach (VLine vEachPos1 in vLineArray)
                {
                    if (vEachPos1 != null)
                    {
                        this.TransformCanvas.Children.Remove(vEachPos1._tempLine2);
                        vEachPos1._polyline2.Initialize();
                        vEachPos1._pf2.Segments.Clear();
                        vEachPos1._pg2.Figures.Clear();
                        this.TransformCanvas.Children.Remove(vEachPos1._polygonPath2);
                        vEachPos1._polylineCount2 = 0;
                        vEachPos1._isValid = false;
                        // Each virtual line owns two direction-arrow paths, and both are detached
                        // here.
                        for (i = 0; i < 2; i++)
                            this.TransformCanvas.Children.Remove(vEachPos1._ObjectArrow[i]);
                        vEachPos1._ArrowCount = 0;
                    }
                }
                _vlineCount = 0;
            }
            // Clear Overlap Control
            EntireRuleRect.Visibility = Visibility.Collapsed;
            // The overlap rectangles and the motion-detection bands are removed in every page
            // mode, including the privacy modes.
            this.TransformCanvas.Children.Remove(_os_rect1);
            this.TransformCanvas.Children.Remove(_os_rect2);
            foreach (Rectangle band in _mdBands)
                this.TransformCanvas.Children.Remove(band);

            _areaCount = 0;

            // For these two modes the privacy overlay is handed back to DoPrivacyZone after the
            // clear.
            if (_pageMode == PageMode.PrivacyZone || _pageMode == PageMode.ROIArea)
                DoPrivacyZone();
        }

        /// <summary>
        /// Deletes the motion-detection rectangles more fully than ClearOverlay. It detaches and
        /// nulls all 16 privacy slots and marks the four IV and MD rectangle flags invalid. It then
        /// resets the count and calls DoPrivacyZone.
        /// </summary>
        [ScriptableMember]
        public void DeleteMDArea ()
        {
            int i;

            // Clear Normal Rect
            if ( this.TransformCanvas.Children.Contains(_rect) ) this.TransformCanvas.Children.Remove(_rect);

            // Clear Privacy Rect
            for (i = 0; i < 16; i++) {
                this.TransformCanvas.Children.Remove(_privacyRect[i]);
                _privacyRect[i] = null;
            }

            for (i = 0; i < 4; i++) {
                _IVandMDRectValid[i] = false;
            }

            _rectcount = 0;

            DoPrivacyZone();

        }

        /// <summary>
        /// Makes areaIndex the current image area and shows only that area's rectangle. The index
        /// is used directly on _imageAreaRect, so callers must pass a valid slot, normally 0 to 3.
        /// </summary>
        [ScriptableMember]
        public void ChangeImageArea (int areaIndex)
        {
            int i;

            _currentImageArea = areaIndex;

            // Clear Normal Rect
            if ( this.TransformCanvas.Children.Contains(_rect) ) this.TransformCanvas.Children.Remove(_rect);
            
            // Clear Image Area Rect
            for (i = 0; i < 4; i++)
                this.TransformCanvas.Children.Remove(_imageAreaRect[i]);

            // Only the selected area's rectangle is put back on the canvas. An empty slot leaves
            // no image-area rectangle shown.
            if (_imageAreaRect[areaIndex] != null) this.TransformCanvas.Children.Add(_imageAreaRect[areaIndex]);


        }

        /// <summary>
        /// Switches to whole-frame rule editing. It stops every drawing mode, shows EntireRuleRect,
        /// hides lines, arrows, area polygons and overlap rectangles without removing them, and
        /// then calls SetEntireRule.
        /// </summary>
        [ScriptableMember]
        public void DoEntiredArea()
        {
            _isShape = false;
            _isDrawingPolygon = false;
            _isDrawingVLine = false;
            _isDrawingAreaZoom = false;
            _isDrawingMaskPolygon = false;
            _isobj1 = false;
            _isobj2 = false;


            // Show Rect
            EntireRuleRect.Visibility = Visibility.Visible;
            // Clear Polygon Lines
            foreach (VLine eachPos in _vLine)
            {
                if (eachPos != null)
                {
                    eachPos._polygonPath2.Visibility = Visibility.Collapsed;
                    foreach (Path p in eachPos._ObjectArrow)
                    {
                        if (p != null) p.Visibility = Visibility.Collapsed;
                    }
                }
            }
            foreach (DefArea eachArea in _defArea)
            {
                if (eachArea != null) eachArea._polygonPath.Visibility = Visibility.Collapsed;
            }
            if(_os_rect1 != null) _os_rect1.Visibility = Visibility.Collapsed;
            if(_os_rect2 != null) _os_rect2.Visibility = Visibility.Collapsed;
            // The red fill is applied only when the entire area is enabled; otherwise the existing
            // fill is left as it is.
            if (_isEntAreaEnabled)
                EntireRuleRect.Fill = new SolidColorBrush(Colors.Red);
            SetEntireRule();

        }

        /// <summary>
        /// Shows the defined-area polygons and hides the other overlays. It then starts drawing a
        /// new polygon area if fewer than three exist.
        /// </summary>
        [ScriptableMember]
        public void DoDefArea()
        {
            // Clear Rect
            EntireRuleRect.Visibility = Visibility.Collapsed;
            // Clear Object Arrow
            foreach (VLine eachPos in _vLine)
            {
                if (eachPos != null)
                {
                    eachPos._polygonPath2.Visibility = Visibility.Collapsed;
                    foreach (Path p in eachPos._ObjectArrow)
                    {
                        if (p != null) p.Visibility = Visibility.Collapsed;
                    }
                }
            }
            foreach (DefArea eachArea in _defArea)
            {
                if (eachArea != null) eachArea._polygonPath.Visibility = Visibility.Visible;
            }
            if(_os_rect1 != null) _os_rect1.Visibility = Visibility.Collapsed;
            if(_os_rect2 != null) _os_rect2.Visibility = Visibility.Collapsed;

            // Clear Normal Rect
            if ( this.TransformCanvas.Children.Contains(_rect) ) this.TransformCanvas.Children.Remove(_rect);

            // Clear Privacy Rect
            for (int i = 0; i < 16; i++) {
                if (!(null == _privacyRect[i]))
                    this.TransformCanvas.Children.Remove(_privacyRect[i]);
            }

            // The visibility changes above run even when this guard returns. A new area is refused
            // while a polygon is being drawn, or when either _defAreaCount or _areaCount has
            // reached 3.
            if (_isDrawingPolygon || _defAreaCount >= 3 || _areaCount >= 3) return;

            _isShape = false;
            _isDrawingPolygon = true;
            _isDrawingVLine = false;
            _isDrawingAreaZoom = false;
            _isDrawingMaskPolygon = false;

            // Picks the first slot that is null or marked invalid. For example, slots [valid,
            // null, valid] give _currentArea = 1. If none qualifies, _currentArea keeps its
            // previous value.
            for (int nAreaCheck = 0; nAreaCheck < 3 ; nAreaCheck++)
            {
                if (_defArea[nAreaCheck] == null)
                {
                    _currentArea = nAreaCheck;
                    break;
                }
                if (_defArea[nAreaCheck]._isValid == false)
                {
                    _currentArea = nAreaCheck;
                    break;
                }
            }

            // The chosen slot always gets a new DefArea, replacing any invalid object left there.
            _defArea[_currentArea] = new DefArea();

            _defArea[_currentArea].id = _currentArea;
            _defArea[_currentArea]._isValid = false;
            // The figure starts open and unfilled with no points, so the mouse handlers can add
            // segments as a growing polyline.
            _defArea[_currentArea]._pf.IsFilled = false;
            _defArea[_currentArea]._pf.IsClosed = false;
            _defArea[_currentArea]._polylineCount = 0;

            _defArea[_currentArea]._pg.Figures.Add(_defArea[_currentArea]._pf);

            _defArea[_currentArea]._polygonPath.Data = _defArea[_currentArea]._pg;
            _defArea[_currentArea]._polygonPath.Stroke = new SolidColorBrush(Colors.Green);
            _defArea[_currentArea]._polygonPath.StrokeThickness = 3;

            // The empty green path, 3 px wide, goes on the canvas now, so segments added to its
            // figure show up as they are drawn.
            this.TransformCanvas.Children.Add(_defArea[_currentArea]._polygonPath);
        }

        /// <summary>
        /// Shows virtual lines and their arrows and hides the other overlays. It then starts
        /// drawing a new virtual line if the limits allow.
        /// </summary>
        [ScriptableMember]
        public void DoVLine()
        {
            // Clear Rect
            EntireRuleRect.Visibility = Visibility.Collapsed;
            // Show Object Arrow
            foreach (VLine eachPos in _vLine)
            {
                if (eachPos != null)
                {
                    eachPos._polygonPath2.Visibility = Visibility.Visible;
                    foreach (Path p in eachPos._ObjectArrow)
                    {
                        if (p != null) p.Visibility = Visibility.Visible;
                    }
                }
            }
            foreach (DefArea eachArea in _defArea)
            {
                if (eachArea != null) eachArea._polygonPath.Visibility = Visibility.Collapsed;
            }
            if(_os_rect1 != null) _os_rect1.Visibility = Visibility.Collapsed;
            if(_os_rect2 != null) _os_rect2.Visibility = Visibility.Collapsed;

            // Clear Normal Rect
            if ( this.TransformCanvas.Children.Contains(_rect) ) this.TransformCanvas.Children.Remove(_rect);

            // Clear Privacy Rect
            for (int i = 0; i < 16; i++) {
                if (!(null == _privacyRect[i]))
                    this.TransformCanvas.Children.Remove(_privacyRect[i]);
            }

            // Lines share the _areaCount cap of 3 with polygon areas, besides their own
            // _vlineCount limit of 3. The visibility changes above apply even when this guard
            // returns.
            if (_isDrawingVLine || _vlineCount >= 3 || _areaCount >= 3) return;
            _isShape = false;
            _isDrawingPolygon = false;
            _isDrawingVLine = true;
            _isDrawingAreaZoom = false;
            _isDrawingMaskPolygon = false;

            // Uses the same first-null-or-invalid slot search as DoDefArea, and _currentVLine
            // keeps its previous value when all three slots are valid.
            for (int nAreaCheck = 0; nAreaCheck < 3 ; nAreaCheck++)
            {
                if (_vLine[nAreaCheck] == null)
                {
                    _currentVLine = nAreaCheck;
                    break;
                }
                if (_vLine[nAreaCheck]._isValid == false)
                {
                    _currentVLine = nAreaCheck;
                    break;
                }
            }
            _vLine[_currentVLine] = new VLine();

            _vLine[_currentVLine].id = _currentVLine;
            _vLine[_currentVLine]._isValid = false;
            _vLine[_currentVLine]._pf2.IsFilled = false;
            _vLine[_currentVLine]._pf2.IsClosed = false;
            _vLine[_currentVLine]._polylineCount2 = 0;

            _vLine[_currentVLine]._pg2.Figures.Add(_vLine[_currentVLine]._pf2);

            _vLine[_currentVLine]._polygonPath2.Data = _vLine[_currentVLine]._pg2;
            _vLine[_currentVLine]._polygonPath2.Stroke = new SolidColorBrush(Colors.Green);
            _vLine[_currentVLine]._polygonPath2.StrokeThickness = 3;
            // A fresh line starts with no direction arrows.
            _vLine[_currentVLine]._ArrowCount = 0;

            this.TransformCanvas.Children.Add(_vLine[_currentVLine]._polygonPath2);
        }
    }
}
