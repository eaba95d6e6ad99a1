/*
 * Holds the viewer page's mouse-mode enum, the state fields shared with the area-zoom and drawing
 * helpers, construction, and load-time setup. The constructor registers the page as ViewerControl,
 * so members marked ScriptableMember become callable from page script. MainPage_Loaded hooks
 * full-screen changes, the snapshot local-message channel and the canvas mouse handlers. It then
 * tailors the context menu, preset count, audio and buffering from the init parameters. A snapshot
 * takes two messages: GetImage renders and stores an encoded frame as base64, and a later
 * JPEGSnapshotRequest streams it back in chunks that end with EOS.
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
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Threading;
using System.Windows.Browser;
using System.IO.IsolatedStorage;

using SELRELIA.DRAMEREL.VNPStreamer;
using SELRELIA.DRAMEREL.VNPMedia;
using System.Windows.Messaging;

namespace WebViewer
{
    [ScriptableType]
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Selects what mouse input on the canvas edits or controls. _mouseMode starts at OVERLAY,
        /// and _prevMouseMode can hold an earlier mode.
        /// </summary>
        enum MouseControlMode
        {
            OVERLAY,
            PRIVACY,
            INPUT,
            MOTION,
            VLINE,
            AREA,
            ZOOM,
            PTZ,
            NETWORKCAM_PTZ,
            AREAZOOM,
            OS,
            BLC,
            ZOOMRECT,
            LPR,
            ANPR,
            FD,
            CNTD,
            SOM,
            DECO,
            LPRVLINE,
            LPRRP,
            RETAIN,
            ZOOMWIDEN,
            ABANDONED_DETECT,
            DIGIZOOM,
            MONITORING,
            MAX
        };

        public string XMLData
        {
            set { _xmldata = value; }
            get { return _xmldata; }
        }

        private MouseControlMode _mouseMode = MouseControlMode.OVERLAY;
        private string _xmldata = "";

        private bool IsMouseCapture { get; set; }
        private Point ClickPosition { get; set; }

        /// <summary>
        /// _max also sets the arrowhead size in DrawArrow. MAX_VA_AREA equals the lengths of
        /// _defArea and _vLine.
        /// </summary>
        const double _max = 10;
        const double _min = 1;
        const int MAX_VA_AREA = 3;
        private double _zoomValue = 1;
        private int _areaCount = 0;

        private PageMode _pageMode;

        private bool _isMouseDown = false;

        private bool _isShape = false;

        private double _originX;
        private double _originY;
        private Point _beginPt;

        private Rectangle _rect;
        private Rectangle _tempVARect;
        private Rectangle _os_rect1;
        private Rectangle _os_rect2;
        private Rectangle[] _mdBands = new Rectangle[0];   // IVandMDRule's bands and their lines (SetMode)
        private Rectangle _blcRect;

        /// <summary>
        /// There are sixteen rectangle slots, while _maxMaskRect is 12.
        /// </summary>
        private Rectangle[] _privacyRect = new Rectangle[16];
        private int _maxMaskRect = 12;
        private int _currentRect = 0;

        public string _setmode;
        private MouseControlMode _prevMouseMode;
        private int _privacyColor = 5;
        private Color _currentPrivacyColor = Colors.Gray;

        private int _rectcount = 0;
        private bool _isDrawingProgress = false;
        public int _mouseLeftButtonDownX = -1;
        public int _mouseLeftButtonDownY = -1;

        private bool[] _IVandMDRectValid = new bool[4];
        private bool _isDrawingPolygon = false;
        /// <summary>
        /// Up to three areas, three lines and twelve mask polygons. The matching _current* index
        /// selects the shape that the intersection checks test while it is being drawn.
        /// </summary>
        private DefArea[] _defArea = new DefArea[3];
        private int _defAreaCount = 0;
        private int _currentArea = 0;

        private bool _isDrawingVLine = false;
        private VLine[] _vLine = new VLine[3];
        private int _vlineCount = 0;
        private int _currentVLine = 0;

        private bool _ismirror = false;

        private bool _isDrawingMaskPolygon = false;
        private DefArea[] _maskPolygon = new DefArea[12];
        private int _maskPolygonCount = 0;
        private int _currentMaskPolygon = 0;
        private int _maxMaskPolygon = 12;
        private string _maskMode = "Privacy";

        private bool _isEntAreaEnabled = false;
        public bool _entArea_appearing = false;
        public bool _entArea_disappearing = false;
        public bool _entArea_scenechange = false;

        private bool _isobj1 = false;
        private bool _isobj2 = false;
        private bool _isobj1clicked = false;
        private bool _isobj2clicked = false;

        private bool _isDrawingAreaZoom = false;


        /// <summary>
        /// _3120PAL chooses between the PAL and NTSC pan and tilt tables in the area-zoom
        /// calculations.
        /// </summary>
        private bool _3120flip = false;
        private bool _3120mirror = false;
        private bool _3120PAL = false;

        /// <summary>
        /// Default local-message channel names. MainPage_Loaded replaces them with the jpegUUID and
        /// snapUUID init parameters when those exist, and the value NONE in either one disables the
        /// snapshot channel.
        /// </summary>
        private string _snapUUID = "SnapshotMessageReceive";
        private string _jpegUUID = "JPEGFrameReceive";

        private LocalMessageSender _localMessageSender;
        private LocalMessageReceiver _localMessageReceiver;

        private bool _isTalkStarted = false;
        private bool _isListenStarted = false;
        /// <summary>
        /// Stored as volume / 5, so 0.2 matches a SetListenVolume value of 1.
        /// </summary>
        private double _listenVolume = 0.2;
        private BitmapImage _talkStopped = new BitmapImage(new Uri("/WebViewer;component/Images/bt_mic_no_cli.png", UriKind.Relative));
        private BitmapImage _talkStarted = new BitmapImage(new Uri("/WebViewer;component/Images/bt_mic_cli.png", UriKind.Relative));
        private BitmapImage _listenStopped = new BitmapImage(new Uri("/WebViewer;component/Images/bt_sound_no_cli.png", UriKind.Relative));
        private BitmapImage _listenStarted = new BitmapImage(new Uri("/WebViewer;component/Images/bt_sound_cli.png", UriKind.Relative));

        private WriteableBitmap snapshot;
        /// <summary>
        /// Captured at load so that ClearEvent can put the original background back.
        /// </summary>
        private Brush _originBorderBrush;
        private Rectangle _eventrect;

        CaptureSource _captureSource;
        EvtaFen.Audio.Devices.PCMAudioSink _audioSink;

        VNPClient _VNPClient;
        VNPMediaVideoStreamSource _VNPMediaVideoSource;
        VNPMediaAudioStreamSource _VNPMediaAudioSource;
        string _ipAddress;
        int _devicePort;
        int _width;
        int _height;
        int _profileID;
        int _jpegfps;
        int _eventType;
        CodecType _videoCodecType;
        CodecType _audioCodecType;
        string _username;
        string _password;

        int _endyear;
        int _endmonth;
        int _endday;
        int _endhour;
        int _endminute;
        int _endsecond;

        Thread _lowTemp;

        byte[] _abytStartTime = null;
        byte[] _abytEndTime = null;
        Thread _jpegDecoder = null;

        bool _isRunning = false;
        bool _isJpegDecodeError = false;
        /// <summary>
        /// A value of 1 keeps the full-screen button visible after leaving full screen; any other
        /// value hides it.
        /// </summary>
        int _bIsFullScreenBtnVisible=0;

        /// <summary>
        /// Control size while in full screen, saved on entry and used on exit to undo the scaling
        /// of the digital pan translation.
        /// </summary>
        double _x = 0;
        double _y = 0;
        Rectangle[] _imageAreaRect = new Rectangle[4];
        int _currentImageArea = 0;

        private bool _isFailedPlay = false;
        private bool _isFailStatus = false;

        bool _isCGIApplying = false;

        bool _isRightClickMenuAvailable = false;
        bool _isAZAvailable = false;
        bool _isAZMoving = false;
        bool _azStart = false;
        int _AZMode = 0;
        bool _isNewAreazoomRequestSent = false;

        bool _isPrevNext = false;

        /// <summary>
        /// Area-zoom history of five pan/tilt pairs and five zoom values. _nPTZindex is the last
        /// slot written, and AddAreazoomHistory shifts the entries once all five are used.
        /// </summary>
        double[,] _nStepPT = new double[5,2];
        int[,] _nStepPT2 = new int[5, 4];
        int[] _nStepZ = new int[5];
        int _nPTZindex = 0;

        /// <summary>
        /// _curTilt picks the correction factors in CalculateAreaZoomX and Y, and _curZoom is the
        /// base that CalculateAreaZoomZ adds to.
        /// </summary>
        double _curPan = 0;
        double _curTilt = 0;
        double _curZoom = 0;

        int _curZoom_org = 0;
        int _curZoom_diff = 0;

        /// <summary>
        /// Number of preset entries listed after the prompt item. It stays 12 unless
        /// MainPage_Loaded matches a model for a user with control rights.
        /// </summary>
        int _maxPresetNo = 12;

        bool _isPlaybackStopping = false;
        bool _isSearchStart = false;

        bool _isProfileChanging = false;
        bool _isreconnect = false;

        /// <summary>
        /// Control size before entering full screen, restored on exit.
        /// </summary>
        int _lastWidth;
        int _lastHeight;

        private bool _iswide = false;
        private bool _isNoAudio = false;
        private int _h264fps = 0;

        Image _snapshotHandler = new Image();
        private bool _isJpegFrameControl = false;

        private int _relayCount = 0;
        private bool _isHighMega = false;
        private int _megaMode;

        string _viewerName = "viewer";

        /// <summary>
        /// Area-zoom lookup tables with four rows chosen by control width and twelve columns
        /// indexed by zoom step minus one. Row 0 serves any width other than 640, 352 and 320.
        /// </summary>
        readonly double[,] PANTABLE_SNP3120_PAL = new double[,] {
           {  32.54545455,  16.30681818, 10.95454545, 8.301136364, 6.755681818, 5.505681818, 4.857954545, 4.278409091, 3.892045455, 3.443181818, 3.170454545, 2.971590909},
           {       35.8375,       17.600,     12.09375, 8.6312500, 7.4687500,     6.0750, 5.2937500,   4.681250, 4.0687500,   3.656250, 3.4125000,   3.075000},
           {       62.5000,  32.03409091, 22.29545455, 16.69318182, 13.22727273, 11.21590909, 9.636363636, 8.397727273, 7.670454545, 6.977272727, 6.204545455, 5.931818182},
           {       71.3250,       35.7250,     24.12500, 18.362500, 14.612500,     12.4375,    10.8375,       9.4,       8.225,     7.375,     6.825,    6.5125}
        };
        readonly double[,] PANTABLE_SNP3120_NTSC = new double[,] {
           {      32.13636364, 15.880681818, 10.86931818, 8.119318182, 6.426136364, 5.522727273, 4.585227273, 4.000000000, 3.704545455, 3.210227273, 3.022727273, 2.818181818},
           {       35.00625000,  17.306250,  11.79375,     9.00000, 7.0125000,     5.9250,    5.1750000, 4.556250000,       3.9750,    3.5687500, 3.3312500,    3.0125000},
           {      64.22727273, 31.795454545, 21.65909091, 16.04545455, 12.75000000, 11.09090909, 9.284090909, 8.181818182, 7.477272727, 6.602272727, 6.068181818, 5.670454545},
           {       70.38750000,      34.9875,     23.50000, 18.100000,     14.25,     12.0625,    10.5125,  8.937500000,    7.962500,    7.2875,      6.6375,      6.1750}
        };
        readonly double[,] TILTTABLE_SNP3120_PAL = new double[,] {
           {    29.85833333, 14.69166667, 9.891666667, 7.291666667,  5.95000, 4.875000000, 4.208333333, 3.691666667, 3.333333333,    3.091666667,      2.825,   2.566666667},
           {       30.400000, 15.10833333,      10.025,      7.725, 6.2500000,  4.941666667,    4.3750000, 3.900000000, 3.416666667,      3.1500000, 2.933333333, 2.601666667},
           {     50.61111111, 25.19444444, 16.76388889, 13.166666666, 10.08333333, 8.472222222, 7.347222222, 7.083333333, 5.902777778,    5.152777778, 4.638888889, 4.402777778},
           {     60.11666667,          30.4, 20.116666667,        15.70, 12.35833333, 10.08333333,    10.00833333,   7.816666667,   6.80000000,      5.9500000, 5.666666667, 5.283333333}
        };
        readonly double[,] TILTTABLE_SNP3120_NTSC = new double[,] {
           {  29.85833333, 14.69166667,  9.891666667,    7.291666667,          5.95,   4.875000000, 4.208333333,  3.691666667, 3.333333333,  3.091666667,    2.825,  2.566666667},
           {         31.35, 14.88333333,           9.875,  7.250000000, 5.933333333,   4.991666667,  4.30000000, 3.658333333, 3.458333333,  3.050000000, 2.833333333, 2.7000000000},
           {          49.5, 24.40277778,     16.00000000,  14.250000000,  9.861111111,  8.305555556, 7.138888889, 6.319444444, 5.541666667,  5.180555556, 4.652777778,     4.50000},
           {   59.96666667,        34.05, 19.466666670000,  14.76666667, 11.916666670,     9.700000, 8.716666667, 7.600000000, 6.833333333,  6.283333333, 5.633333333, 5.166666667}
        };

        /// <summary>
        /// Per-zoom-step multipliers, with twelve entries to match the table columns.
        /// </summary>
        readonly double[] PAN_ADJUST = new double[] { 0.81, 0.83, 0.85, 0.86, 0.87, 0.88, 0.89, 0.90, 0.91, 0.92, 0.93, 0.94 };
        readonly double[] TILT_ADJUST = new double[] { 0.72, 0.74, 0.76, 0.78, 0.80, 0.81, 0.82, 0.83, 0.84, 0.85, 0.86, 0.86 };

        int tempJpegCount = 0;
        bool reduceJpegFrame = false;

        /// <summary>
        /// Reads the optional ViewerName init parameter, which otherwise stays "viewer".
        /// Registration exposes this ScriptableType's ScriptableMember methods to JavaScript under
        /// the name ViewerControl.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
            if (Application.Current.Host.InitParams.ContainsKey("ViewerName"))
            {
                _viewerName = Application.Current.Host.InitParams["ViewerName"];
            }
            HtmlPage.RegisterScriptableObject("ViewerControl", this);
        }

        /// <summary>
        /// Public shutdown path; it only logs and calls StopPlay.
        /// </summary>
        public void Close()
        {
            System.Diagnostics.Debug.WriteLine("StopPlay() : 3");
            StopPlay();
        }

        /// <summary>
        /// Sets the digital pan translation to (0,-1) and then saves that as the origin. It also
        /// records the current background for ClearEvent, before the mode-specific setup runs.
        /// </summary>
        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            Application.Current.Host.Content.FullScreenChanged += Content_FullScreenChanged;

            AddSnapshotLocalMessageHandlers();
            AddePTZEventHandlers();

            DigitalPTTranslateTransform.X = 0;
            DigitalPTTranslateTransform.Y = -1;
            _originX = DigitalPTTranslateTransform.X;
            _originY = DigitalPTTranslateTransform.Y;

            _originBorderBrush = LayoutRoot.Background;


            _captureSource = new CaptureSource();

            menu_areazoom.Content = WebViewer.Resources.Strings.AREAZOOM;
            menu_close.Content = WebViewer.Resources.Strings.EXIT_AREAZOOM;
            menu_goto1x.Content = WebViewer.Resources.Strings.GOTO_1X;
            menu_next.Content = WebViewer.Resources.Strings.NEXT;
            menu_prev.Content = WebViewer.Resources.Strings.PREV;

            // When the model init parameter is missing, all model-based setup is skipped. The
            // right-click menu and area zoom stay off, presets stay at 12 and audio stays enabled.
            if (Application.Current.Host.InitParams.ContainsKey("model"))
            {
                // Menu and preset changes need both rights keys, plus level 0, or level 1 with
                // userRightCtrl set to 1.
                if (Application.Current.Host.InitParams.ContainsKey("currentUserLevel") && Application.Current.Host.InitParams.ContainsKey("userRightCtrl"))
                {
                    if (Application.Current.Host.InitParams["currentUserLevel"].Equals("0") || (Application.Current.Host.InitParams["currentUserLevel"].Equals("1") && Application.Current.Host.InitParams["userRightCtrl"].Equals("1")))//0:admin 1:manager 2:user
                    {
                        // This group keeps the full context menu, enables area zoom and lists 255
                        // presets. The inner subset also sets _AZMode to 1, while the others keep
                        // 0.
                        if (Application.Current.Host.InitParams["model"].Equals("SNP-3430H") ||
                            Application.Current.Host.InitParams["model"].Equals("SNP-3120V") ||
                            Application.Current.Host.InitParams["model"].Equals("SNP-3120VH") ||
                            Application.Current.Host.InitParams["model"].Equals("SNP-3120") ||
                            Application.Current.Host.InitParams["model"].Equals("SNP-5190H") ||
                            Application.Current.Host.InitParams["model"].Equals("SNP-5190") ||
                            Application.Current.Host.InitParams["model"].Equals("SNP-5200H") ||
                            Application.Current.Host.InitParams["model"].Equals("SNP-5200"))
                        {
                            _isRightClickMenuAvailable = true;
                            _isAZAvailable = true;
                            _maxPresetNo = 255;
                            if (Application.Current.Host.InitParams["model"].Equals("SNP-3430H") ||
                                Application.Current.Host.InitParams["model"].Equals("SNP-5190H") ||
                                Application.Current.Host.InitParams["model"].Equals("SNP-5190") ||
                                Application.Current.Host.InitParams["model"].Equals("SNP-5200H") ||
                                Application.Current.Host.InitParams["model"].Equals("SNP-5200")
                                )
                                _AZMode = 1;
                        }
                        else if (Application.Current.Host.InitParams["model"].Equals("SNZ-5190") ||
                             Application.Current.Host.InitParams["model"].Equals("SNZ-5200"))
                        {
                            // Each of the remaining groups keeps the right-click menu but removes
                            // the five area-zoom items, shrinks the menu to 35 high and detaches
                            // its left-button handlers. The groups differ only in preset count:
                            // 128, 12 or 255.
                            _isRightClickMenuAvailable = true;
                            _maxPresetNo = 128;
                            ContextMenu.Items.Remove(menu_areazoom);
                            ContextMenu.Items.Remove(menu_goto1x);
                            ContextMenu.Items.Remove(menu_prev);
                            ContextMenu.Items.Remove(menu_next);
                            ContextMenu.Items.Remove(menu_close);
                            ContextMenu.Height = 35;
                            ContextMenu.MouseLeftButtonDown -= ContextMenu_MouseLeftButtonDown;
                            ContextMenu.MouseLeftButtonUp -= ContextMenu_MouseLeftButtonUp;
                        }
                        else if (Application.Current.Host.InitParams["model"].Equals("SNV-3120"))
                        {
                            _isRightClickMenuAvailable = true;
                            _maxPresetNo = 12;
                            ContextMenu.Items.Remove(menu_areazoom);
                            ContextMenu.Items.Remove(menu_goto1x);
                            ContextMenu.Items.Remove(menu_prev);
                            ContextMenu.Items.Remove(menu_next);
                            ContextMenu.Items.Remove(menu_close);
                            ContextMenu.Height = 35;
                            ContextMenu.MouseLeftButtonDown -= ContextMenu_MouseLeftButtonDown;
                            ContextMenu.MouseLeftButtonUp -= ContextMenu_MouseLeftButtonUp;
                        }
                        else if (Application.Current.Host.InitParams["model"].Equals("SNB-5000TJ"))
                        {
                            _isRightClickMenuAvailable = true;
                            _maxPresetNo = 255;
                            ContextMenu.Items.Remove(menu_areazoom);
                            ContextMenu.Items.Remove(menu_goto1x);
                            ContextMenu.Items.Remove(menu_prev);
                            ContextMenu.Items.Remove(menu_next);
                            ContextMenu.Items.Remove(menu_close);
                            ContextMenu.Height = 35;
                            ContextMenu.MouseLeftButtonDown -= ContextMenu_MouseLeftButtonDown;
                            ContextMenu.MouseLeftButtonUp -= ContextMenu_MouseLeftButtonUp;
                        }
                    }
                }
                //button control
                if (Application.Current.Host.InitParams["model"].Equals("SNB-1000"))
                {
                    _isNoAudio = true;
                }
                if (Application.Current.Host.InitParams["model"].Equals("SND-1010"))
                {
                    _isNoAudio = true;
                }
                if (Application.Current.Host.InitParams["model"].Equals("SNV-5010"))
                {
                    _isNoAudio = true;
                }
                // This group gets a 20-second buffer and JPEG frame control. _relayCount is 1 for
                // the two models tested inside and 2 for the rest.
                if (Application.Current.Host.InitParams["model"].Equals("SNP-5190H")
                    || Application.Current.Host.InitParams["model"].Equals("SNP-5190TH")
                    || Application.Current.Host.InitParams["model"].Equals("SNZ-5190")
                    || Application.Current.Host.InitParams["model"].Equals("SNP-5190")
                    || Application.Current.Host.InitParams["model"].Equals("SNP-5200H")
                    || Application.Current.Host.InitParams["model"].Equals("SNP-5200TH")
                    || Application.Current.Host.InitParams["model"].Equals("SNZ-5200")
                    || Application.Current.Host.InitParams["model"].Equals("SNP-5200")
                    )
                {
                    VNPViewer.BufferingTime = new TimeSpan(0, 0, 20);
                    _isJpegFrameControl = true;
                    if (Application.Current.Host.InitParams["model"].Equals("SNZ-5190") || Application.Current.Host.InitParams["model"].Equals("SNZ-5200"))
                        _relayCount = 1;
                    else
                        _relayCount = 2;
                }

                // This group gets a 25-second buffer and sets _isHighMega.
                if (Application.Current.Host.InitParams["model"].Equals("SNB-7000") ||
                    Application.Current.Host.InitParams["model"].Equals("SNB-6000") ||
                    Application.Current.Host.InitParams["model"].Equals("SNV-7080") ||
                    Application.Current.Host.InitParams["model"].Equals("SNV-6080") ||
                    Application.Current.Host.InitParams["model"].Equals("SND-7080") ||
                    Application.Current.Host.InitParams["model"].Equals("SND-6080")
                    )
                {
                    VNPViewer.BufferingTime = new TimeSpan(0, 0, 25);
                    _isHighMega = true;
                }
            } // if (Application.Current.Host.InitParams.ContainsKey("model"))

            // Item 0 is the prompt, so preset n sits at index n. SelectedIndex is left at 0, which
            // shows the prompt.
            PresetListComboBox.Items.Clear();
            PresetListComboBox.Items.Add(WebViewer.Resources.Strings.GOTO_PRESET);     
            
            for (int i = 1; i <= _maxPresetNo; i++)
            {
                PresetListComboBox.SelectedIndex = 0;
                PresetListComboBox.Items.Add(WebViewer.Resources.Strings.PRESET + " " + (i).ToString());
            }
        }

        /// <summary>
        /// Marks the press handled so it stops bubbling to parent elements.
        /// </summary>
        private void FullScreenBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Toggles full screen from inside a user-initiated mouse event, which Silverlight requires
        /// for entering full screen. Content_FullScreenChanged then does the resizing.
        /// </summary>
        private void FullScreenBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            Application.Current.Host.Content.IsFullScreen = !Application.Current.Host.Content.IsFullScreen;
        }

        /// <summary>
        /// On entering full screen, the current size is saved, the control is resized to the host's
        /// actual size, that size goes into _x and _y, and the translation is multiplied by the
        /// width and height ratios. On leaving, the saved size is restored and the translation is
        /// divided by the same ratios. The first ratio is the width ratio and applies to X.
        /// Example: 640×480 to 1920×1080 gives ratios of 3 and 2.25, so X 10 becomes 30 and returns
        /// to 10 on exit.
        /// </summary>
        private void Content_FullScreenChanged(object sender, EventArgs e)
        {
            double ratioHeight = 1;
            double ratioWidth = 1;

            if (Application.Current.Host.Content.IsFullScreen == false)
            {
                // Full Screen 해제
                if (_bIsFullScreenBtnVisible == 1)
                {
                    // Full Screen 버튼 항상 표시 모드일 때 Full Screen 버튼 표시
                    FullScreenBtn.Visibility = Visibility.Visible;
                }
                else
                {
                    // Full Screen 버튼 마우스 오버 일 때만 표시 모드일 때 Full Screen 버튼 숨김
                    FullScreenBtn.Visibility = Visibility.Collapsed;
                }

                SetResolution(_lastWidth, _lastHeight);

                ratioHeight = _x / _lastWidth;
                ratioWidth = _y / _lastHeight;

                DigitalPTTranslateTransform.X /= ratioHeight;
                DigitalPTTranslateTransform.Y /= ratioWidth;
            }

            else
            {
                // Full Screen
                // Full Screen 버튼 항상 숨기기
                FullScreenBtn.Visibility = Visibility.Collapsed;

                _lastWidth = (int)Width;
                _lastHeight = (int)Height;
                SetResolution((int)Application.Current.Host.Content.ActualWidth, (int)Application.Current.Host.Content.ActualHeight);

                ratioHeight = Width / _lastWidth;
                ratioWidth = Height / _lastHeight;

                _x = Width;
                _y = Height;
                DigitalPTTranslateTransform.X *= ratioHeight;
                DigitalPTTranslateTransform.Y *= ratioWidth;
            }

            // 이벤트 Overlay의 크기 조정
            if (_eventrect != null)
            {
                _eventrect.Width = this.Width;
                _eventrect.Height = this.Height;
            }

            // In live mode the page's GetIVOverlay function is called after every full-screen
            // change, in either direction.
            if (_pageMode == PageMode.Live)
            {
                HtmlPage.Window.Invoke("GetIVOverlay");
            }
        }
        
        /// <summary>
        /// Frames go out on the jpegUUID channel and requests arrive on the snapUUID channel. If
        /// either name is NONE, neither channel is created and no requests are received. The
        /// handler is attached before Listen starts delivery.
        /// </summary>
        private void AddSnapshotLocalMessageHandlers()
        {
            if (Application.Current.Host.InitParams.ContainsKey("jpegUUID")) _jpegUUID = Application.Current.Host.InitParams["jpegUUID"];
            if (Application.Current.Host.InitParams.ContainsKey("snapUUID")) _snapUUID = Application.Current.Host.InitParams["snapUUID"];
            if (_jpegUUID.Equals(@"NONE") || _snapUUID.Equals("NONE")) return;
            _localMessageSender = new LocalMessageSender(_jpegUUID);
            _localMessageReceiver = new LocalMessageReceiver(_snapUUID);
            _localMessageReceiver.MessageReceived += _localMessageReceiver_MessageReceived;
            _localMessageReceiver.Listen();
        }

        /// <summary>
        /// Filled by the GetImage branch, then read and cleared by the send handler, so each
        /// JPEGSnapshotRequest needs its own GetImage first.
        /// </summary>
        string _capturedImgBase64Str = null;
        private void _localMessageReceiver_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // Renders through DigitalPTZTransformGroup at the control's current size, so the
            // digital pan and zoom appear in the snapshot. MJPEG streams use the JPEG viewer, and
            // other codecs use the other viewer.
            if (e.Message == "GetImage")
            {
                snapshot = new WriteableBitmap((int)this.Width, (int)this.Height);

                if (_videoCodecType == CodecType.MJPEG)
                    snapshot.Render(VNPJpgViewer, DigitalPTZTransformGroup);
                else
                    snapshot.Render(VNPViewer, DigitalPTZTransformGroup);

                snapshot.Invalidate();

                byte[] abytJpegFrame = MakeBitmap(snapshot);
                _capturedImgBase64Str = Convert.ToBase64String(abytJpegFrame, 0, abytJpegFrame.Length);

                abytJpegFrame = null;
                snapshot = null;

                System.Diagnostics.Debug.WriteLine("capture GetImageSuccess");

            }
            else if (e.Message == "JPEGSnapshotRequest")
            {
                // The worker only queues the send on the UI dispatcher with BeginInvoke. Join
                // therefore returns once the work is queued, and the chunks go out on the UI
                // thread after this handler returns.
                Thread sendCapturedImgThread = new Thread(CaptureImageSendThreadHandler);
                sendCapturedImgThread.IsBackground = true;
                sendCapturedImgThread.Start();
                sendCapturedImgThread.Join();
                sendCapturedImgThread = null;
            }
            else if (e.Message == "SaveEnd")
            {
                return;
            }
        }

        private void CaptureImageSendThreadHandler()
        {
            // Sends the stored string in 4096-character pieces, then any remainder, then EOS as
            // the end marker. Example: 10000 characters give pieces at 0 and 4096, then a
            // 1808-character tail at 8192, then EOS. An empty string sends only EOS.
            _snapshotHandler.Dispatcher.BeginInvoke(() =>
            {
                int readCount = 0;
                string capturedImgBase64StrToSend = null;
                for (int i = 0; i < (_capturedImgBase64Str.Length / 4096); i++)
                {
                    capturedImgBase64StrToSend = _capturedImgBase64Str.Substring(readCount, 4096);
                    _localMessageSender.SendAsync(capturedImgBase64StrToSend);
                    readCount = readCount + 4096;
                }
                if ((_capturedImgBase64Str.Length % 4096) != 0)
                {
                    capturedImgBase64StrToSend = _capturedImgBase64Str.Substring(readCount, (_capturedImgBase64Str.Length % 4096));
                    _localMessageSender.SendAsync(capturedImgBase64StrToSend);
                }
                _localMessageSender.SendAsync("EOS");

                _capturedImgBase64Str = null;
                capturedImgBase64StrToSend = null;
                GC.Collect();
            });
            System.Diagnostics.Debug.WriteLine("capture CaptureImageSendThreadHandler end");
        }
        
        /// <summary>
        /// Routes canvas mouse input to the page handlers and handles the wheel both inside the
        /// plugin, on LayoutRoot, and in the browser. The DOM handler is attached under
        /// DOMMouseScroll and onmousewheel, on both window and document, so either event name
        /// reaches OnMouseWheelTurned.
        /// </summary>
        private void AddePTZEventHandlers()
        {
            TransformCanvas.MouseRightButtonDown += TransformCanvas_MouseRightButtonDown;
            TransformCanvas.MouseLeftButtonDown += this.Page_MouseLeftButtonDown;
            TransformCanvas.MouseLeftButtonUp += this.Page_MouseLeftButtonUp;
            TransformCanvas.MouseMove += this.Page_MouseMove;

            LayoutRoot.MouseWheel += LayoutRoot_MouseWheel;

            TransformCanvas.MouseRightButtonUp += this.Page_MouseRightButtonUp;

            HtmlPage.Window.AttachEvent("DOMMouseScroll", this.OnMouseWheelTurned);
            HtmlPage.Window.AttachEvent("onmousewheel", this.OnMouseWheelTurned);
            HtmlPage.Document.AttachEvent("onmousewheel", this.OnMouseWheelTurned);
        }
    }
}
