/*
 * Drawing and geometry helpers for the overlay editor, area-zoom arithmetic, a short area-zoom
 * history and two script-callable utilities. PTZLimitArrowStartEnd switches which limit marker and
 * caption are visible. ReDrawArrow walks a line's points and asks DrawArrow for one cyan marker
 * per segment, adding each marker to TransformCanvas. The three Check*IntersectLine methods test a
 * candidate segment against every edge of the shape currently being drawn, through Intersection
 * and the sign-only SignedArea. CalculateAreaZoomX, Y and Z turn a click point or a rectangle into
 * pan, tilt and zoom amounts, using the lookup tables and the _curTilt and _curZoom fields.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Diagnostics;
using System.Windows.Browser;


namespace WebViewer
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Callable from page script, where the page is registered as ViewerControl. The value is
        /// upper-cased, so matching ignores case. A null type throws at ToUpper, and the model init
        /// parameter must exist because it is read through the indexer. For models outside the
        /// listed set nothing changes. PANSTART, PANEND, TILTSTART and TILTEND each show exactly
        /// one limit area: START values show the start caption and END values the end caption. Any
        /// other string hides all six elements.
        /// </summary>
        [ScriptableMember]
        public void PTZLimitArrowStartEnd(string type)
        {
            type = type.ToUpper();
            Debug.WriteLine("[PTZLIMIT] Type " + type);
            if (System.Windows.Application.Current.Host.InitParams["model"].Equals("SNP-5190H") ||
                System.Windows.Application.Current.Host.InitParams["model"].Equals("SNZ-5190") ||
                System.Windows.Application.Current.Host.InitParams["model"].Equals("SNP-5190") ||
                System.Windows.Application.Current.Host.InitParams["model"].Equals("SNP-5200H") ||
                System.Windows.Application.Current.Host.InitParams["model"].Equals("SNZ-5200") ||
                System.Windows.Application.Current.Host.InitParams["model"].Equals("SNP-5200"))
            {
                if (type.Equals("PANSTART"))
                {
                    this.PanLimitStartArea.Visibility = Visibility.Visible;
                    this.PanLimitEndArea.Visibility = Visibility.Collapsed;
                    this.TiltLimitStartArea.Visibility = Visibility.Collapsed;
                    this.TiltLimitEndArea.Visibility = Visibility.Collapsed;
                    this.PTZLimitStartTxtArea.Visibility = Visibility.Visible;
                    this.PTZLimitEndTxtArea.Visibility = Visibility.Collapsed;
                    Debug.WriteLine("[PTZLIMIT] PANSTARTTTTTTTTTTTTTTTT");
                }
                else if (type.Equals("PANEND"))
                {
                    this.PanLimitStartArea.Visibility = Visibility.Collapsed;
                    this.PanLimitEndArea.Visibility = Visibility.Visible;
                    this.TiltLimitStartArea.Visibility = Visibility.Collapsed;
                    this.TiltLimitEndArea.Visibility = Visibility.Collapsed;
                    this.PTZLimitStartTxtArea.Visibility = Visibility.Collapsed;
                    this.PTZLimitEndTxtArea.Visibility = Visibility.Visible;
                    Debug.WriteLine("[PTZLIMIT] PANENDTTTTTTTTTTTTTTT");
                }
                else if (type.Equals("TILTSTART"))
                {
                    this.PanLimitStartArea.Visibility = Visibility.Collapsed;
                    this.PanLimitEndArea.Visibility = Visibility.Collapsed;
                    this.TiltLimitStartArea.Visibility = Visibility.Visible;
                    this.TiltLimitEndArea.Visibility = Visibility.Collapsed;
                    this.PTZLimitStartTxtArea.Visibility = Visibility.Visible;
                    this.PTZLimitEndTxtArea.Visibility = Visibility.Collapsed;
                    Debug.WriteLine("[PTZLIMIT] TILT STARTTTTTTTTTTTTTTTT");
                }
                else if (type.Equals("TILTEND"))
                {
                    this.PanLimitStartArea.Visibility = Visibility.Collapsed;
                    this.PanLimitEndArea.Visibility = Visibility.Collapsed;
                    this.TiltLimitStartArea.Visibility = Visibility.Collapsed;
                    this.TiltLimitEndArea.Visibility = Visibility.Visible;
                    this.PTZLimitStartTxtArea.Visibility = Visibility.Collapsed;
                    this.PTZLimitEndTxtArea.Visibility = Visibility.Visible;
                    Debug.WriteLine("[PTZLIMIT] TILT ENDTTTTTTTTTTTTTTT");
                }
                else
                {
                    this.PanLimitStartArea.Visibility = Visibility.Collapsed;
                    this.PanLimitEndArea.Visibility = Visibility.Collapsed;
                    this.TiltLimitStartArea.Visibility = Visibility.Collapsed;
                    this.TiltLimitEndArea.Visibility = Visibility.Collapsed;
                    this.PTZLimitStartTxtArea.Visibility = Visibility.Collapsed;
                    this.PTZLimitEndTxtArea.Visibility = Visibility.Collapsed;
                    Debug.WriteLine("[PTZLIMIT] EXITTTTTTTTTTTTTTTTTTTTTT");
                }
            }
        }

        /// <summary>
        /// Rebuilds the markers for _vLine[id]. First the paths in slots 0 and 1 are taken off
        /// TransformCanvas. Then one marker is drawn for each pair of consecutive _polyline2 points
        /// and stored at the index of the later point, so slot i holds the marker for points i-1 to
        /// i. Example: _polylineCount2 = 3 fills slots 1 and 2 and leaves _ArrowCount at 2. rt and
        /// lt are passed to DrawArrow unchanged.
        /// </summary>
        public void ReDrawArrow(bool rt, bool lt, int id)
        {
            int i;

            for (i = 0; i < 2; i++)
                TransformCanvas.Children.Remove(_vLine[id]._ObjectArrow[i]);

            _vLine[id]._ObjectArrow.Initialize();
            _vLine[id]._ArrowCount = 0;
            for (i = 1; i < _vLine[id]._polylineCount2; i++)
            {
                _vLine[id]._ObjectArrow[i] = new Path();
                _vLine[id]._ObjectArrow[i] = this.DrawArrow(_vLine[id]._polyline2[i - 1].Point, _vLine[id]._polyline2[i].Point, rt, lt);

                TransformCanvas.Children.Add(_vLine[id]._ObjectArrow[i]);
                _vLine[id]._ArrowCount++;
            }
        }

        /// <summary>
        /// Builds one cyan Path for segment p1→p2. e is the midpoint, and s and x are the quarter
        /// and three-quarter points, so the shaft covers the middle half of the segment. The whole
        /// group is then rotated 90 degrees about e and scaled about e, which turns the shaft
        /// across the segment, centred on its midpoint. Example: p1 (0,0) and p2 (200,0) give s
        /// (50,0) and x (150,0), a length of 100 and a scale of 0.4, so the final shaft is 40 long
        /// and upright at (100,0).
        /// </summary>
        public Path DrawArrow(Point p1, Point p2, bool rt, bool lt)
        {
            Point e = new Point((p2.X + p1.X) / 2.0, (p2.Y + p1.Y) / 2.0);
            Point s = new Point((p1.X + e.X) / 2.0, (p1.Y + e.Y) / 2.0);
            Point x = new Point((p2.X + e.X) / 2.0, (p2.Y + e.Y) / 2.0);

            double arrow_scale = 0.4;
            // The shaft length is half the p1→p2 distance. Shafts shorter than 80 are drawn at
            // scale 0.6; the >300 test assigns the same 0.4 that is already the default.
            double arrow_length = Math.Sqrt(Math.Abs(Math.Pow(x.X - s.X, 2)) + Math.Abs(Math.Pow(x.Y - s.Y, 2)));
            if (arrow_length > 300) arrow_scale = 0.4;
            if (arrow_length < 80) arrow_scale = 0.6;

            Path p1p2path = new Path();
            GeometryGroup reg = new GeometryGroup();

            LineGeometry lg = new LineGeometry();
            PathGeometry pg = new PathGeometry();
            PathFigure pf1 = new PathFigure();
            PathFigure pf2 = new PathFigure();
            PolyLineSegment pl1 = new PolyLineSegment();
            PolyLineSegment pl2 = new PolyLineSegment();
            PointCollection polls1 = new PointCollection();
            PointCollection polls2 = new PointCollection();
            double angle, cosAnglePQ, sinAnglePQ;
            double arrowS = _max;

            // angle points from x back to s. The rt head is built at s by stepping arrowS (the
            // constant _max, 10) against that direction and arrowS/2 to each side. The lt head
            // mirrors this at x, so each closed triangle has its tip on a shaft end and points
            // outward. The int casts truncate the offsets to whole units.
            angle = Math.Atan2(s.Y - x.Y, s.X - x.X);
            cosAnglePQ = Math.Cos(angle);
            sinAnglePQ = Math.Sin(angle);

            lg.StartPoint = s;
            lg.EndPoint = x;

            if (rt)
            {
                pf1.StartPoint = s;
                polls1.Add(s);
                polls1.Add(new Point(s.X + (int)((-arrowS) * cosAnglePQ - arrowS / 2 * sinAnglePQ), s.Y + (int)((-arrowS) * sinAnglePQ + arrowS / 2 * cosAnglePQ)));
                polls1.Add(new Point(s.X + (int)((-arrowS) * cosAnglePQ + arrowS / 2 * sinAnglePQ), s.Y - (int)(arrowS / 2 * cosAnglePQ + arrowS * sinAnglePQ)));
                polls1.Add(s);
                pl1.Points = polls1;
                pf1.Segments.Add(pl1);
                pf1.IsClosed = true;
                pg.Figures.Add(pf1);
            }

            if (lt)
            {
                pf2.StartPoint = x;
                polls2.Add(x);
                polls2.Add(new Point(x.X + (int)(arrowS * cosAnglePQ - arrowS / 2 * sinAnglePQ), x.Y + (int)(arrowS * sinAnglePQ + arrowS / 2 * cosAnglePQ)));
                polls2.Add(new Point(x.X + (int)(arrowS * cosAnglePQ + arrowS / 2 * sinAnglePQ), x.Y - (int)(arrowS / 2 * cosAnglePQ - arrowS * sinAnglePQ)));
                polls2.Add(x);
                pl2.Points = polls2;
                pf2.Segments.Add(pl2);
                pf2.IsClosed = true;
                pg.Figures.Add(pf2);
            }

            reg.Children.Add(lg);
            reg.Children.Add(pg);

            TransformGroup myTransformGroup = new TransformGroup();
            RotateTransform myRotateTransform = new RotateTransform();
            ScaleTransform myScaleTransform = new ScaleTransform();

            myScaleTransform.CenterX = e.X;
            myScaleTransform.CenterY = e.Y;
            myScaleTransform.ScaleX = arrow_scale;
            myScaleTransform.ScaleY = arrow_scale;

            myRotateTransform.CenterX = e.X;
            myRotateTransform.CenterY = e.Y;
            myRotateTransform.Angle = 90;

            // TransformGroup children apply in order, so the shape is rotated first and then
            // shrunk toward e. Both transforms are centred on e, so the midpoint stays in place.
            myTransformGroup.Children.Add(myRotateTransform);
            myTransformGroup.Children.Add(myScaleTransform);

            reg.Transform = myTransformGroup;

            p1p2path.Stroke = new SolidColorBrush(Colors.Cyan);
            p1p2path.StrokeThickness = 3;

            p1p2path.Data = reg;

            return p1p2path;
        }

        /// <summary>
        /// Returns true on the first edge of _defArea[_currentArea] that Intersection reports as
        /// crossing p1→p2. Edge 0 runs from the figure's StartPoint to _polyline[0], and edge i
        /// runs from _polyline[i-1] to _polyline[i]. Edge coordinates are truncated to whole
        /// numbers by the long casts. An area with _polylineCount 0 returns false.
        /// </summary>
        private bool CheckIntersectLine(Point p1, Point p2)
        {
            for (int i = 0; i < _defArea[_currentArea]._polylineCount; i++)
            {
                long x1, y1;

                if (i == 0)
                {
                    x1 = (long)_defArea[_currentArea]._pf.StartPoint.X;
                    y1 = (long)_defArea[_currentArea]._pf.StartPoint.Y;
                }
                else
                {
                    x1 = (long)_defArea[_currentArea]._polyline[i - 1].Point.X;
                    y1 = (long)_defArea[_currentArea]._polyline[i - 1].Point.Y;
                }

                long x2 = (long)_defArea[_currentArea]._polyline[i].Point.X;
                long y2 = (long)_defArea[_currentArea]._polyline[i].Point.Y;

                if (Intersection(p1, p2, new Point(x1, y1), new Point(x2, y2)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same edge walk, applied to the line being drawn, _vLine[_currentVLine], using _pf2 and
        /// _polyline2.
        /// </summary>
        private bool CheckIntersectLine2(Point p1, Point p2)
        {
            for (int i = 0; i < _vLine[_currentVLine]._polylineCount2; i++)
            {
                long x1, y1;

                if (i == 0)
                {
                    x1 = (long)_vLine[_currentVLine]._pf2.StartPoint.X;
                    y1 = (long)_vLine[_currentVLine]._pf2.StartPoint.Y;
                }
                else
                {
                    x1 = (long)_vLine[_currentVLine]._polyline2[i - 1].Point.X;
                    y1 = (long)_vLine[_currentVLine]._polyline2[i - 1].Point.Y;
                }

                long x2 = (long)_vLine[_currentVLine]._polyline2[i].Point.X;
                long y2 = (long)_vLine[_currentVLine]._polyline2[i].Point.Y;

                if (Intersection(p1, p2, new Point(x1, y1), new Point(x2, y2)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same edge walk, applied to the mask polygon _maskPolygon[_currentMaskPolygon].
        /// </summary>
        private bool CheckMaskPolygonIntersectLine(Point p1, Point p2)
        {
            for (int i = 0; i < _maskPolygon[_currentMaskPolygon]._polylineCount; i++)
            {
                long x1, y1;

                if (i == 0)
                {
                    x1 = (long)_maskPolygon[_currentMaskPolygon]._pf.StartPoint.X;
                    y1 = (long)_maskPolygon[_currentMaskPolygon]._pf.StartPoint.Y;
                }
                else
                {
                    x1 = (long)_maskPolygon[_currentMaskPolygon]._polyline[i - 1].Point.X;
                    y1 = (long)_maskPolygon[_currentMaskPolygon]._polyline[i - 1].Point.Y;
                }

                long x2 = (long)_maskPolygon[_currentMaskPolygon]._polyline[i].Point.X;
                long y2 = (long)_maskPolygon[_currentMaskPolygon]._polyline[i].Point.Y;

                if (Intersection(p1, p2, new Point(x1, y1), new Point(x2, y2)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// SignedArea returns only 1 or -1, so each product is ±1, and &lt;= 0 means the two end
        /// points fall on opposite sides of the other segment's line. Both segments must pass this
        /// test. Example: (0,0)-(2,2) against (0,2)-(2,0) gives -1 for both products, so the result
        /// is true. (0,0)-(1,0) against (0,1)-(1,1) gives 1 for the first product, so the result is
        /// false.
        /// </summary>
        public bool Intersection(Point p1, Point p2, Point p3, Point p4)
        {
            if ((SignedArea(p1, p2, p3) * SignedArea(p1, p2, p4) <= 0) && (SignedArea(p3, p4, p1) * SignedArea(p3, p4, p2) <= 0))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Uses only the sign of the shoelace sum, which is twice the triangle's signed area. A
        /// zero sum (collinear points) returns -1. Example: (0,0), (1,0), (0,1) sums to 1 and
        /// returns 1.
        /// </summary>
        public int SignedArea(Point p1, Point p2, Point p3)
        {
            double result = (p1.X * p2.Y - p1.Y * p2.X) + (p2.X * p3.Y - p2.Y * p3.X) + (p3.X * p1.Y - p3.Y * p1.X);
            if (result > 0)
                return 1;
            else
                return -1;
        }

        /// <summary>
        /// The row comes from the control width: 640 gives 1, 352 gives 2, 320 gives 3, and any
        /// other width gives 0. The PAL flag picks between the two tables, and the column is Z-1,
        /// so Z must be 1 to 12. The result is the signed fraction of half-width from the centre,
        /// multiplied by the table value, by PAN_ADJUST[Z-1] and by a tilt factor. Example: Width
        /// 640, X 480 and Z 1 give 0.5 × PAN_TABLE[1,0] × 0.81 × factor. An X exactly at the centre
        /// returns 0.
        /// </summary>
        private double CalculateAreaZoomX(double X, double Y, double offset_P, double Z)
        {
            Debug.WriteLine("1111");
            double[,] PAN_TABLE;
            int index = 0;
            if (this.Width == 640) index = 1;
            else if (this.Width == 352) index = 2;
            else if (this.Width == 320) index = 3;

            if (_3120PAL == true)
                PAN_TABLE = PANTABLE_SNP3120_PAL;
            else
                PAN_TABLE = PANTABLE_SNP3120_NTSC;

            Debug.WriteLine("2222");
            // Each later test overrides the earlier ones. Example: _curTilt 70 passes both the
            // 45–130 and 65–110 tests and ends at 1.55. Values 20 or 170 give 1.0, and 35 keeps
            // 1.2.
            double temp = 1.2;
            if (_curTilt < 30 || _curTilt > 160) temp = 1.0;
            if (_curTilt >= 45 && _curTilt <= 130) temp = 1.3;
            if (_curTilt >= 65 && _curTilt <= 110) temp = 1.55;
            if (X > this.Width / 2)
            {
                Debug.WriteLine((X - this.Width / 2) / (this.Width / 2) * (PAN_TABLE[index, (int)(Z - 1)]));
                return (X - this.Width / 2) / (this.Width / 2) * (PAN_TABLE[index, (int)(Z - 1)] * PAN_ADJUST[(int)Z - 1] * temp);
            }
            else if (X < this.Width / 2)
            {
                Debug.WriteLine(-((this.Width - X) / (this.Width / 2)) * (PAN_TABLE[index, (int)(Z - 1)]));
                return -((this.Width / 2 - X) / (this.Width / 2)) * (PAN_TABLE[index, (int)(Z - 1)] * PAN_ADJUST[(int)Z - 1] * temp);
            }
            else
            {
                Debug.WriteLine(0);
                return 0;
            }
        }
        /// <summary>
        /// Tilt counterpart of CalculateAreaZoomX, measured against Height and using TILT_ADJUST.
        /// The factor is 1.1 for _curTilt 50–130 and 1.05 otherwise. A last multiplier depends on
        /// both the click side and _curTilt: below the centre it is 0.89 when _curTilt &gt; 90 and
        /// 0.87 otherwise, and above the centre the two values swap. Example: Height 480, Y 120 and
        /// _curTilt 60 give -0.5 × table × TILT_ADJUST[Z-1] × 1.1 × 0.89.
        /// </summary>
        private double CalculateAreaZoomY(double X, double Y, double offset_P, double Z)
        {
            double[,] TITL_TABLE;
            int index = 0;
            if (this.Width == 640) index = 1;
            else if (this.Width == 352) index = 2;
            else if (this.Width == 320) index = 3;

            if (_3120PAL == true)
                TITL_TABLE = TILTTABLE_SNP3120_PAL;
            else
                TITL_TABLE = TILTTABLE_SNP3120_NTSC;

            double temp = 1.05;
            if (_curTilt >= 50 && _curTilt <= 130) temp = 1.1;
            if (Y > this.Height / 2)
            {
                Debug.WriteLine((Y - this.Height / 2) / (this.Height / 2) * (TITL_TABLE[index, (int)(Z - 1)]) * temp);
                if (_curTilt > 90) return (Y - this.Height / 2) / (this.Height / 2) * (TITL_TABLE[index, (int)(Z - 1)] * TILT_ADJUST[(int)Z - 1] * temp * 0.89);
                else return (Y - this.Height / 2) / (this.Height / 2) * (TITL_TABLE[index, (int)(Z - 1)] * TILT_ADJUST[(int)Z - 1] * temp * 0.87);
            }
            else if (Y < this.Height / 2)
            {
                Debug.WriteLine(-((this.Height - Y) / (this.Height / 2)) * (TITL_TABLE[index, (int)(Z - 1)]) * temp);
                if (_curTilt > 90) return -((this.Height / 2 - Y) / (this.Height / 2)) * (TITL_TABLE[index, (int)(Z - 1)] * TILT_ADJUST[(int)Z - 1] * temp * 0.87);
                else return -((this.Height / 2 - Y) / (this.Height / 2)) * (TITL_TABLE[index, (int)(Z - 1)] * TILT_ADJUST[(int)Z - 1] * temp * 0.89);
            }
            else
            {
                Debug.WriteLine(0);
                return 0;
            }
        }

        /// <summary>
        /// Takes 80% of the control area divided by the rectangle area, adds _curZoom, and caps the
        /// total at 12. Example: a 640×480 control with a 320×240 rectangle gives 245760 / 76800 =
        /// 3.2, plus _curZoom 1, so 4.2. A zero-sized rectangle divides by zero in double
        /// arithmetic, giving infinity, which the cap turns into 12.
        /// </summary>
        private double CalculateAreaZoomZ(int rectX, int rectY)
        {
            double newzoom = (double)(this.Width * this.Height * 0.8) / (rectX * (double)rectY);
            newzoom = newzoom + _curZoom;

            if (newzoom > 12) newzoom = 12;

            return newzoom;
        }

        /// <summary>
        /// The index is advanced before writing, so slots 1–4 fill first while slot 0 keeps its
        /// earlier value. Once _nPTZindex reaches 4, every entry shifts down one slot, which drops
        /// slot 0, and the new step goes into slot 4. Example: starting from index 0, four calls
        /// fill slots 1–4, and the fifth call moves slot 1 into slot 0 and writes slot 4.
        /// </summary>
        private void AddAreazoomHistory(double moveX, double moveY, int zoom)
        {
            if (_nPTZindex < 4)
            {
                _nPTZindex++;

                _nStepPT[_nPTZindex, 0] = moveX;
                _nStepPT[_nPTZindex, 1] = moveY;
                _nStepZ[_nPTZindex] = zoom;
            }
            else
            {
                for (int i = 0; i < 4; i++)
                {
                    _nStepPT[i, 0] = _nStepPT[i + 1, 0];
                    _nStepPT[i, 1] = _nStepPT[i + 1, 1];
                    _nStepZ[i] = _nStepZ[i + 1];
                }
                _nStepPT[4, 0] = moveX;
                _nStepPT[4, 1] = moveY;
                _nStepZ[4] = zoom;
            }
        }

        /// <summary>
        /// Divides by 5, so 5 gives 1.0 and 1 gives 0.2, the initial _listenVolume. The value
        /// always goes into _listenVolume, but reaches VNPSound immediately only while listening is
        /// running.
        /// </summary>
        [ScriptableMember]
        public void SetListenVolume(int volume)
        {
            if (_isListenStarted)
                this.VNPSound.Volume = volume / 5.0;
            _listenVolume = volume / 5.0;
        }

        /// <summary>
        /// Restores the background captured in MainPage_Loaded, so it depends on that handler
        /// having run first.
        /// </summary>
        [ScriptableMember]
        public void ClearEvent()
        {
            LayoutRoot.Background = _originBorderBrush;
        }
    }
}
