/*
 * Converts rule shapes and privacy rectangles on TransformCanvas to and from XML snippets, and
 * lets the hosting page's script call each step through [ScriptableMember] methods. Every method
 * here works on the shared string field _xmldata. The Get methods parse the XML it holds and
 * rebuild canvas shapes, so it must already hold the matching response. The Set methods overwrite
 * it with a newly built body. Incoming coordinates are divided by mode-dependent ratios and
 * shifted by an offset in wide mode, and outgoing ones are multiplied back; area and line loads
 * both adjust the shared _areaCount.
 */
#region Using Directives

using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

using System.Windows.Browser;
using System.Windows.Threading;
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Xml;
#endregion

namespace WebViewer
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Builds a removal request for one mask area and passes it to the page. With areaTag 2 the
        /// text is &lt;RemoveXArea&gt;&lt;Index&gt;2&lt;/Index&gt;&lt;/RemoveXArea&gt;, where X is
        /// the string form of _maskMode.
        /// </summary>
        [ScriptableMember]
        public void SetCGIRemoveMaskPolygon(int areaTag)
        {
            StringBuilder removexmldata = new StringBuilder();
            removexmldata.Append("<Remove" + _maskMode + "Area>");
            removexmldata.Append("<Index>" + areaTag + "</Index>");
            removexmldata.Append("</Remove" + _maskMode + "Area>");
            Debug.WriteLine(removexmldata.ToString());
            // The request is stored in the shared buffer as well as sent, so code that reads
            // _xmldata afterwards sees the request just issued.
            _xmldata = removexmldata.ToString();
            _isCGIApplying = true;
            // Calls the JavaScript function ApplyMaskPolygon on the hosting HTML page through the
            // HTML bridge, with the XML as its only argument.
            HtmlPage.Window.Invoke("ApplyMaskPolygon", removexmldata.ToString());
        }




        /// <summary>
        /// Builds the same _maskMode-tagged removal XML as SetCGIRemoveMaskPolygon and sends it
        /// through the same page function.
        /// </summary>
        [ScriptableMember]
        public void SetCGIRemoveVAMask(int areaTag)
        {
            StringBuilder removexmldata = new StringBuilder();
            removexmldata.Append("<Remove" + _maskMode + "Area>");
            removexmldata.Append("<Index>" + areaTag + "</Index>");
            removexmldata.Append("</Remove" + _maskMode + "Area>");
            Debug.WriteLine(removexmldata.ToString());
            _xmldata = removexmldata.ToString();
            _isCGIApplying = true;
            HtmlPage.Window.Invoke("ApplyMaskPolygon", removexmldata.ToString());
        }

        /// <summary>
        /// Only stores the two flags; the rule XML methods below take their own flip and mirror
        /// arguments instead.
        /// </summary>
        [ScriptableMember]
        public void SetFlipMirror3120(bool flip, bool mirror)
        {
            _3120flip = flip;
            _3120mirror = mirror;
        }

        /// <summary>
        /// Rebuilds the defined-area polygons from the area XML in _xmldata, replacing every
        /// polygon currently shown, then refreshes them through ReDoDefArea.
        /// </summary>
        [ScriptableMember]
        public void GetCGIDefinedArea()
        {
            // ratioX and ratioY divide incoming XML coordinates into canvas units; 4 stays unless
            // the page mode and _megaMode below pick another value.
            double ratioX = 4, ratioY = 4;
            if (_pageMode == PageMode.Live)
            {
                // In Live mode the ratio follows the control's current size: with _megaMode 2 and
                // a Width of 480, ratioX is 1920 / 480 = 4.
                if (_megaMode == 2)
                {
                    ratioX = 1920 / (double)this.Width;
                    ratioY = 1080 / (double)this.Height;
                }
                else if (_megaMode == 3)
                {
                    ratioX = 2048 / (double)this.Width;
                    ratioY = 1536 / (double)this.Height;
                }
                else
                {
                    ratioX = 1280 / (double)this.Width;
                    ratioY = 1024 / (double)this.Height;
                    // This ratioY of 1 does not last in wide Live mode, because the wide Live
                    // block further down replaces it with 720 / Height.
                    if (_iswide && _pageMode == PageMode.Live)
                        ratioY = 1;
                }
            }
            double offset = 0;
            // The two rule-editing modes use fixed ratios rather than the control size.
            if (_megaMode == 2 && (_pageMode == PageMode.IVRule || _pageMode == PageMode.IVandMDRule))
            {
                ratioX = 6;
                ratioY = 4.218750;
            }
            else if (_megaMode == 3 && (_pageMode == PageMode.IVRule || _pageMode == PageMode.IVandMDRule))
            {
                ratioX = 6.4;
                ratioY = 6;
            }

            // This is checked after the _megaMode blocks, so in wide rule modes ratioY is 2.8125
            // whatever _megaMode is, while ratioX keeps its mode value.
            if (_iswide && (_pageMode == PageMode.IVRule || _pageMode == PageMode.IVandMDRule))
            {
                ratioY = 2.8125;
                // offset is subtracted from each incoming Y before dividing: with offset 152 and
                // ratioY 2.8125, a Y of 433 lands at (433 - 152) / 2.8125 ≈ 99.9 on the canvas.
                offset = 152;
            }
            if (_iswide && _pageMode == PageMode.Live)
            {
                ratioY = 720.0 / (double)this.Height;
                offset = 152;
            }
            // Every existing slot is cleared first so the parsed set fully replaces it; a cleared
            // slot stays in the array, marked invalid, until the XML supplies that index again.
            foreach (DefArea each in _defArea)
            {
                if (each != null)
                {
                    // Both the in-progress line and the finished path leave the canvas, so no old
                    // shape stays behind the new DefArea created for the same slot.
                    this.TransformCanvas.Children.Remove(each._tempLine);
                    each._polyline.Initialize();
                    each._pf.Segments.Clear();
                    each._pg.Figures.Clear();
                    this.TransformCanvas.Children.Remove(each._polygonPath);
                    each._polylineCount = 0;
                    each._isValid = false;
                }

            }

            // _areaCount is a total shared with the virtual lines, so only the area share is
            // removed here; it is added back one per parsed area.
            _areaCount -= _defAreaCount;
            _defAreaCount = 0;

            using (XmlReader reader = XmlReader.Create(new StringReader(_xmldata)))
            {
                int maxcount = 0;
                int pointcount = 0;
                int areaIndex = 0;
                int index = 0;
                // The count attribute on IVAreaObject decides whether any areas follow; a missing
                // attribute converts to 0.
                reader.ReadToFollowing("IVAreaObject");
                maxcount = Convert.ToInt32(reader.GetAttribute("count"));
                // Returning here skips the _isDrawingPolygon reset and ReDoDefArea at the end, so
                // the canvas is left with every area cleared.
                if (maxcount == 0)
                    return;
                reader.ReadToFollowing("AreaObject");
                do
                {
                    // The index attribute picks the _defArea slot directly, so it must be a valid
                    // index into that array.
                    areaIndex = Convert.ToInt32(reader.GetAttribute("index"));
                    reader.ReadToFollowing("PointCount");
                    // pointcount is PointCount minus one, so the loop below, which runs while i <=
                    // pointcount, reads exactly PointCount points; a PointCount of 4 gives i = 0
                    // to 3.
                    pointcount = reader.ReadElementContentAsInt() - 1;
                    _defArea[areaIndex] = new DefArea();
                    _defArea[areaIndex].id = areaIndex;
                    // The figure starts open and unfilled; it is closed and filled only after all
                    // its points are added.
                    _defArea[areaIndex]._pf.IsFilled = false;
                    _defArea[areaIndex]._pf.IsClosed = false;
                    _defArea[areaIndex]._polylineCount = pointcount + 1;
                    _defArea[areaIndex]._pg.Figures.Add(_defArea[areaIndex]._pf);
                    _defArea[areaIndex]._polygonPath.Data = _defArea[areaIndex]._pg;
                    _defArea[areaIndex]._polygonPath.Stroke = new SolidColorBrush(Colors.Green);
                    _defArea[areaIndex]._polygonPath.StrokeThickness = 3;
                    this.TransformCanvas.Children.Add(_defArea[areaIndex]._polygonPath);
                    // The four trigger flags are read one after another with ReadToFollowing, so
                    // the XML must list AreaEnter, AreaExit, AreaAppear and AreaDisappear in that
                    // order after PointCount; each accepts true, false, 1 or 0.
                    reader.ReadToFollowing("AreaEnter");
                    _defArea[areaIndex]._defArea_entering = reader.ReadElementContentAsBoolean();
                    reader.ReadToFollowing("AreaExit");
                    _defArea[areaIndex]._defArea_exiting = reader.ReadElementContentAsBoolean();
                    reader.ReadToFollowing("AreaAppear");
                    _defArea[areaIndex]._defArea_appearing = reader.ReadElementContentAsBoolean();
                    reader.ReadToFollowing("AreaDisappear");
                    _defArea[areaIndex]._defArea_disappearing = reader.ReadElementContentAsBoolean();

                    for (int i = 0; i <= pointcount; i++)
                    {
                        reader.ReadToFollowing("Point");
                        Point tempPoint_first = new Point(0, 0);
                        Point tempPoint = new Point(0, 0);
                        // Each point's own index attribute, not the loop counter, chooses the
                        // _polyline slot.
                        index = Convert.ToInt32(reader.GetAttribute("index"));

                        // Point 0 also becomes the figure's StartPoint, and a segment to that same
                        // point is still added, so the figure opens with a zero-length segment.
                        if (index == 0)
                        {
                            _defArea[areaIndex]._polyline[index] = new LineSegment();
                            reader.ReadToFollowing("X");
                            // With ratioX 4, an X of 640 in the XML becomes 160 on the canvas.
                            tempPoint_first.X = reader.ReadElementContentAsDouble() / ratioX;
                            reader.ReadToFollowing("Y");
                            tempPoint_first.Y = (reader.ReadElementContentAsDouble() - offset) / ratioY;
                            _defArea[areaIndex]._pf.StartPoint = tempPoint_first;
                            _defArea[areaIndex]._polyline[index].Point = tempPoint_first;
                            _defArea[areaIndex]._pf.Segments.Add(_defArea[areaIndex]._polyline[index]);
                        }
                        else
                        {
                            _defArea[areaIndex]._polyline[index] = new LineSegment();
                            reader.ReadToFollowing("X");
                            tempPoint.X = reader.ReadElementContentAsDouble() / ratioX;
                            reader.ReadToFollowing("Y");
                            tempPoint.Y = (reader.ReadElementContentAsDouble() - offset) / ratioY;
                            _defArea[areaIndex]._polyline[index].Point = tempPoint;
                            _defArea[areaIndex]._pf.Segments.Add(_defArea[areaIndex]._polyline[index]);
                        }
                    }//end for
                    // Closing the figure joins the last point back to the start, which turns the
                    // outline into a polygon.
                    _defArea[areaIndex]._pf.IsClosed = true;
                    _defArea[areaIndex]._pf.IsFilled = true;
                    // Translucent gray fill, with an alpha of 100 out of 255.
                    _defArea[areaIndex]._polygonPath.Fill = new SolidColorBrush(Color.FromArgb(100, 200, 200, 200));
                    _defArea[areaIndex]._isValid = true;
                    // The path's Tag holds the slot id, which is available to the right-click
                    // handler attached on the next line.
                    _defArea[areaIndex]._polygonPath.Tag = _defArea[areaIndex].id;
                    _defArea[areaIndex]._polygonPath.MouseRightButtonUp += new MouseButtonEventHandler(_polygonPath_MouseRightButtonUp);
                    // Both counters rise together, so _areaCount stays equal to the area share
                    // plus whatever the virtual lines added.
                    _defAreaCount++;
                    _areaCount++;
                }
                while (reader.ReadToFollowing("AreaObject"));
            }
            _isDrawingPolygon = false;
            // Runs once after parsing, so ReDoDefArea sees the whole rebuilt set.
            ReDoDefArea(false, false, false);
        }

        /// <summary>
        /// Writes the valid defined areas into _xmldata as exactly three AreaObject elements with
        /// four Point entries each, mapping canvas points back to XML coordinates and optionally
        /// mirroring or flipping them.
        /// </summary>
        [ScriptableMember]
        public void SetCGIDefinedArea(bool flip, bool mirror)
        {
            StringBuilder data = new StringBuilder();
            int i = 0;
            int index = -1;
            double ratioX = 4, ratioY = 4;
            double offset = 0;
            // ImageWidth and ImageHeight are the axes that mirror and flip reflect across: 640 by
            // 512 by default, 960 by 540 for _megaMode 2 and 1024 by 768 for _megaMode 3.
            int ImageWidth = 640;
            int ImageHeight = 512;
            if (_megaMode == 2)
            {
                ratioX = 6;
                ratioY = 4.218750;
                ImageWidth = 960;
                ImageHeight = 540;
            }
            else if (_megaMode == 3)
            {
                ratioX = 6.4;
                ratioY = 6;
                ImageWidth = 1024;
                ImageHeight = 768;
            }
            // Unlike the _megaMode checks, wide mode applies here only in the two rule page modes,
            // and because it is checked last it overrides the ratioY that _megaMode set.
            if (_iswide && (_pageMode == PageMode.IVRule || _pageMode == PageMode.IVandMDRule))
            {
                ratioY = 2.8125;
                offset = 152;
            }
            // Only slots 0 to 2 are examined; null or invalid slots are skipped without using up
            // an output number.
            for (int j = 0; j < 3; j++)
            {
                if (_defArea[j] != null)
                {
                    if (_defArea[j]._isValid == false)
                        continue;
                    // index numbers the written areas in sequence and i counts them, so valid
                    // slots 0 and 2 come out as AreaObject0 and AreaObject1.
                    index += 1;
                    i++;
                }
                else if (_defArea[j] == null)
                    continue;

                data.Append("<AreaObject" + index + ">");
                data.Append("<Type>2</Type>");
                // PointCount is the stored count, but exactly four Point elements always follow;
                // points past the count are written as invalid zeros.
                data.Append("<PointCount>" + _defArea[j]._polylineCount + "</PointCount>");
                // Convert.ToInt32 turns each trigger flag into 1 or 0.
                data.Append("<AreaEnter>" + Convert.ToInt32(_defArea[j]._defArea_entering) + "</AreaEnter>");
                data.Append("<AreaExit>" + Convert.ToInt32(_defArea[j]._defArea_exiting) + "</AreaExit>");
                data.Append("<AreaAppear>" + Convert.ToInt32(_defArea[j]._defArea_appearing) + "</AreaAppear>");
                data.Append("<AreaDisappear>" + Convert.ToInt32(_defArea[j]._defArea_disappearing) + "</AreaDisappear>");
                for (int k = 0; k < 4; k++)
                {
                    double posX = 0;
                    double posY = 0;
                        
                    if (k < _defArea[j]._polylineCount)
                    {
                        // Canvas coordinates are multiplied back by the ratios and shifted by
                        // offset, which reverses the division done in GetCGIDefinedArea.
                        posX = _defArea[j]._polyline[k].Point.X * ratioX;
                        posY = _defArea[j]._polyline[k].Point.Y * ratioY + offset;
                        // Both branches give 2 * ImageWidth - posX, a reflection across
                        // ImageWidth: with ImageWidth 640, a posX of 200 becomes 1080 and 1000
                        // becomes 280.
                        if (mirror)
                        {
                            if(posX >= ImageWidth)
                                posX = ImageWidth - (posX - ImageWidth);
                            else
                                posX = ImageWidth + (ImageWidth - posX);
                        }
                        // Flip reflects Y across ImageHeight the same way, as 2 * ImageHeight -
                        // posY.
                        if (flip)
                        {
                            if(posY >= ImageHeight)
                                posY = ImageHeight - (posY - ImageHeight);
                            else
                                posY = ImageHeight + (ImageHeight - posY);
                        }
                    }
                    // Outside _megaMode 2 and 3, X is clamped to at most 1279 and Y to between 32
                    // and 992. Unused points go through the clamp too, but zeros are written for
                    // them instead.
                    if (_megaMode != 2 && _megaMode != 3)
                    {
                        if (posX >= 1280)
                            posX = 1279;
                        // The test is posY >= 993, so 992.5 becomes 992 while 992 itself is kept.
                        if (posY >= (1024 - 31))
                            posY = (1024 - 32);
                        if (posY < 32)
                            posY = 32;
                    }
                    data.Append("<Point" + (k) + ">");
                    data.Append("<Valid>");
                    if (k < _defArea[j]._polylineCount)
                        data.Append((1));
                    else
                        data.Append((0));
                    data.Append("</Valid>");
                    data.Append("<PosX>");
                    // posX is appended as a double, so fractional values keep their decimals in
                    // the XML.
                    if (k < _defArea[j]._polylineCount)
                        data.Append(posX);
                    else
                        data.Append(0);
                    data.Append("</PosX>");
                    data.Append("<PosY>");
                    if (k < _defArea[j]._polylineCount)
                        data.Append(posY);
                    else
                        data.Append(0);
                    data.Append("</PosY>");
                    data.Append("</Point" + (k) + ">");
                }
                data.Append("</AreaObject" + index + ">");
            }
            // Pads the output with placeholder areas so there are always three AreaObject
            // elements; with two areas written, one placeholder named AreaObject2 follows.
            int written = i;
            int remain = 3 - written;
            for (i = 0; i < remain; i++)
            {
                data.Append("<AreaObject" + (i + written) + ">");
                // Placeholders use Type 0 and all-zero counts, flags and points, where real areas
                // use Type 2.
                data.Append("<Type>0</Type>");
                data.Append("<PointCount>" + (0) + "</PointCount>");
                data.Append("<AreaEnter>" + (0) + "</AreaEnter>");
                data.Append("<AreaExit>" + (0) + "</AreaExit>");
                data.Append("<AreaAppear>" + (0) + "</AreaAppear>");
                data.Append("<AreaDisappear>" + (0) + "</AreaDisappear>");
                for (int k = 0; k < 4; k++)
                {
                    data.Append("<Point" + (k) + ">");
                    data.Append("<Valid>");
                    data.Append((0));
                    data.Append("</Valid>");
                    data.Append("<PosX>");
                    data.Append(0);
                    data.Append("</PosX>");
                    data.Append("<PosY>");
                    data.Append(0);
                    data.Append("</PosY>");
                    data.Append("</Point" + (k) + ">");

                }
                data.Append("</AreaObject" + (i + written) + ">");
            }
            _xmldata = data.ToString();
        }

        /// <summary>
        /// Rebuilds the virtual lines from the line XML in _xmldata the same way areas are rebuilt,
        /// and also restores each line's direction rule and arrows; mirror changes only how the
        /// arrows are drawn.
        /// </summary>
        [ScriptableMember]
        public void GetCGIVirtualLine(bool mirror)
        {
            // The ratio and offset choice repeats GetCGIDefinedArea step for step, so lines and
            // areas map XML coordinates the same way.
            double ratioX = 4, ratioY = 4;
            if (_pageMode == PageMode.Live)
            {
                if (_megaMode == 2)
                {
                    ratioX = 1920 / (double)this.Width;
                    ratioY = 1080 / (double)this.Height;
                }
                else if (_megaMode == 3)
                {
                    ratioX = 2048 / (double)this.Width;
                    ratioY = 1536 / (double)this.Height;
                }
                else
                {
                    ratioX = 1280 / (double)this.Width;
                    ratioY = 1024 / (double)this.Height;
                    if (_iswide && _pageMode == PageMode.Live)
                        ratioY = 1;
                }
                
            }
            double offset = 0;
            if (_megaMode == 2 && (_pageMode == PageMode.IVRule || _pageMode == PageMode.IVandMDRule))
            {
                ratioX = 6;
                ratioY = 4.218750;
            }
            else if (_megaMode == 3 && (_pageMode == PageMode.IVRule || _pageMode == PageMode.IVandMDRule))
            {
                ratioX = 6.4;
                ratioY = 6;
            }
            if (_iswide && (_pageMode == PageMode.IVRule || _pageMode == PageMode.IVandMDRule))
            {
                ratioY = 2.8125;
                offset = 152;
            }
            if (_iswide && _pageMode == PageMode.Live)
            {
                ratioY = 720.0 / (double)this.Height;
                offset = 152;
            }

            // Clearing also removes each line's two arrow shapes, entries 0 and 1 of _ObjectArrow.
            foreach (VLine each in _vLine)
            {
                if (each != null)
                {
                    this.TransformCanvas.Children.Remove(each._tempLine2);
                    each._polyline2.Initialize();
                    each._pf2.Segments.Clear();
                    each._pg2.Figures.Clear();
                    this.TransformCanvas.Children.Remove(each._polygonPath2);
                    each._polylineCount2 = 0;
                    each._isValid = false;
                    for (int i = 0; i < 2; i++)
                        this.TransformCanvas.Children.Remove(each._ObjectArrow[i]);
                    each._ArrowCount = 0;
                }

            }

            // As in the area load, only the line share of the shared _areaCount is removed here.
            _areaCount -= _vlineCount;
            _vlineCount = 0;

            using (XmlReader reader = XmlReader.Create(new StringReader(_xmldata)))
            {

                int maxcount = 0;
                int pointcount = 0;
                int lineIndex = 0;
                int index = 0;

                reader.ReadToFollowing("IVLineObject");
                maxcount = Convert.ToInt32(reader.GetAttribute("count"));
                // With a count of zero the method returns before _ismirror, _isDrawingVLine and
                // ReDoVLine are updated, so every line stays cleared.
                if (maxcount == 0)
                    return;
                reader.ReadToFollowing("LineObject");
                do
                {

                    lineIndex = Convert.ToInt32(reader.GetAttribute("index"));
                    reader.ReadToFollowing("PointCount");
                    // As with areas, the loop below reads PointCount points, each placed by its
                    // own index attribute.
                    pointcount = reader.ReadElementContentAsInt() - 1;
                    _vLine[lineIndex] = new VLine();
                    _vLine[lineIndex].id = lineIndex;
                    _vLine[lineIndex]._pf2.IsFilled = false;
                    _vLine[lineIndex]._pf2.IsClosed = false;
                    _vLine[lineIndex]._polylineCount2 = pointcount + 1;
                    _vLine[lineIndex]._pg2.Figures.Add(_vLine[lineIndex]._pf2);
                    _vLine[lineIndex]._polygonPath2.Data = _vLine[lineIndex]._pg2;
                    _vLine[lineIndex]._polygonPath2.Stroke = new SolidColorBrush(Colors.Green);
                    _vLine[lineIndex]._polygonPath2.StrokeThickness = 3;
                    this.TransformCanvas.Children.Add(_vLine[lineIndex]._polygonPath2);
                    reader.ReadToFollowing("LineRule"); // get rule options
                    // LineRule 1 sets _vl_rt, 0 sets _vl_lt and 2 sets both; any other value sets
                    // neither flag here.
                    int k = reader.ReadElementContentAsInt();
                    if (k == 1)
                        _vLine[lineIndex]._vl_rt = true;
                    else if (k == 0)
                        _vLine[lineIndex]._vl_lt = true;
                    else if (k == 2)
                    {
                        _vLine[lineIndex]._vl_rt = true;
                        _vLine[lineIndex]._vl_lt = true;
                    }
                    for (int i = 0; i <= pointcount; i++)
                    {
                        reader.ReadToFollowing("Point");
                        Point tempPoint_first = new Point(0, 0);
                        Point tempPoint = new Point(0, 0);
                        index = Convert.ToInt32(reader.GetAttribute("index"));

                        if (index == 0)
                        {
                            _vLine[lineIndex]._polyline2[index] = new LineSegment();
                            reader.ReadToFollowing("X");
                            tempPoint_first.X = reader.ReadElementContentAsDouble() / ratioX;
                            reader.ReadToFollowing("Y");
                            tempPoint_first.Y = (reader.ReadElementContentAsDouble() - offset) / ratioY;
                            _vLine[lineIndex]._pf2.StartPoint = tempPoint_first;
                            _vLine[lineIndex]._polyline2[index].Point = tempPoint_first;
                            _vLine[lineIndex]._pf2.Segments.Add(_vLine[lineIndex]._polyline2[index]);
                        }
                        else
                        {
                            _vLine[lineIndex]._polyline2[index] = new LineSegment();
                            reader.ReadToFollowing("X");
                            tempPoint.X = reader.ReadElementContentAsDouble() / ratioX;
                            reader.ReadToFollowing("Y");
                            tempPoint.Y = (reader.ReadElementContentAsDouble() - offset) / ratioY;
                            _vLine[lineIndex]._polyline2[index].Point = tempPoint;
                            _vLine[lineIndex]._pf2.Segments.Add(_vLine[lineIndex]._polyline2[index]);
                        }
                    }//end for
                    // The arrow step needs at least two points, because it compares the Y of
                    // points 0 and 1. Which rule flag goes first to ReDrawArrow depends on which
                    // point has the larger Y, and the order is swapped again when mirror is true.
                    if (mirror)
                    {
                        if (_vLine[lineIndex]._polyline2[0].Point.Y > _vLine[lineIndex]._polyline2[1].Point.Y)
                            ReDrawArrow(_vLine[lineIndex]._vl_rt, _vLine[lineIndex]._vl_lt, lineIndex);
                        else
                            ReDrawArrow(_vLine[lineIndex]._vl_lt, _vLine[lineIndex]._vl_rt, lineIndex);
                    }
                    else
                    {
                        // Without mirror, point 0 at Y 120 and point 1 at Y 40 call
                        // ReDrawArrow(_vl_lt, _vl_rt, ...); with mirror the same points call
                        // ReDrawArrow(_vl_rt, _vl_lt, ...).
                        if (_vLine[lineIndex]._polyline2[0].Point.Y > _vLine[lineIndex]._polyline2[1].Point.Y)
                            ReDrawArrow(_vLine[lineIndex]._vl_lt, _vLine[lineIndex]._vl_rt, lineIndex);
                        else
                            ReDrawArrow(_vLine[lineIndex]._vl_rt, _vLine[lineIndex]._vl_lt, lineIndex);
                    }
                    _vLine[lineIndex]._isValid = true;
                    // As with areas, the Tag holds the slot id for the right-click handler
                    // attached next.
                    _vLine[lineIndex]._polygonPath2.Tag = _vLine[lineIndex].id;
                    _vLine[lineIndex]._polygonPath2.MouseRightButtonUp += new MouseButtonEventHandler(_polygonPath2_MouseRightButtonUp);
                    _vlineCount++;
                    _areaCount++;
                }
                while (reader.ReadToFollowing("LineObject"));
            }
            // Stores the mirror setting used for this load.
            _ismirror = mirror;
            _isDrawingVLine = false;
            ReDoVLine(false, false);
                
        }
        /// <summary>
        /// Writes the valid virtual lines into _xmldata as LineObject elements with two Point
        /// entries each, mapping canvas points back to XML coordinates.
        /// </summary>
        [ScriptableMember]
        public void SetCGIVirtualLine(bool flip, bool mirror)
        {
            StringBuilder data = new StringBuilder();
            int index = -1;
            double offset = 0;
            double ratioX = 4, ratioY = 4;
            int ImageWidth = 640;
            int ImageHeight = 512;
            // Here the wide check comes before _megaMode, so with _megaMode 2 or 3 the mode's
            // ratioY wins while offset stays 152; this check also applies in every page mode.
            if (_iswide)
            {
                ratioY = 2.8125;
                offset = 152;
            }
            if (_megaMode == 2)
            {
                ratioX = 6;
                ratioY = 4.218750;
                ImageWidth = 960;
                ImageHeight = 540;
            }
            else if (_megaMode == 3)
            {
                ratioX = 6.4;
                ratioY = 6;
                ImageWidth = 1024;
                ImageHeight = 768;
            }
            // No placeholders follow, so only valid lines appear, numbered from LineObject0
            // upward.
            for (int i = 0; i < 3; i++)
            {
                if (_vLine[i] != null)
                {
                    if (_vLine[i]._isValid == false)
                        continue;
                    index += 1;
                }
                else if (_vLine[i] == null)
                    continue;

                // Reverses the mapping in GetCGIVirtualLine: both flags give 2, right only gives
                // 1, and left only or neither gives 0.
                int rule;
                if (_vLine[i]._vl_rt == true && _vLine[i]._vl_lt == true)
                    rule = 2;
                else if (_vLine[i]._vl_rt == true) //right
                    rule = 1;
                else if (_vLine[i]._vl_lt == true) //left
                    rule = 0;
                else
                    rule = 0;
                data.Append("<LineObject" + index + ">");
                data.Append("<Type>1</Type>");
                data.Append("<PointCount>" + _vLine[i]._polylineCount2 + "</PointCount>");
                data.Append("<LineRule>" + rule + "</LineRule>");
                // Exactly two points are written, whatever PointCount says.
                for (int k = 0; k < 2; k++)
                {
                    double posX = 0;
                    double posY = 0;

                    if (k < _vLine[i]._polylineCount2)
                    {
                        // Uses the same scaling, mirror and flip reflection as the defined-area
                        // output.
                        posX = _vLine[i]._polyline2[k].Point.X * ratioX;
                        posY = _vLine[i]._polyline2[k].Point.Y * ratioY + offset;
                        if (mirror)
                        {
                            if (posX >= ImageWidth)
                                posX = ImageWidth - (posX - ImageWidth);
                            else
                                posX = ImageWidth + (ImageWidth - posX);
                        }
                        if (flip)
                        {
                            if (posY >= ImageHeight)
                                posY = ImageHeight - (posY - ImageHeight);
                            else
                                posY = ImageHeight + (ImageHeight - posY);
                        }
                    }
                    // Uses the same clamping as the defined-area output.
                    if (_megaMode != 2 && _megaMode != 3)
                    {
                        if (posX >= 1280)
                            posX = 1279;
                        if (posY >= (1024 - 31))
                            posY = (1024 - 32);
                        if (posY < 32)
                            posY = 32;
                    }
                    data.Append("<Point" + (k) + ">");
                    data.Append("<Valid>");
                    if (k < _vLine[i]._polylineCount2)
                        data.Append((1));
                    else
                        data.Append((0));
                    data.Append("</Valid>");
                    data.Append("<PosX>");
                    // Unlike the area output, coordinates are truncated to int, so 533.9 is
                    // written as 533.
                    if (k < _vLine[i]._polylineCount2)
                        data.Append((int)posX);
                    else
                        data.Append((0));
                    data.Append("</PosX>");
                    data.Append("<PosY>");
                    if (k < _vLine[i]._polylineCount2)
                        data.Append((int)posY);
                    else
                        data.Append((0));
                    data.Append("</PosY>");
                    data.Append("</Point" + (k) + ">");
                }
              
                data.Append("</LineObject" + index + ">");
            }
            _xmldata = data.ToString();
        }

        /// <summary>
        /// Returns the count left by the last GetCGIVirtualLine; a load with count 0 leaves it at 0
        /// because clearing happens before that check.
        /// </summary>
        [ScriptableMember]
        public int GetVirtualLineCount()
        {
            return _vlineCount;
        }

        /// <summary>
        /// Reads the three full-screen triggers from _xmldata in the order FullAppear,
        /// FullDisappear, FullSceneChange.
        /// </summary>
        [ScriptableMember]
        public void GetCGIEntArea()
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(_xmldata)))
            {
                reader.ReadToFollowing("FullScreen");
                reader.ReadToFollowing("FullAppear");
                _entArea_appearing = reader.ReadElementContentAsBoolean();
                reader.ReadToFollowing("FullDisappear");
                _entArea_disappearing = reader.ReadElementContentAsBoolean();
                reader.ReadToFollowing("FullSceneChange");
                _entArea_scenechange = reader.ReadElementContentAsBoolean();
            }
            // Sets _isEntAreaEnabled when any trigger is on; when all three are off, the flag
            // keeps its earlier value.
            if (_entArea_appearing || _entArea_disappearing || _entArea_scenechange)
                _isEntAreaEnabled = true;
        }

        /// <summary>
        /// Writes the three full-screen triggers as 1 or 0 inside a FullScreen element, one tag per
        /// line, in the form GetCGIEntArea reads back.
        /// </summary>
        [ScriptableMember]
        public void SetCGIEntArea()
        {
            StringBuilder data = new StringBuilder();
            data.AppendLine("<FullScreen>");
            data.Append("<FullAppear>");
            data.Append(Convert.ToInt32(_entArea_appearing));
            data.AppendLine("</FullAppear>");
            data.Append("<FullDisappear>");
            data.Append(Convert.ToInt32(_entArea_disappearing));
            data.AppendLine("</FullDisappear>");
            data.Append("<FullSceneChange>");
            data.Append(Convert.ToInt32(_entArea_scenechange));
            data.AppendLine("</FullSceneChange>");
            data.AppendLine("</FullScreen>");
            _xmldata = data.ToString();
        }

        /// <summary>
        /// Replaces the privacy rectangles with those described in _xmldata, converting each mask's
        /// edge coordinates into a canvas position and size.
        /// </summary>
        [ScriptableMember]
        public void GetCGIPrivacyZone()
        {
            int count = 0;
            int index = 0;
            int i;
            // Takes the first 16 rectangle slots off the canvas before reloading.
            for (i = 0; i < 16; i++)
                this.TransformCanvas.Children.Remove(_privacyRect[i]);
            _rectcount = 0;
            double offset = 0;
            double widthRatio = 4, heightRatio = 4;
            // Wide mode sets heightRatio and offset first; a _megaMode of 2 or 3 then overrides
            // heightRatio, while offset stays 152.
            if (_iswide)
            {
                heightRatio = 2.8125;
                offset = 152;
            }

            if (_megaMode == 2)
            {
                widthRatio = 6;
                heightRatio = 4.218750;
            }
            else if (_megaMode == 3)
            {
                widthRatio = 6.4;
                heightRatio = 6;
            }
            using (XmlReader reader = XmlReader.Create(new StringReader(_xmldata)))
            {
                // Reads the first node, then seeks GetPrivacyMask, whose count attribute decides
                // whether any masks follow.
                reader.Read();
                reader.ReadToFollowing("GetPrivacyMask");
                count = Convert.ToInt32(reader.GetAttribute("count"));
                // Returns with _rectcount already reset to 0, so no rectangles are left shown.
                if (count == 0)
                    return;
                reader.ReadToFollowing("PrivacyMask");
                do
                {
                    // Rectangles fill _privacyRect in reading order from slot 0, whatever
                    // numbering the XML uses.
                    index = _rectcount;
                    _privacyRect[index] = new Rectangle();
                    reader.ReadToFollowing("AreaLeft");
                    // The left edge divided by widthRatio gives Canvas.Left; with a ratio of 4, an
                    // AreaLeft of 400 places the rectangle at 100.
                    Canvas.SetLeft(_privacyRect[index], (reader.ReadElementContentAsInt()) / widthRatio);
                    reader.ReadToFollowing("AreaTop");
                    Canvas.SetTop(_privacyRect[index], (reader.ReadElementContentAsInt() - offset) / heightRatio);
                    reader.ReadToFollowing("AreaRight");
                    // Width is the right edge in canvas units minus the Left just set, so AreaLeft
                    // 400 and AreaRight 800 give a width of 100; this depends on Left being set
                    // first.
                    _privacyRect[index].Width = (reader.ReadElementContentAsInt()) / widthRatio - (double)_privacyRect[index].GetValue(Canvas.LeftProperty);
                    reader.ReadToFollowing("AreaBottom");
                    // Height works the same way with the offset-adjusted edges: in wide mode with
                    // ratio 2.8125, AreaTop 152 and AreaBottom 433 give a Top of 0 and a Height of
                    // about 99.9.
                    _privacyRect[index].Height = (reader.ReadElementContentAsInt() - offset) / heightRatio - (double)_privacyRect[index].GetValue(Canvas.TopProperty);
                    reader.ReadToFollowing("Color");
                    // Each mask's Color overwrites _privacyColor, so after the loop it holds the
                    // last mask's value; ChangePrivacyColor is called with the current value once
                    // per mask.
                    _privacyColor = reader.ReadElementContentAsInt();
                    ChangePrivacyColor(_privacyColor);
                    this.TransformCanvas.Children.Add(_privacyRect[_rectcount]);
                    _rectcount++;
                }
                while (reader.ReadToFollowing("PrivacyMask"));
            }
        }

        /// <summary>
        /// Writes a Count element and one block of Left, Top, Right and Bottom per rectangle,
        /// multiplying canvas values back by the ratios.
        /// </summary>
        [ScriptableMember]
        public void SetCGIPrivacyZone()
        {
            StringBuilder data = new StringBuilder();
            // _rectcount sets both the Count value and how many blocks follow.
            data.Append("<Count>" + _rectcount + "</Count>");
            double offset = 0;
            double ratioX = 4, ratioY = 4;
            if (_iswide)
            {
                ratioY = 2.8125;
                offset = 152;
            }
            if (_megaMode == 2)
            {
                ratioX = 6;
                ratioY = 4.218750;
            }
            else if (_megaMode == 3)
            {
                ratioX = 6.4;
                ratioY = 6;
            }

            for (int i = 0; i < _rectcount; i++)
            {
                data.AppendLine("<PrivacyMask" + i + ">");
                data.Append("<Left>");
                // Left is Canvas.Left times ratioX, truncated to int; a Left of 100 with ratio 4
                // gives 400.
                if (i < _rectcount)
                    data.Append(((int)((double)_privacyRect[i].GetValue(Canvas.LeftProperty) * ratioX)));
                else
                    data.Append(0);
                data.AppendLine("</Left>");
                // Top is truncated before offset is added, and because offset is a double, the sum
                // is appended as a double.
                data.Append("<Top>");
                if (i < _rectcount)
                    data.Append(((int)((double)_privacyRect[i].GetValue(Canvas.TopProperty) * ratioY) + offset));
                else
                    data.Append(0);
                data.AppendLine("</Top>");
                data.Append("<Right>");
                if (i < _rectcount)
                {
                    // Right is rebuilt from Left plus Width, so a rectangle at 100 with width 100
                    // writes 800, the value GetCGIPrivacyZone read in.
                    double tmp = ((double)_privacyRect[i].GetValue(Canvas.LeftProperty) + (double)_privacyRect[i].Width) * ratioX;
                    data.Append(((int)tmp));
                }
                else data.Append(0);
                data.AppendLine("</Right>");
                data.Append("<Bottom>");
                if (i < _rectcount)
                {
                    // Bottom adds offset after scaling and then truncates the whole sum, where Top
                    // truncates before adding offset.
                    double tmp = ((double)_privacyRect[i].GetValue(Canvas.TopProperty) + (double)_privacyRect[i].Height) * ratioY + offset;
                    data.Append(((int)tmp));
                }
                else data.Append(0);
                data.AppendLine("</Bottom>");
                data.AppendLine("</PrivacyMask" + i + ">");
            }
            _xmldata = data.ToString();
        }
    }
}
