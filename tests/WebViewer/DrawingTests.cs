/*
 * Drives the WebViewer plug-in through a HostSession the way a set-up page would. The private Page
 * class sets the picture size and mode, hands camera CGI answers to the plug-in as XML through
 * XMLData, and simulates presses, drags, clicks, typing and right-clicks on named elements. It
 * then reads back the canvas, single elements and the XML the plug-in produces. Each test opens a
 * fresh Page in one mode, loads or draws shapes, and checks both what lies at given picture points
 * and the CGI XML sent back in camera units. The scale between picture and camera differs by mode,
 * as the worked numbers in each test show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Tests.WebViewer
{
    // The WebViewer's drawing jobs as the camera's set-up pages drive them (no camera: the page hands the plug-in the
    // camera's CGI answers as XML and takes back what the user drew). The picture is 320 x 256, a quarter of 1280 x 1024.
    [Collection("Host")]
    public class DrawingTests
    {
        /// <summary>
        /// Owns one host session for one test; every command passes through Run, so any host line
        /// starting with "Error" fails the test at the command that caused it.
        /// </summary>
        sealed class Page : IDisposable
        {
            readonly HostSession _host = new HostSession("WebViewer", "http://127.0.0.1/", "model=SNP-3120", "currentUserLevel=0", "userRightCtrl=0");

            public Page(string mode)
            {
                Run("call ViewerControl.SetResolution 320 256", "call ViewerControl.SetMode " + mode);
            }

            public List<string> Run(params string[] commands)
            {
                List<string> lines = _host.Run(commands);
                Assert.DoesNotContain(lines, l => l.StartsWith("Error"));
                return lines;
            }

            /// <summary>
            /// Joins the output lines with newlines, so a call that prints one line, such as
            /// GetVirtualLineCount's "= 1", compares as a plain string.
            /// </summary>
            public string Call(string call) { return string.Join("\n", Run("call ViewerControl." + call)); }

            // the camera's answer (one element a line, as it comes) put in XMLData, then the page's call that reads it
            public void Load(string call, string xml)
            {
                // Quote turns each newline into a \n escape, so the whole XML stays one command
                // argument.
                Run("set ViewerControl.XMLData " + Quote(xml.Replace("><", ">\n<")));
                Call(call);
            }

            // the XML the page's call leaves in XMLData, on one line
            public string Xml(string call)
            {
                Call(call);
                return _host.Value("get ViewerControl.XMLData").Replace("\n", "");
            }

            public void Drag(int x0, int y0, int x1, int y1)
            {
                // A drag is a press at the start, one move and a release at the end; the shape
                // spans the two corners, e.g. 200,160 to 260,220 is a 60 x 60 box.
                Run("press TransformCanvas " + x0 + " " + y0, "move TransformCanvas " + x1 + " " + y1, "release TransformCanvas " + x1 + " " + y1);
            }

            public List<string> Clicks(params int[] xy)
            {
                List<string> lines = new List<string>();
                // Each pair of numbers is one press; the lines of all presses are returned so a
                // test can find a window that opens on the last point.
                for (int i = 0; i < xy.Length; i += 2) lines.AddRange(Run("press TransformCanvas " + xy[i] + " " + xy[i + 1]));
                return lines;
            }

            // what lies on the picture at x, y (the topmost shape there, else the video)
            public string At(int x, int y) { return Run("show TransformCanvas " + x + " " + y).Single(); }

            public string Show(string name) { return Run("show " + name).Single(); }

            /// <summary>
            /// Backslashes are doubled first, so the backslashes added for quotes and newlines are
            /// not doubled again.
            /// </summary>
            public static string Quote(string s) { return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\""; }

            public void Dispose() { _host.Dispose(); }
        }

        [Fact]
        public void SetModeTakesEveryModeOfThePages()
        {
            string[] live = { "Monitoring", "Playback", "PTZ" };
            string[] drawing = { "PrivacyZone", "BLCMask", "IVRules", "PrivacyPolygon", "VAMask", "Privacy_5190", "Privacy_7000", "ImageArea", "ROIArea", "IVandMDRule" };
            using (Page p = new Page("Monitoring"))
            {
                // The canvas children in Monitoring are the reference that no mode but IVandMDRule
                // may change.
                string children = p.Show("TransformCanvas");
                foreach (string mode in live.Concat(drawing))
                {
                    // The button is made visible before each switch, so a collapsed button shows
                    // SetMode itself hid it.
                    p.Call("SetFullScreenButtonVisible 1");
                    p.Call("SetMode " + mode);
                    Assert.Contains(live.Contains(mode) ? "Visibility=Visible" : "Visibility=Collapsed", p.Show("FullScreenBtn"));
                    // IVandMDRule adds its object-size bands, so its canvas differs; because it is
                    // last in the loop, the check after the loop still finds a band.
                    if (mode != "IVandMDRule")
                        Assert.Equal(children, p.Show("TransformCanvas"));
                }
                Assert.Contains("Fill=#FFFF0000 Left=0 Top=249", p.At(5, 252));   // IVandMDRule's object-size bands
            }
        }

        [Fact]
        public void PrivacyZonesLoadedAndDrawnGoBackAsCgiXml()
        {
            using (Page p = new Page("PrivacyZone"))
            {
                // Privacy masks are a quarter size on the picture: slot 3 at 400,400 to 600,480
                // shows at 100,100 to 150,120, a 50 x 20 box.
                p.Call("DoPrivacyZone");
                p.Load("GetCGIPrivacyZone", "<?xml version=\"1.0\"?><GetPrivacyMask count=\"2\">"
                    + "<PrivacyMask index=\"0\"><AreaLeft>40</AreaLeft><AreaTop>40</AreaTop><AreaRight>200</AreaRight><AreaBottom>200</AreaBottom><Color>1</Color></PrivacyMask>"
                    + "<PrivacyMask index=\"3\"><AreaLeft>400</AreaLeft><AreaTop>400</AreaTop><AreaRight>600</AreaRight><AreaBottom>480</AreaBottom><Color>1</Color></PrivacyMask>"
                    + "</GetPrivacyMask>");
                Assert.Contains("Width=50 Height=20 Fill=#FFFF0000", p.At(120, 110));   // the mask in slot 3 is shown, red
                // The drag is saved at four times its picture coordinates, 200,160 to 260,220
                // becoming 800,640 to 1040,880, after the loaded slots 0 and 3, which are
                // renumbered 0 and 1.
                p.Drag(200, 160, 260, 220);
                p.Call("ChangePrivacyColor 2");
                Assert.Contains("Width=60 Height=60 Fill=#FF0000FF", p.At(230, 200));
                Assert.Equal("<Count>3</Count><PrivacyMask0><Left>40</Left><Top>40</Top><Right>200</Right><Bottom>200</Bottom></PrivacyMask0>"
                    + "<PrivacyMask1><Left>400</Left><Top>400</Top><Right>600</Right><Bottom>480</Bottom></PrivacyMask1>"
                    + "<PrivacyMask2><Left>800</Left><Top>640</Top><Right>1040</Right><Bottom>880</Bottom></PrivacyMask2>", p.Xml("SetCGIPrivacyZone"));
                // Flip and Mirror on 1280 x 1024: mask 0's top 40 and bottom 200 become
                // 1024-200=824 and 1024-40=984, and its left and right become 1280-200=1080 and
                // 1280-40=1240.
                p.Call("DoPrivacyTransform Flip");
                p.Call("DoPrivacyTransform Mirror");
                Assert.StartsWith("<Count>3</Count><PrivacyMask0><Left>1080</Left><Top>824</Top><Right>1240</Right><Bottom>984</Bottom>", p.Xml("SetCGIPrivacyZone"));
            }
        }

        [Fact]
        public void MaskPolygonIsNamedAndSentToThePageAndRemovedByIndex()
        {
            using (Page p = new Page("PrivacyPolygon"))
            {
                p.Call("DoMaskPolygon");
                // The polygon is complete on the fourth point, which opens the naming window.
                Assert.Contains("ChildWindow: MaskPolygonWindow shown", p.Clicks(40, 40, 200, 40, 200, 160, 40, 160));
                p.Run("type NameTextBox Window");
                // Points go out in click order at twice the picture coordinates (200,160 gives
                // 400,320), along with the typed name.
                Assert.Contains("Invoke: ApplyMaskPolygon(<AddPrivacyArea><Name>Window</Name><NumPoint>4</NumPoint><Point><X>80</X><Y>80</Y></Point>"
                    + "<Point><X>400</X><Y>80</Y></Point><Point><X>400</X><Y>320</Y></Point><Point><X>80</X><Y>320</Y></Point></AddPrivacyArea>)", p.Run("click OKButton"));
                Assert.StartsWith("Path", p.At(100, 100));
                // the page reloads the camera's masks: the drawn one gives way to them (the camera shows them itself)
                p.Call("GetCGIMaskPolygon " + Page.Quote("<GetAllPrivacyAreaResponse>\n<PrivacyArea0>\n<Index>7</Index>\n<NumPoint>4</NumPoint>\n"
                    + "<Point0>\n<X>80</X>\n<Y>80</Y>\n</Point0>\n<Point1>\n<X>400</X>\n<Y>80</Y>\n</Point1>\n<Point2>\n<X>400</X>\n<Y>320</Y>\n</Point2>\n"
                    + "<Point3>\n<X>80</X>\n<Y>320</Y>\n</Point3>\n</PrivacyArea0>\n</GetAllPrivacyAreaResponse>"));
                Assert.StartsWith("MediaElement", p.At(100, 100));
                // Removal sends the camera's index 7 from the reloaded answer, not a canvas
                // position.
                Assert.Contains("Invoke: ApplyMaskPolygon(<RemovePrivacyArea><Index>7</Index></RemovePrivacyArea>)", p.Call("SetCGIRemoveMaskPolygon 7"));
            }
        }

        [Fact]
        public void VaMaskIsDrawnNamedShownAndRemovedByRightClick()
        {
            using (Page p = new Page("VAMask"))
            {
                // the page applies what it is given and answers with the camera's masks
                p.Run("function ApplyMaskPolygon call ViewerControl.GetCGIVAMask " + Page.Quote("<GetAllVAMaskAreaResponse>\n<VAMaskArea0>\n<Index>5</Index>\n"
                    + "<NumPoint>4</NumPoint>\n<Point0>\n<X>80</X>\n<Y>80</Y>\n</Point0>\n<Point1>\n<X>200</X>\n<Y>80</Y>\n</Point1>\n"
                    + "<Point2>\n<X>200</X>\n<Y>160</Y>\n</Point2>\n<Point3>\n<X>80</X>\n<Y>160</Y>\n</Point3>\n</VAMaskArea0>\n</GetAllVAMaskAreaResponse>"));
                // In VAMask mode DoPrivacyZone draws a rectangle, sent as its four corners
                // clockwise from the top-left at twice the picture coordinates: 40,40 to 100,80
                // gives 80,80 to 200,160.
                p.Call("DoPrivacyZone");
                p.Drag(40, 40, 100, 80);
                p.Run("type NameTextBox Door");
                Assert.Contains("Invoke: ApplyMaskPolygon(<AddVAMaskArea><Name>Door</Name><NumPoint>4</NumPoint><Point><X>80</X><Y>80</Y></Point>"
                    + "<Point><X>200</X><Y>80</Y></Point><Point><X>200</X><Y>160</Y></Point><Point><X>80</X><Y>160</Y></Point></AddVAMaskArea>)", p.Run("click OKButton"));
                // The mask shown is the camera's answer, with its index 5 as the Tag and its
                // points halved back to 40,40.
                Assert.Contains("Tag=5 Left=40 Top=40", p.At(50, 50));
                // A right-release on a mask asks to remove it by its index, and OK sends that
                // index.
                p.Run("rightrelease TransformCanvas 50 50");
                Assert.Contains("Text=Remove mask 5?", p.Show("MessageText"));
                Assert.Contains("Invoke: ApplyMaskPolygon(<RemoveVAMaskArea><Index>5</Index></RemoveVAMaskArea>)", p.Run("click OKButton"));
                // a flipped SNP-3120 picture: the mask goes to the camera upside down, and comes back so (a click first
                // closes the viewer's menu that the right-click opened)
                p.Run("click TransformCanvas");
                // With the flip on, Y is mirrored within 512 rows: picture rows 40 and 80, doubled
                // to 80 and 160, become 512-160=352 and 512-80=432. The answer's rows 80 to 160
                // are flipped back the same way and halved, so the mask shows from top 176.
                p.Call("SetFlipMirror3120 true false");
                p.Drag(40, 40, 100, 80);
                Assert.Contains("<Point><X>80</X><Y>352</Y></Point><Point><X>200</X><Y>352</Y></Point><Point><X>200</X><Y>432</Y></Point>", string.Join("", p.Run("click OKButton")));
                Assert.Contains("Tag=5 Left=40 Top=176", p.At(50, 200));
            }
        }

        [Fact]
        public void IvRulesDrawnWithTheirWindowsGoBackAsCgiXml()
        {
            using (Page p = new Page("IVRules"))
            {
                // The area is complete on the fourth click. The window's Entering box and the
                // page's ChangeDefAreaRules both count, giving AreaEnter 1 and AreaDisappear 1.
                // Points go out at four times the picture coordinates, 40,40 becoming 160,160.
                p.Call("DoDefArea");
                Assert.Contains("ChildWindow: DefAreaWindow shown", p.Clicks(40, 40, 200, 40, 200, 160, 40, 160));
                p.Run("click EnteringCheckBox");
                p.Call("ChangeDefAreaRules false false false true");               // the page's own check box, while the window is open
                p.Run("click OKButton");
                Assert.StartsWith("<AreaObject0><Type>2</Type><PointCount>4</PointCount><AreaEnter>1</AreaEnter><AreaExit>0</AreaExit><AreaAppear>0</AreaAppear>"
                    + "<AreaDisappear>1</AreaDisappear><Point0><Valid>1</Valid><PosX>160</PosX><PosY>160</PosY></Point0>", p.Xml("SetCGIDefinedArea false false"));

                // The line from 250,20 to 250,200 goes out at four times those coordinates, as
                // 1000,80 to 1000,800.
                p.Call("DoVLine");
                p.Clicks(250, 20, 250, 200);
                string before = p.Show("TransformCanvas");
                p.Call("ChangeVLine true false");
                Assert.NotEqual(before, p.Show("TransformCanvas"));                // its arrow
                p.Run("click RightCheckBox", "click OKButton");
                Assert.Equal("<LineObject0><Type>1</Type><PointCount>2</PointCount><LineRule>1</LineRule><Point0><Valid>1</Valid><PosX>1000</PosX><PosY>80</PosY></Point0>"
                    + "<Point1><Valid>1</Valid><PosX>1000</PosX><PosY>800</PosY></Point1></LineObject0>", p.Xml("SetCGIVirtualLine false false"));
                Assert.Equal("= 1", p.Call("GetVirtualLineCount"));

                // Only scene change is ticked in the entire-area window, so only FullSceneChange
                // is 1.
                p.Call("DoEntiredArea");
                p.Run("click SceneChangeCheckBox", "click OKButton");
                Assert.Equal("<FullScreen><FullAppear>0</FullAppear><FullDisappear>0</FullDisappear><FullSceneChange>1</FullSceneChange></FullScreen>", p.Xml("SetCGIEntArea"));
            }
        }

        [Fact]
        public void IvRulesLoadedFromCgiXmlAreShownChangedAndSentBack()
        {
            using (Page p = new Page("IVRules"))
            {
                // Loaded area index 1 at 160 to 800 shows at 40 to 200 with Tag=1, yet goes back
                // as AreaObject0; the loaded line keeps its LineRule 2 on the way back.
                p.Load("GetCGIDefinedArea", "<IVAreaObject count=\"1\"><AreaObject index=\"1\"><PointCount>4</PointCount><AreaEnter>0</AreaEnter><AreaExit>1</AreaExit>"
                    + "<AreaAppear>1</AreaAppear><AreaDisappear>0</AreaDisappear><Point index=\"0\"><X>160</X><Y>160</Y></Point><Point index=\"1\"><X>800</X><Y>160</Y></Point>"
                    + "<Point index=\"2\"><X>800</X><Y>640</Y></Point><Point index=\"3\"><X>160</X><Y>640</Y></Point></AreaObject></IVAreaObject>");
                Assert.Contains("Tag=1", p.At(100, 100));
                p.Load("GetCGIVirtualLine false", "<IVLineObject count=\"1\"><LineObject index=\"0\"><PointCount>2</PointCount><LineRule>2</LineRule>"
                    + "<Point index=\"0\"><X>1000</X><Y>80</Y></Point><Point index=\"1\"><X>1000</X><Y>800</Y></Point></LineObject></IVLineObject>");
                Assert.Equal("= 1", p.Call("GetVirtualLineCount"));
                Assert.Contains("<LineRule>2</LineRule>", p.Xml("SetCGIVirtualLine false false"));
                Assert.StartsWith("<AreaObject0><Type>2</Type><PointCount>4</PointCount><AreaEnter>0</AreaEnter><AreaExit>1</AreaExit><AreaAppear>1</AreaAppear>",
                    p.Xml("SetCGIDefinedArea false false"));

                p.Call("DisplayIVRule true");                                        // shown, drawing stopped
                // The window shows the loaded area's rules: AreaExit 1 ticks Exiting and AreaEnter
                // 0 leaves Entering clear.
                p.Run("rightrelease TransformCanvas 100 100");                       // the loaded area's own window
                Assert.Contains("IsChecked=True", p.Show("ExitingCheckBox"));
                Assert.Contains("IsChecked=False", p.Show("EnteringCheckBox"));
                p.Run("click CancelButton");
                // DisplayIVRule false hides the shapes so the video shows at 100,100, and true
                // brings them back.
                p.Call("DisplayIVRule false");
                Assert.StartsWith("MediaElement", p.At(100, 100));
                p.Call("DisplayIVRule true");
                Assert.StartsWith("Path", p.At(100, 100));

                // The loaded full-screen rules tick the window's boxes and show the red rectangle;
                // clearing all three with ChangeEntAreaRules later makes its fill transparent and
                // zeroes the XML.
                p.Load("GetCGIEntArea", "<FullScreen><FullAppear>1</FullAppear><FullDisappear>0</FullDisappear><FullSceneChange>1</FullSceneChange></FullScreen>");
                p.Call("DoEntiredArea");
                Assert.Contains("IsChecked=True", p.Show("AppearingCheckBox"));
                Assert.Contains("Visibility=Visible Opacity=1 Fill=#FFFF0000", p.Show("EntireRuleRect"));
                p.Run("click CancelButton");
                // A right-release on the rectangle opens its window again.
                Assert.Contains("ChildWindow: EntireAreaWindow shown", p.Run("rightrelease EntireRuleRect"));
                p.Run("click CancelButton");
                p.Call("ChangeEntAreaRules false false false");
                Assert.Contains("Fill=#00FFFFFF", p.Show("EntireRuleRect"));
                Assert.Contains("<FullAppear>0</FullAppear><FullDisappear>0</FullDisappear><FullSceneChange>0</FullSceneChange>", p.Xml("SetCGIEntArea"));
            }
        }

        [Fact]
        public void ObjectSizeBoxesAreShownAndDraggedOverThePicture()
        {
            using (Page p = new Page("IVRules"))
            {
                // Object-size boxes are placed directly in picture coordinates, the first at 10,20
                // and the second at 100,100.
                p.Call("DoObjectSize1 10 20 40 30");
                p.Call("DoObjectSize2 100 100 80 60");
                Assert.Contains("Fill=#FFA52A2A Stroke=#FF0000FF Left=10 Top=20", p.At(20, 30));
                Assert.Contains("Fill=#FF800080 Stroke=#FFFF0000 Left=100 Top=100", p.At(120, 110));
                // The box moves by the pointer's offset from the press, not by each step: 20,30 to
                // 150,160 is 130,130, so Left 10 and Top 20 become 140 and 150.
                p.Run("press TransformCanvas 20 30", "move TransformCanvas 40 60", "move TransformCanvas 150 160", "release TransformCanvas 150 160");
                Assert.Contains("Fill=#FFA52A2A Stroke=#FF0000FF Left=140 Top=150", p.At(170, 175));
                p.Run("move TransformCanvas 250 250");                               // released: it stays
                Assert.Contains("Left=140 Top=150", p.At(170, 175));
            }
        }

        [Fact]
        public void ClearOverlayTakesAwayWhatWasDrawnAndLoaded()
        {
            using (Page p = new Page("IVRules"))
            {
                // A fresh IVRules canvas is the reference that ClearOverlay must restore.
                string empty = p.Show("TransformCanvas");
                p.Load("GetCGIDefinedArea", "<IVAreaObject count=\"1\"><AreaObject index=\"0\"><PointCount>4</PointCount><AreaEnter>1</AreaEnter><AreaExit>0</AreaExit>"
                    + "<AreaAppear>0</AreaAppear><AreaDisappear>0</AreaDisappear><Point index=\"0\"><X>160</X><Y>160</Y></Point><Point index=\"1\"><X>800</X><Y>160</Y></Point>"
                    + "<Point index=\"2\"><X>800</X><Y>640</Y></Point><Point index=\"3\"><X>160</X><Y>640</Y></Point></AreaObject></IVAreaObject>");
                p.Call("DoVLine");
                p.Clicks(250, 20, 250, 200);
                p.Run("click OKButton");
                p.Call("DoObjectSize1 10 20 40 30");
                p.Call("DoEntiredArea");
                p.Run("click OKButton");
                // One call clears the loaded area, the drawn line, the object-size box and the
                // entire-area rule alike.
                p.Call("ClearOverlay");
                Assert.Equal(empty, p.Show("TransformCanvas"));
                Assert.Contains("Visibility=Collapsed", p.Show("EntireRuleRect"));
                Assert.Equal("= 0", p.Call("GetVirtualLineCount"));
                Assert.DoesNotContain("<Type>2</Type>", p.Xml("SetCGIDefinedArea false false"));
                Assert.Equal("", p.Xml("SetCGIVirtualLine false false"));
            }
        }

        [Fact]
        public void DoLockDrawingStopsEveryDrawing()
        {
            using (Page p = new Page("PrivacyZone"))
            {
                p.Call("DoPrivacyZone");
                // The lock is set after the drawing tool is chosen and still stops it, in
                // PrivacyZone and IVRules mode alike.
                p.Call("DoLockDrawing");
                p.Drag(40, 40, 100, 100);
                Assert.Equal("<Count>0</Count>", p.Xml("SetCGIPrivacyZone"));
                p.Call("SetMode IVRules");
                p.Call("DoDefArea");
                p.Call("DoLockDrawing");
                p.Clicks(40, 40, 200, 40, 200, 160, 40, 160);
                Assert.DoesNotContain("<Type>2</Type>", p.Xml("SetCGIDefinedArea false false"));
            }
        }

        [Fact]
        public void MotionAreasLoadedDrawnAndDeletedGoBackAsCgiXml()
        {
            using (Page p = new Page("IVandMDRule"))
            {
                // Motion areas arrive as X, Y, width and height in camera units, shown at a
                // quarter (40,80 and 400 x 320 give a 100 x 80 box at 10,20), and go back as two
                // corners, 40,80 and 440,400.
                p.Load("GetCGIMDArea", "<GetMDArea count=\"1\"><ObjectArea index=\"0\"><X>40</X><Y>80</Y><Width>400</Width><Height>320</Height></ObjectArea></GetMDArea>");
                p.Call("DoPrivacyZone");
                Assert.Contains("Width=100 Height=80 Fill=#FF00FFFF", p.At(20, 30));
                // The drag from 150,100 to 250,200 becomes the second area, 600,400 to 1000,800,
                // and the unused slot after it goes out with NumPoint 0.
                p.Drag(150, 100, 250, 200);
                string xml = p.Xml("SetCGIMDArea");
                Assert.Contains("<ObjectArea0><NumPoint>2</NumPoint><MDPoint0><PosX>40</PosX><PosY>80</PosY></MDPoint0><MDPoint1><PosX>440</PosX><PosY>400</PosY></MDPoint1></ObjectArea0>", xml);
                Assert.Contains("<ObjectArea1><NumPoint>2</NumPoint><MDPoint0><PosX>600</PosX><PosY>400</PosY></MDPoint0><MDPoint1><PosX>1000</PosX><PosY>800</PosY></MDPoint1></ObjectArea1>", xml);
                Assert.Contains("<ObjectArea2><NumPoint>0</NumPoint>", xml);
                p.Call("DeleteMDArea");
                Assert.StartsWith("MediaElement", p.At(20, 30));
                // Splitting on a string gives one part more than the matches, so this counts the
                // slots left empty after DeleteMDArea.
                Assert.Equal(4, p.Xml("SetCGIMDArea").Split("<NumPoint>0</NumPoint>").Length - 1);
            }
        }

        [Fact]
        public void SmartCodecAreasLoadedAndDrawnGoBackAsCgiXml()
        {
            using (Page p = new Page("ROIArea"))
            {
                p.Call("DoPrivacyZone");
                // a 2048 x 1536 picture: 6.4 x 6 of its pixels to one
                p.Load("GetCGISmartCodecArea", "<?xml version=\"1.0\"?><GetSmartCodecArea count=\"2\">"
                    + "<SmartCodecArea index=\"1\"><AreaLeft>64</AreaLeft><AreaTop>60</AreaTop><AreaRight>640</AreaRight><AreaBottom>600</AreaBottom></SmartCodecArea>"
                    + "<SmartCodecArea index=\"4\"><AreaLeft>1280</AreaLeft><AreaTop>900</AreaTop><AreaRight>1920</AreaRight><AreaBottom>1500</AreaBottom></SmartCodecArea>"
                    + "</GetSmartCodecArea>");
                // Smart-codec areas divide by 6.4 and 6: 64,60 to 640,600 becomes 10,10 to
                // 100,100, a 90 x 90 box, and slot 4's 1280,900 shows at 200,150.
                Assert.Contains("Width=90 Height=90 Fill=#FF00FFFF Stroke=#FF00FFFF Left=10 Top=10", p.At(50, 50));
                Assert.Contains("Left=200 Top=150", p.At(250, 200));
                // The new area goes out multiplied back: 150 x 6.4 = 960, 20 x 6 = 120, 190 x 6.4
                // = 1216 and 60 x 6 = 360; all areas are renumbered from 0 and marked enabled.
                p.Drag(150, 20, 190, 60);
                p.Drag(50, 50, 60, 60);                                              // on an area already there: not taken
                Assert.Equal("<SmartCodecArea0><Enabled>1</Enabled><AreaLeft>64</AreaLeft><AreaTop>60</AreaTop><AreaRight>640</AreaRight><AreaBottom>600</AreaBottom></SmartCodecArea0>"
                    + "<SmartCodecArea1><Enabled>1</Enabled><AreaLeft>1280</AreaLeft><AreaTop>900</AreaTop><AreaRight>1920</AreaRight><AreaBottom>1500</AreaBottom></SmartCodecArea1>"
                    + "<SmartCodecArea2><Enabled>1</Enabled><AreaLeft>960</AreaLeft><AreaTop>120</AreaTop><AreaRight>1216</AreaRight><AreaBottom>360</AreaBottom></SmartCodecArea2>",
                    p.Xml("SetCGISmartCodecArea"));
            }
        }

        [Fact]
        public void UserCropAreasLoadedAndDrawnGoBackAsCgiXml()
        {
            using (Page p = new Page("ImageArea"))
            {
                // Crop areas use the same 6.4 x 6 scale: slot 2's 1280,600 and 320 x 240 show at
                // 200,100 as 50 x 40.
                p.Load("GetCGIUserCropArea", "<?xml version=\"1.0\"?><GetUserArea><UserArea index=\"0\"><X>64</X><Y>60</Y><Width>640</Width><Height>480</Height></UserArea>"
                    + "<UserArea index=\"2\"><X>1280</X><Y>600</Y><Width>320</Width><Height>240</Height></UserArea></GetUserArea>");
                p.Call("ChangeImageArea 2");                                         // only the area chosen is shown
                Assert.Contains("Width=50 Height=40 Fill=#FF00FFFF Stroke=#FF0000FF Left=200 Top=100", p.At(210, 110));
                Assert.StartsWith("MediaElement", p.At(20, 20));
                p.Call("ChangeImageArea 1");
                // The drag, made while area 1 is chosen, fills that empty slot: 100,100 and 50 x
                // 40 give 640,600 and 320 x 240.
                p.Call("DoPrivacyZone");
                p.Drag(100, 100, 150, 140);
                p.Call("ChangeImageArea 0");
                Assert.Contains("Left=10 Top=10", p.At(20, 20));
                Assert.StartsWith("MediaElement", p.At(120, 120));
                // Slots go out numbered from 1: loaded slot 0 as UserArea1, the drawn slot 1 as
                // UserArea2, loaded slot 2 as UserArea3, and the empty last slot as zeros.
                Assert.Equal("<UserArea1><X>64</X><Y>60</Y><Width>640</Width><Height>480</Height></UserArea1><UserArea2><X>640</X><Y>600</Y><Width>320</Width><Height>240</Height></UserArea2>"
                    + "<UserArea3><X>1280</X><Y>600</Y><Width>320</Width><Height>240</Height></UserArea3><UserArea4><X>0</X><Y>0</Y><Width>0</Width><Height>0</Height></UserArea4>",
                    p.Xml("SetCGIUserCropArea"));
            }
        }

        [Fact]
        public void DefinedAreasGoBackAsThreeAreaObjectsBesideALine()
        {
            using (Page p = new Page("IVRules"))
            {
                p.Call("DoDefArea");
                p.Clicks(40, 40, 200, 40, 200, 160, 40, 160);
                p.Run("click OKButton");
                p.Call("DoVLine");
                p.Clicks(250, 20, 250, 200);
                p.Run("click OKButton");
                string xml = p.Xml("SetCGIDefinedArea false false");                // one area, two empty ones: the line is no area
                Assert.StartsWith("<AreaObject0><Type>2</Type>", xml);
                Assert.Contains("</AreaObject0><AreaObject1><Type>0</Type>", xml);
                Assert.EndsWith("<AreaObject2><Type>0</Type><PointCount>0</PointCount><AreaEnter>0</AreaEnter><AreaExit>0</AreaExit><AreaAppear>0</AreaAppear>"
                    + "<AreaDisappear>0</AreaDisappear><Point0><Valid>0</Valid><PosX>0</PosX><PosY>0</PosY></Point0><Point1><Valid>0</Valid><PosX>0</PosX><PosY>0</PosY></Point1>"
                    + "<Point2><Valid>0</Valid><PosX>0</PosX><PosY>0</PosY></Point2><Point3><Valid>0</Valid><PosX>0</PosX><PosY>0</PosY></Point3></AreaObject2>", xml);
            }
        }

        [Fact]
        public void WideMotionAreaGoesBackWithItsHeight()
        {
            using (Page p = new Page("IVandMDRule"))
            {
                p.Call("SetWideResolution true");                                    // 720 rows of the 1024, from row 152
                // Loaded Y 200 with height 320 goes back as rows 200 and 200+320=520, so the round
                // trip keeps the area as loaded.
                p.Load("GetCGIMDArea", "<GetMDArea count=\"1\"><ObjectArea index=\"0\"><X>40</X><Y>200</Y><Width>400</Width><Height>320</Height></ObjectArea></GetMDArea>");
                Assert.Contains("<ObjectArea0><NumPoint>2</NumPoint><MDPoint0><PosX>40</PosX><PosY>200</PosY></MDPoint0><MDPoint1><PosX>440</PosX><PosY>520</PosY></MDPoint1>",
                    p.Xml("SetCGIMDArea"));
            }
        }

        [Fact]
        public void DigitalZoomFollowsTheWheelAndTheDrag()
        {
            using (Page p = new Page("Monitoring"))
            {
                p.Run("wheel LayoutRoot 100 80 120");                                 // not in digital-zoom mode
                Assert.Contains("ScaleX=1 ScaleY=1", p.Show("DigitalPTZTransformGroup"));
                p.Call("SetMouseControlMode DigiZoom");
                // In DigiZoom mode one wheel step of 120 doubles the scale about the pointer at
                // 100,80.
                p.Run("wheel LayoutRoot 100 80 120");
                Assert.Contains("ScaleTransform ScaleX=2 ScaleY=2 CenterX=100 CenterY=80", p.Show("DigitalPTZTransformGroup"));
                // Dragging from 100,80 to 90,60 pans the zoomed picture, and X follows the
                // 10-pixel drag to the left.
                p.Run("press TransformCanvas 100 80", "move TransformCanvas 90 60", "release TransformCanvas 90 60", "move TransformCanvas 0 0");
                Assert.Contains("X=-10 Y=-21", p.Show("DigitalPTTranslateTransform"));
                p.Run("wheel LayoutRoot 100 80 -120");                                // back to 1x: the picture as the camera sends it
                Assert.Contains("ScaleX=1 ScaleY=1", p.Show("DigitalPTZTransformGroup"));
                Assert.Contains("X=0 Y=-1", p.Show("DigitalPTTranslateTransform"));
            }
        }
    }
}
