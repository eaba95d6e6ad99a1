/*
 * Converts mask areas between XML exchanged through the hosting page and shapes on
 * TransformCanvas. Incoming device coordinates are divided by per-axis zoom factors, and outgoing
 * ones are multiplied by factors of the same kind. The three Get methods first discard the current
 * shapes, then walk consecutively numbered {_maskMode}Area elements, building closed gray DefArea
 * paths in _maskPolygon or gray rectangles in _privacyRect. The two Set methods turn a drawn
 * polygon or rectangle into an Add{_maskMode}Area document, store it in _xmldata, raise
 * _isCGIApplying and pass it to the page's ApplyMaskPolygon script function; the Get methods clear
 * that flag. The factors follow _megaMode, where modes 2 and 3 have their own pairs, and for
 * rectangles outside those modes they also follow the model init parameter.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Windows.Browser;

namespace WebViewer
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Rebuilds masks from a GetAll response in which a four-point area becomes a polygon and a
        /// two-point area a rectangle; any other count adds no shape but still advances areaindex.
        /// Unlike the methods below it carries no ScriptableMember attribute.
        /// </summary>
        public void GetCGIMaskPolygon_7000(string xmldata)
        {
            Debug.WriteLine("aaaa");
            // Divisors that map device X and Y to canvas units; outside modes 2 and 3 both are 4,
            // so a device X of 1280 becomes 320.
            double longzoom = 4.0;
            double donguizoom = 4.0;
            // Mode 2 example: X 1920 / 6 = 320 and Y 1080 / 4.21875 (270/64) = 256. Mode 3
            // example: X 2048 / 6.4 = 320 and Y 1536 / 6 = 256.
            if(_megaMode == 2)
            {
                longzoom = 6.0;
                donguizoom = 270.0 / 64.0;
            }
            else if (_megaMode == 3)
            {
                longzoom = 6.4;
                donguizoom = 6.0;
            }

            // Removes all 16 rectangle slots from the canvas and nulls them, so rectangles are
            // refilled from slot 0 through _rectcount.
            for(int i=0;i<16;i++)
            {
                this.TransformCanvas.Children.Remove(_privacyRect[i]);
                _privacyRect[i] = null;
            }
            _rectcount = 0;

            //Remove all polygon
            foreach(DefArea op in _maskPolygon)
            {
                // Null slots are skipped; existing DefArea objects are emptied in place (figure
                // segments cleared, path and temp line taken off the canvas, marked invalid)
                // rather than nulled, and slots reached below get new objects.
                if (op != null)
                {
                    this.TransformCanvas.Children.Remove(op._tempLine);
                    op._polyline.Initialize();
                    op._pf.Segments.Clear();
                    op._pg.Figures.Clear();
                    TransformCanvas.Children.Remove(op._polygonPath);
                    op._polylineCount = 0;
                    op._isValid = false;
                }
            }

            // New polygons are packed from slot 0 upward by this counter, independent of the area
            // numbers in the XML.
            _maskPolygonCount = 0;
            // load the existing ones
            using (XmlReader reader = System.Xml.XmlReader.Create(new StringReader(xmldata)))
            {
                int areaindex=0;
                int point = 0;
                // Positions the reader at the response root and then at Area0; element names carry
                // the _maskMode prefix, so the XML must use the same mode name.
                reader.ReadToFollowing("GetAll" + _maskMode + "AreaResponse");
                reader.ReadToFollowing(_maskMode + "Area" + areaindex);
                // The body runs once before any check, so the first pass reads Area0's Index and
                // NumPoint; the while condition then looks for the next consecutive area number,
                // and the loop ends at the first number not found.
                do
                {
                    reader.ReadToFollowing("Index");
                    // Index is kept as the shape's token, separate from its slot position.
                    int token = reader.ReadElementContentAsInt();
                    reader.ReadToFollowing("NumPoint");
                    // point holds the last point index, one less than NumPoint, so the loops below
                    // run from 0 through point.
                    point = reader.ReadElementContentAsInt() - 1;
                    Debug.WriteLine("linecount {0}", point+1);
                    // An empty area builds nothing but still advances areaindex so the next number
                    // is looked up.
                    if (point+1 == 0)
                    {
                        Debug.WriteLine("@@@linecount {0}",point+1);
                        areaindex++;
                    }
                    else
                    {
                        // Four points become a closed polygon in the next free _maskPolygon slot.
                        if (point+1 == 4)
                        {
                            Debug.WriteLine("@@@linecount {0}",point+1);
                            _maskPolygon[_maskPolygonCount] = new DefArea();
                            _maskPolygon[_maskPolygonCount].id = _maskPolygonCount;
                            _maskPolygon[_maskPolygonCount].token = token;
                            // The figure stays open and unfilled while segments are added; both
                            // flags are turned on only after the last point.
                            _maskPolygon[_maskPolygonCount]._pf.IsFilled = false;
                            _maskPolygon[_maskPolygonCount]._pf.IsClosed = false;
                            _maskPolygon[_maskPolygonCount]._polylineCount = point + 1;

                            // Figure, geometry and path are chained once here; segments are then
                            // added to the figure already in place.
                            _maskPolygon[_maskPolygonCount]._pg.Figures.Add(_maskPolygon[_maskPolygonCount]._pf); //connect pathfigure to pathgeometry
                            _maskPolygon[_maskPolygonCount]._polygonPath.Data = _maskPolygon[_maskPolygonCount]._pg; // connect pathgeometry to path
                            _maskPolygon[_maskPolygonCount]._polygonPath.Stroke = new SolidColorBrush(Colors.Transparent);
                            _maskPolygon[_maskPolygonCount]._polygonPath.StrokeThickness = 0;

                            // Each PointN is found with ReadToFollowing, which only moves forward,
                            // so points must appear in index order with X before Y.
                            for (int i = 0; i <= point; i++)
                            {
                                reader.ReadToFollowing("Point" + i);
                                Point p = new Point();
                                Point t = new Point();
                                // Read start point	
                                if (i == 0)
                                {
                                    // The first point is both the figure start and a zero-length
                                    // first segment, so _polyline[0] holds point 0 like every
                                    // later slot holds its point.
                                    _maskPolygon[_maskPolygonCount]._polyline[i] = new LineSegment();
                                    reader.ReadToFollowing("X");
                                    p.X = reader.ReadElementContentAsDouble() / longzoom;
                                    reader.ReadToFollowing("Y");
                                    p.Y = reader.ReadElementContentAsDouble() / donguizoom;
                                    _maskPolygon[_maskPolygonCount]._pf.StartPoint = p; //set the startpoint
                                    _maskPolygon[_maskPolygonCount]._polyline[i].Point = p;
                                    _maskPolygon[_maskPolygonCount]._pf.Segments.Add(_maskPolygon[_maskPolygonCount]._polyline[i]);//Add temporary line(last, current point)
                                }
                                else
                                {
                                    _maskPolygon[_maskPolygonCount]._polyline[i] = new LineSegment();
                                    reader.ReadToFollowing("X");
                                    t.X = reader.ReadElementContentAsDouble() / longzoom;
                                    reader.ReadToFollowing("Y");
                                    t.Y = reader.ReadElementContentAsDouble() / donguizoom;
                                    _maskPolygon[_maskPolygonCount]._polyline[i].Point = t;
                                    _maskPolygon[_maskPolygonCount]._pf.Segments.Add(_maskPolygon[_maskPolygonCount]._polyline[i]);
                                }
                            }
                            // IsClosed draws the final edge back to StartPoint, so only the four
                            // corners are stored.
                            _maskPolygon[_maskPolygonCount]._pf.IsClosed = true;
                            _maskPolygon[_maskPolygonCount]._pf.IsFilled = true;
                           _maskPolygon[_maskPolygonCount]._polygonPath.Fill = new SolidColorBrush(Colors.Gray);
                           _maskPolygon[_maskPolygonCount]._polygonPath.Opacity = 0.4;
                           _maskPolygon[_maskPolygonCount]._isValid = true;
                           // Tag carries the slot id, and right-button release on the path is
                           // wired to MaskPolygon_MouseRightButtonUp.
                           _maskPolygon[_maskPolygonCount]._polygonPath.Tag = _maskPolygon[_maskPolygonCount].id;
                           _maskPolygon[_maskPolygonCount]._polygonPath.MouseRightButtonUp += MaskPolygon_MouseRightButtonUp;
                            _maskPolygonCount++;
                        }
                        else if(point+1 == 2)
                        {
                            Debug.WriteLine("@@@linecount {0}",point+1);
                            // Two points are read as opposite corners Point0 and Point1; here the
                            // Tag holds the area's Index value, not a slot number.
                            _privacyRect[_rectcount] = new Rectangle();
                            _privacyRect[_rectcount].Tag = token;
                            _privacyRect[_rectcount].MouseRightButtonUp += VAMask_MouseRightButtonUp;
                            reader.ReadToFollowing("Point0");
                            reader.ReadToFollowing("X");
                            // An int divided by the double factor yields a double, the type
                            // Canvas.LeftProperty and TopProperty hold.
                            _privacyRect[_rectcount].SetValue(Canvas.LeftProperty, reader.ReadElementContentAsInt() / longzoom);
                            reader.ReadToFollowing("Y");
                            _privacyRect[_rectcount].SetValue(Canvas.TopProperty, reader.ReadElementContentAsInt() / donguizoom);
                            reader.ReadToFollowing("Point1");
                            reader.ReadToFollowing("X");
                            // Width and height are the second corner minus the first, after both
                            // are scaled; with factor 4, X0 640 and X1 1280 give Left 160 and
                            // Width 160.
                            _privacyRect[_rectcount].Width = (reader.ReadElementContentAsInt() / longzoom) - ((double)_privacyRect[_rectcount].GetValue(Canvas.LeftProperty));
                            reader.ReadToFollowing("Y");
                            _privacyRect[_rectcount].Height = (reader.ReadElementContentAsInt() / donguizoom) - ((double)_privacyRect[_rectcount].GetValue(Canvas.TopProperty));
                            _privacyRect[_rectcount].StrokeThickness = 0;
                            _privacyRect[_rectcount].Fill = new SolidColorBrush(Colors.Gray);
                            _privacyRect[_rectcount].Opacity = 0.4;
                            _privacyRect[_rectcount].Stroke = new SolidColorBrush(Colors.Gray);
                            _rectcount++;
                        }
                        // Reached for every nonzero count, whether or not a shape was built.
                        areaindex++;
                        Debug.WriteLine("areaindex {0}",areaindex);
                    }
                } while (reader.ReadToFollowing(_maskMode + "Area" + areaindex));
            }

            // Both flags are cleared once parsing finishes; _isCGIApplying is the flag the Set
            // methods raise before calling ApplyMaskPolygon.
            _isDrawingMaskPolygon = false;
            _isCGIApplying = false;
        }


        /// <summary>
        /// Scriptable from page JavaScript; rebuilds polygons only, with fixed divisors of 2, and
        /// leaves _privacyRect untouched. Any nonzero NumPoint builds a polygon with that many
        /// points.
        /// </summary>
        [System.Windows.Browser.ScriptableMemberAttribute]
        public void GetCGIMaskPolygon(string xmldata)
        {
            double longzoom = 2.0;
            double donguizoom = 2.0;

            // Remove all polygon
            foreach(DefArea op in _maskPolygon)
            {
                if (op != null)
                {
                    this.TransformCanvas.Children.Remove(op._tempLine);
                    op._polyline.Initialize();
                    op._pf.Segments.Clear();
                    op._pg.Figures.Clear();
                    TransformCanvas.Children.Remove(op._polygonPath);
                    op._polylineCount = 0;
                    op._isValid = false;
                }
            }

            // Here the counter only tallies polygons built; slots are chosen by areaindex.
            _maskPolygonCount = 0;
            // load the existing ones
            using (XmlReader reader = System.Xml.XmlReader.Create(new StringReader(xmldata)))
            {
                int areaindex=0;
                int point = 0;
                reader.ReadToFollowing("GetAll" + _maskMode + "AreaResponse");
                reader.ReadToFollowing(_maskMode + "Area" + areaindex);
                do
                {
                    reader.ReadToFollowing("Index");
                    int token = reader.ReadElementContentAsInt();
                    reader.ReadToFollowing("NumPoint");
                    point = reader.ReadElementContentAsInt() - 1;
                    if (point + 1 == 0)
                    {
                        areaindex++;
                    }
                    else
                    {
                        // Slot and id follow the area number, so an empty area leaves a gap and
                        // _maskPolygonCount can be smaller than the highest used slot plus one.
                        _maskPolygon[areaindex] = new DefArea();
                        _maskPolygon[areaindex].id = areaindex;
                        _maskPolygon[areaindex].token = token;
                        _maskPolygon[areaindex]._pf.IsFilled = false;
                        _maskPolygon[areaindex]._pf.IsClosed = false;
                        _maskPolygon[areaindex]._polylineCount = point + 1;

                        _maskPolygon[areaindex]._pg.Figures.Add(_maskPolygon[areaindex]._pf); //connect pathfigure to pathgeometry
                        _maskPolygon[areaindex]._polygonPath.Data = _maskPolygon[areaindex]._pg; // connect pathgeometry to path
                        _maskPolygon[areaindex]._polygonPath.Stroke = new SolidColorBrush(Colors.Transparent);
                        _maskPolygon[areaindex]._polygonPath.StrokeThickness = 0;

                        // Points are read the same way as in GetCGIMaskPolygon_7000 but with
                        // divisor 2: device X 640 becomes canvas X 320.
                        for (int i = 0; i <= point; i++)
                        {
                            reader.ReadToFollowing("Point" + i);
                            Point p = new Point();
                            Point t = new Point();
                            // Read start point	
                            if (i == 0)
                            {
                                _maskPolygon[areaindex]._polyline[i] = new LineSegment();
                                reader.ReadToFollowing("X");
                                p.X = (reader.ReadElementContentAsDouble()/longzoom);
                                reader.ReadToFollowing("Y");
                                p.Y = (reader.ReadElementContentAsDouble()/donguizoom);
                                _maskPolygon[areaindex]._pf.StartPoint = p; //set the startpoint
                                _maskPolygon[areaindex]._polyline[i].Point = p;
                                _maskPolygon[areaindex]._pf.Segments.Add(_maskPolygon[areaindex]._polyline[i]);//Add temporary line(last, current point)
                            }
                            else
                            {
                                _maskPolygon[areaindex]._polyline[i] = new LineSegment();
                                reader.ReadToFollowing("X");
                                t.X = reader.ReadElementContentAsDouble()/longzoom;
                                reader.ReadToFollowing("Y");
                                t.Y = reader.ReadElementContentAsDouble()/donguizoom;
                                _maskPolygon[areaindex]._polyline[i].Point = t;
                                _maskPolygon[areaindex]._pf.Segments.Add(_maskPolygon[areaindex]._polyline[i]);
                            }
                        }
                        _maskPolygon[areaindex]._pf.IsClosed = true;
                        _maskPolygon[areaindex]._pf.IsFilled = true;
                       _maskPolygon[areaindex]._polygonPath.Fill = new SolidColorBrush(Colors.Gray);
                       _maskPolygon[areaindex]._polygonPath.Opacity = 0.4;
                       _maskPolygon[areaindex]._isValid = true;
                       _maskPolygon[areaindex]._polygonPath.Tag = _maskPolygon[areaindex].id;
                       _maskPolygon[areaindex]._polygonPath.MouseRightButtonUp += MaskPolygon_MouseRightButtonUp;
                        _maskPolygonCount++;

                        // Only built areas advance here; the empty-area branch advances areaindex
                        // itself.
                        areaindex++;
                    }
                } while (reader.ReadToFollowing(_maskMode + "Area" + areaindex));
            }

            _isDrawingMaskPolygon = false;
            _isCGIApplying = false;
        }


        /// <summary>
        /// Scriptable; rebuilds rectangles from areas sent as four points, using Point0 and Point2
        /// as opposite corners and one divisor for both axes.
        /// </summary>
        [System.Windows.Browser.ScriptableMemberAttribute]
        public void GetCGIVAMask(string xmldata)
        {
            int point = 0;
            int areaindex = 0;
            // Integer divisor, 2 by default and 4 when the model init parameter contains either
            // listed string.
            int longzoom = 2;

            if (Application.Current.Host.InitParams["model"].Contains("5190")
                || Application.Current.Host.InitParams["model"].Contains("5200"))
                longzoom = 2*2;

            // Clears 12 rectangle slots from the canvas before reloading.
            for (int i = 0; i < 12; i++)
            {
                this.TransformCanvas.Children.Remove(_privacyRect[i]);
                _privacyRect[i] = null;
            }
            _rectcount = 0;

            // load the existing ones
            using (XmlReader reader = System.Xml.XmlReader.Create(new StringReader(xmldata)))
            {
                reader.ReadToFollowing("GetAll" + _maskMode + "AreaResponse");
                reader.ReadToFollowing(this._maskMode + "Area" + areaindex);
                do
                {
                    reader.ReadToFollowing("Index");
                    int token = reader.ReadElementContentAsInt();
                    reader.ReadToFollowing("NumPoint");
                    point = reader.ReadElementContentAsInt() - 1;
                    if (point + 1 == 0)
                    {
                        areaindex++;
                    }
                    else
                    {
                        // Rectangles go into the slot matching the area number, while _rectcount
                        // counts only built ones; Tag holds the Index value.
                        _privacyRect[areaindex] = new Rectangle();
                        _privacyRect[areaindex].Tag = token;
                        _privacyRect[areaindex].MouseRightButtonUp += VAMask_MouseRightButtonUp;
                        reader.ReadToFollowing("Point0");
                        reader.ReadToFollowing("X");
                        // The cast to double comes before the division, so odd values keep their
                        // half: 201 / 2 gives 100.5 rather than the 100 that integer division
                        // would give.
                        _privacyRect[areaindex].SetValue(Canvas.LeftProperty, ((double)reader.ReadElementContentAsInt() / longzoom));
                        reader.ReadToFollowing("Y");
                        _privacyRect[areaindex].SetValue(Canvas.TopProperty, (double)reader.ReadElementContentAsInt() / longzoom);
                        // Point2 is the corner opposite Point0 in the four-point order
                        // SetCGIAddVAMask writes. With divisor 4, Point0 (200,100) and Point2
                        // (600,500) give Left 50, Top 25, Width 100 and Height 100.
                        reader.ReadToFollowing("Point2");
                        reader.ReadToFollowing("X");
                        _privacyRect[areaindex].Width = ((double)reader.ReadElementContentAsInt() / longzoom) - ((double)_privacyRect[areaindex].GetValue(Canvas.LeftProperty));
                        reader.ReadToFollowing("Y");
                        _privacyRect[areaindex].Height = ((double)reader.ReadElementContentAsInt() / longzoom) - ((double)_privacyRect[areaindex].GetValue(Canvas.TopProperty));
                        _privacyRect[areaindex].StrokeThickness = 0;
                        _privacyRect[areaindex].Fill = new SolidColorBrush(Colors.Gray);
                        _privacyRect[areaindex].Opacity = 0.4;
                        _privacyRect[areaindex].Stroke = new SolidColorBrush(Colors.Gray);
                        // Only in VAMask mode is the rectangle placed on TransformCanvas here.
                        if (_maskMode.Equals("VAMask"))
                        {
                            this.TransformCanvas.Children.Add(_privacyRect[areaindex]);
                        }
                        _rectcount++;
                        areaindex++;
                    }
                } while (reader.ReadToFollowing(_maskMode + "Area" + areaindex));
            }

            // Flip and mirror run once, after every rectangle has been built.
            if (_3120flip) DoPrivacyTransform("Flip");
            if (_3120mirror) DoPrivacyTransform("Mirror");
            // Only _isCGIApplying is cleared here; _isDrawingMaskPolygon is left as it was.
            _isCGIApplying = false;
        }

        /// <summary>
        /// Scriptable; serialises a drawn DefArea into an Add{_maskMode}Area request, multiplying
        /// canvas coordinates back to device units with the mode-based factor pairs (2 and 2
        /// outside modes 2 and 3).
        /// </summary>
        [System.Windows.Browser.ScriptableMemberAttribute]
        public void SetCGIAddMaskPolygon(DefArea area,string name)
        {
            double longzoom = 2.0;
            double donguizoom = 2.0;

            if(_megaMode == 2)
            {
                longzoom = 6.0;
                donguizoom = 270.0 / 64.0;
            }
            else if (_megaMode == 3)
            {
                longzoom = 6.4;
                donguizoom = 6.0;
            }
            StringBuilder xmlstring = new StringBuilder();
            xmlstring.Append("<Add" + _maskMode + "Area>");
            xmlstring.Append("<Name>" + name + "</Name>");
            // NumPoint reports the real count, while exactly four Point elements are always
            // written.
            xmlstring.Append("<NumPoint>" + area._polylineCount + "</NumPoint>");
            for(int i=0;i<4;i++)
            {
                xmlstring.Append("<Point>");
                // Slots past _polylineCount are padded with 0,0; a three-point area sends its
                // three points and a fourth at the origin.
                if (i < area._polylineCount)
                {
                    // Inverse of the read scaling: in mode 2 a canvas X of 320 becomes 1920.
                    xmlstring.Append("<X>" + ((double)area._polyline[i].Point.X * longzoom) + "</X>");
                    xmlstring.Append("<Y>" + ((double)area._polyline[i].Point.Y * donguizoom) + "</Y>");
                }
                else
                {
                    xmlstring.Append("<X>0</X><Y>0</Y>");
                }
                xmlstring.Append("</Point>");
            }
            xmlstring.Append("</Add" + _maskMode + "Area>");

            // The logged text is taken before the edge adjustment below.
            Debug.WriteLine(xmlstring.ToString());
            // A coordinate equal to the full scaled width or height is pulled in by one; with a
            // width of 320 in mode 2, 1920 becomes 1919. The replacement works on the text of the
            // whole string, not on parsed numbers.
            xmlstring.Replace((base.Width * longzoom).ToString(), (base.Width*longzoom-1).ToString());
            xmlstring.Replace((base.Height * donguizoom).ToString(), (base.Height * donguizoom - 1).ToString());
            // The request is kept in _xmldata, and _isCGIApplying stays raised until a Get method
            // clears it.
            _xmldata = xmlstring.ToString();
            _isCGIApplying = true;
            // Calls the global JavaScript function ApplyMaskPolygon on the hosting page with the
            // request XML.
            HtmlPage.Window.Invoke("ApplyMaskPolygon", xmlstring.ToString());
        }

        /// <summary>
        /// Scriptable; turns a rectangle into four device corners ordered top-left, top-right,
        /// bottom-right, bottom-left in device space, then sends two of them in modes 2 and 3 or
        /// all four otherwise.
        /// </summary>
        [System.Windows.Browser.ScriptableMemberAttribute]
        public void SetCGIAddVAMask(Rectangle area, string name)
        {
            // Outside modes 2 and 3, X and Y are both scaled by longzoom; donguizoom is half of it
            // and only sets the pivot for flip and mirror.
            int longzoom = 2;
            int donguizoom = 1;
            double overlapLongzoom = 4.0;
            double overlapDonguizoom = 4.0;

            double[] x = new double[4];
            double[] y = new double[4];

            StringBuilder xmlstring = new StringBuilder();
            xmlstring.Append("<Add" + _maskMode + "Area>");
            xmlstring.Append("<Name>" + name + "</Name>");

            // Overlap modes use the same factor pairs as the other methods and ignore flip and
            // mirror.
            if (_megaMode == 2 || _megaMode == 3) //overlap
            {
                if (_megaMode == 2)
                {
                    overlapLongzoom = 6.0;
                    overlapDonguizoom = 270.0 / 64.0;
                }
                else if (_megaMode == 3)
                {
                    overlapLongzoom = 6.4;
                    overlapDonguizoom = 6.0;
                }
                // Corners go clockwise from Canvas.Left and Canvas.Top, with Width and Height
                // added.
                x[0] = ((double)area.GetValue(Canvas.LeftProperty)) * overlapLongzoom;
                y[0] = ((double)area.GetValue(Canvas.TopProperty)) * overlapDonguizoom;

                x[1] = (((double)area.GetValue(Canvas.LeftProperty)) + area.Width) * overlapLongzoom;
                y[1] = ((double)area.GetValue(Canvas.TopProperty)) * overlapDonguizoom;

                x[2] = (((double)area.GetValue(Canvas.LeftProperty)) + area.Width) * overlapLongzoom;
                y[2] = (((double)area.GetValue(Canvas.TopProperty)) + area.Height) * overlapDonguizoom;

                x[3] = ((double)area.GetValue(Canvas.LeftProperty)) * overlapLongzoom;
                y[3] = (((double)area.GetValue(Canvas.TopProperty)) + area.Height) * overlapDonguizoom;
            }
            else
            {
                // Same model test as in GetCGIVAMask; it doubles both factors.
                if (Application.Current.Host.InitParams["model"].Contains("5190")
                    || Application.Current.Host.InitParams["model"].Contains("5200"))
                {
                    longzoom = 2*2;
                    donguizoom = 1*2;
                }
                // For flip, corners are assigned in reverse vertical order, so that once Y is
                // reflected below, index 0 is again the top-left.
                if (_3120flip && !_3120mirror)
                {
                    x[3] = ((double)area.GetValue(Canvas.LeftProperty)) * longzoom;
                    y[3] = ((double)area.GetValue(Canvas.TopProperty)) * longzoom;

                    x[2] = (((double)area.GetValue(Canvas.LeftProperty)) + area.Width) * longzoom;
                    y[2] = ((double)area.GetValue(Canvas.TopProperty)) * longzoom;

                    x[1] = (((double)area.GetValue(Canvas.LeftProperty)) + area.Width) * longzoom;
                    y[1] = (((double)area.GetValue(Canvas.TopProperty)) + area.Height) * longzoom;

                    x[0] = ((double)area.GetValue(Canvas.LeftProperty)) * longzoom;
                    y[0] = (((double)area.GetValue(Canvas.TopProperty)) + area.Height) * longzoom;

                    for (int i = 0; i < 4; i++)
                    {
                        // Both branches reduce to 2c - y with c = base.Height * donguizoom, which
                        // equals base.Height * longzoom - y; with a height of 240 and longzoom 2,
                        // y 100 becomes 380.
                        y[i] = (y[i]>=base.Height*donguizoom)?
                            (base.Height * donguizoom)-(y[i] - (base.Height * donguizoom)):
                            (base.Height * donguizoom) + ((base.Height * donguizoom) - y[i]);
                    }
                }
                else if (!_3120flip && _3120mirror)
                {
                    // Mirror swaps left and right before X is reflected, keeping index 0 at the
                    // top-left afterwards.
                    x[1] = ((double)area.GetValue(Canvas.LeftProperty)) * longzoom;
                    y[1] = ((double)area.GetValue(Canvas.TopProperty)) * longzoom;

                    x[0] = (((double)area.GetValue(Canvas.LeftProperty)) + area.Width) * longzoom;
                    y[0] = ((double)area.GetValue(Canvas.TopProperty)) * longzoom;

                    x[3] = (((double)area.GetValue(Canvas.LeftProperty)) + area.Width) * longzoom;
                    y[3] = (((double)area.GetValue(Canvas.TopProperty)) + area.Height) * longzoom;

                    x[2] = ((double)area.GetValue(Canvas.LeftProperty)) * longzoom;
                    y[2] = (((double)area.GetValue(Canvas.TopProperty)) + area.Height) * longzoom;

                    for (int i = 0; i < 4; i++)
                    {
                        // Reflection about base.Width * donguizoom, giving base.Width * longzoom -
                        // x.
                        x[i] = (x[i] >= base.Width * donguizoom) ?
                            (base.Width * donguizoom) - (x[i] - (base.Width * donguizoom)) :
                            (base.Width * donguizoom) + ((base.Width * donguizoom) - x[i]);
                    }
                }
                else if (_3120flip && _3120mirror)
                {
                    // Flip plus mirror assigns each corner to its diagonally opposite index, then
                    // reflects both axes.
                    x[2] = ((double)area.GetValue(Canvas.LeftProperty)) * longzoom;
                    y[2] = ((double)area.GetValue(Canvas.TopProperty)) * longzoom;

                    x[3] = (((double)area.GetValue(Canvas.LeftProperty)) + area.Width) * longzoom;
                    y[3] = ((double)area.GetValue(Canvas.TopProperty)) * longzoom;

                    x[0] = (((double)area.GetValue(Canvas.LeftProperty)) + area.Width) * longzoom;
                    y[0] = (((double)area.GetValue(Canvas.TopProperty)) + area.Height) * longzoom;

                    x[1] = ((double)area.GetValue(Canvas.LeftProperty)) * longzoom;
                    y[1] = (((double)area.GetValue(Canvas.TopProperty)) + area.Height) * longzoom;

                    for (int i = 0; i < 4; i++)
                    {
                        x[i] = (x[i] >= base.Width * donguizoom) ?
                            (base.Width * donguizoom) - (x[i] - (base.Width * donguizoom)) :
                            (base.Width * donguizoom) + ((base.Width * donguizoom) - x[i]);
                    }
                    for (int i = 0; i < 4; i++)
                    {
                        y[i] = (y[i] >= base.Height * donguizoom) ?
                            (base.Height * donguizoom) - (y[i] - (base.Height * donguizoom)) :
                            (base.Height * donguizoom) + ((base.Height * donguizoom) - y[i]);
                    }
                }

                else
                {
                    // No flip or mirror, so the corners are scaled directly.
                    x[0] = ((double)area.GetValue(Canvas.LeftProperty)) * longzoom;
                    y[0] = ((double)area.GetValue(Canvas.TopProperty)) * longzoom;

                    x[1] = (((double)area.GetValue(Canvas.LeftProperty)) + area.Width) * longzoom;
                    y[1] = ((double)area.GetValue(Canvas.TopProperty)) * longzoom;

                    x[2] = (((double)area.GetValue(Canvas.LeftProperty)) + area.Width) * longzoom;
                    y[2] = (((double)area.GetValue(Canvas.TopProperty)) + area.Height) * longzoom;

                    x[3] = ((double)area.GetValue(Canvas.LeftProperty)) * longzoom;
                    y[3] = (((double)area.GetValue(Canvas.TopProperty)) + area.Height) * longzoom;
                }
            }
            // Overlap mode sends two points, top-left and bottom-right, the form
            // GetCGIMaskPolygon_7000 reads as Point0 and Point1.
            if (_megaMode == 2 || _megaMode == 3) // for overlap mode
            {
                xmlstring.Append("<NumPoint>2</NumPoint>");
                xmlstring.Append("<Point>");
                xmlstring.Append("<X>" + x[0] + "</X>");
                xmlstring.Append("<Y>" + y[0] + "</Y>");
                xmlstring.Append("</Point>");
                xmlstring.Append("<Point>");
                xmlstring.Append("<X>" + x[2] + "</X>");
                xmlstring.Append("<Y>" + y[2] + "</Y>");
                xmlstring.Append("</Point>");
                xmlstring.Append("</Add" + _maskMode + "Area>");
                Debug.WriteLine(xmlstring.ToString());
                // The edge adjustment uses the overlap factors, matching the scaling applied
                // above.
                xmlstring.Replace((base.Width * overlapLongzoom).ToString(), (base.Width * overlapLongzoom - 1).ToString());
                xmlstring.Replace((base.Height * overlapDonguizoom).ToString(), (base.Height * overlapDonguizoom - 1).ToString());
            }
            else
            {
                // Otherwise four points are sent, the form GetCGIVAMask reads through Point0 and
                // Point2.
                xmlstring.Append("<NumPoint>4</NumPoint>");
                xmlstring.Append("<Point>");
                xmlstring.Append("<X>" + x[0] + "</X>");
                xmlstring.Append("<Y>" + y[0] + "</Y>");
                xmlstring.Append("</Point>");
                xmlstring.Append("<Point>");
                xmlstring.Append("<X>" + x[1] + "</X>");
                xmlstring.Append("<Y>" + y[1] + "</Y>");
                xmlstring.Append("</Point>");
                xmlstring.Append("<Point>");
                xmlstring.Append("<X>" + x[2] + "</X>");
                xmlstring.Append("<Y>" + y[2] + "</Y>");
                xmlstring.Append("</Point>");
                xmlstring.Append("<Point>");
                xmlstring.Append("<X>" + x[3] + "</X>");
                xmlstring.Append("<Y>" + y[3] + "</Y>");
                xmlstring.Append("</Point>");

                xmlstring.Append("</Add" + _maskMode + "Area>");

                Debug.WriteLine(xmlstring.ToString());
                // Width and height both use longzoom here because Y was scaled by longzoom as
                // well.
                xmlstring.Replace((base.Width * longzoom).ToString(), (base.Width * longzoom - 1).ToString());
                xmlstring.Replace((base.Height * longzoom).ToString(), (base.Height * longzoom - 1).ToString());
            }
            // Same hand-off as SetCGIAddMaskPolygon: store the request, raise _isCGIApplying and
            // call ApplyMaskPolygon.
            _xmldata = xmlstring.ToString();
            _isCGIApplying = true;
            HtmlPage.Window.Invoke("ApplyMaskPolygon", xmlstring.ToString());
        }
    }
}
