// Generated as Silverlight's build generates it from MainPage.xaml.
namespace WebViewer
{
    public partial class MainPage : System.Windows.Controls.UserControl
    {
        internal System.Windows.Controls.Grid LayoutRoot;
        internal System.Windows.Shapes.Rectangle ViewerBackGround;
        internal System.Windows.Controls.Canvas TransformCanvas;
        internal System.Windows.Media.TransformGroup DigitalPTZTransformGroup;
        internal System.Windows.Media.TranslateTransform DigitalPTTranslateTransform;
        internal System.Windows.Controls.MediaElement VNPViewer;
        internal System.Windows.Controls.Image VNPJpgViewer;
        internal System.Windows.Shapes.Rectangle EntireRuleRect;
        internal System.Windows.Shapes.Ellipse areazoom_dot;
        internal System.Windows.Controls.MediaElement VNPSound;
        internal System.Windows.Shapes.Rectangle PanLimitStartArea;
        internal System.Windows.Shapes.Rectangle PanLimitEndArea;
        internal System.Windows.Shapes.Rectangle TiltLimitStartArea;
        internal System.Windows.Shapes.Rectangle TiltLimitEndArea;
        internal System.Windows.Controls.TextBlock PTZLimitStartTxtArea;
        internal System.Windows.Controls.TextBlock PTZLimitEndTxtArea;
        internal System.Windows.Controls.TextBlock TimeDisplay;
        internal System.Windows.Controls.TextBlock TemperatureDisplay;
        internal System.Windows.Controls.Image TalkBtn;
        internal System.Windows.Controls.Image ListenBtn;
        internal System.Windows.Controls.Image FullScreenBtn;
        internal System.Windows.Controls.ListBox ContextMenu;
        internal System.Windows.Controls.ListBoxItem menu_areazoom;
        internal System.Windows.Controls.ListBoxItem menu_close;
        internal System.Windows.Controls.ListBoxItem menu_goto1x;
        internal System.Windows.Controls.ListBoxItem menu_prev;
        internal System.Windows.Controls.ListBoxItem menu_next;
        internal System.Windows.Controls.ComboBox PresetListComboBox;

        private bool _contentLoaded;

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/WebViewer;component/MainPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.ViewerBackGround = ((System.Windows.Shapes.Rectangle)(this.FindName("ViewerBackGround")));
            this.TransformCanvas = ((System.Windows.Controls.Canvas)(this.FindName("TransformCanvas")));
            this.DigitalPTZTransformGroup = ((System.Windows.Media.TransformGroup)(this.FindName("DigitalPTZTransformGroup")));
            this.DigitalPTTranslateTransform = ((System.Windows.Media.TranslateTransform)(this.FindName("DigitalPTTranslateTransform")));
            this.VNPViewer = ((System.Windows.Controls.MediaElement)(this.FindName("VNPViewer")));
            this.VNPJpgViewer = ((System.Windows.Controls.Image)(this.FindName("VNPJpgViewer")));
            this.EntireRuleRect = ((System.Windows.Shapes.Rectangle)(this.FindName("EntireRuleRect")));
            this.areazoom_dot = ((System.Windows.Shapes.Ellipse)(this.FindName("areazoom_dot")));
            this.VNPSound = ((System.Windows.Controls.MediaElement)(this.FindName("VNPSound")));
            this.PanLimitStartArea = ((System.Windows.Shapes.Rectangle)(this.FindName("PanLimitStartArea")));
            this.PanLimitEndArea = ((System.Windows.Shapes.Rectangle)(this.FindName("PanLimitEndArea")));
            this.TiltLimitStartArea = ((System.Windows.Shapes.Rectangle)(this.FindName("TiltLimitStartArea")));
            this.TiltLimitEndArea = ((System.Windows.Shapes.Rectangle)(this.FindName("TiltLimitEndArea")));
            this.PTZLimitStartTxtArea = ((System.Windows.Controls.TextBlock)(this.FindName("PTZLimitStartTxtArea")));
            this.PTZLimitEndTxtArea = ((System.Windows.Controls.TextBlock)(this.FindName("PTZLimitEndTxtArea")));
            this.TimeDisplay = ((System.Windows.Controls.TextBlock)(this.FindName("TimeDisplay")));
            this.TemperatureDisplay = ((System.Windows.Controls.TextBlock)(this.FindName("TemperatureDisplay")));
            this.TalkBtn = ((System.Windows.Controls.Image)(this.FindName("TalkBtn")));
            this.ListenBtn = ((System.Windows.Controls.Image)(this.FindName("ListenBtn")));
            this.FullScreenBtn = ((System.Windows.Controls.Image)(this.FindName("FullScreenBtn")));
            this.ContextMenu = ((System.Windows.Controls.ListBox)(this.FindName("ContextMenu")));
            this.menu_areazoom = ((System.Windows.Controls.ListBoxItem)(this.FindName("menu_areazoom")));
            this.menu_close = ((System.Windows.Controls.ListBoxItem)(this.FindName("menu_close")));
            this.menu_goto1x = ((System.Windows.Controls.ListBoxItem)(this.FindName("menu_goto1x")));
            this.menu_prev = ((System.Windows.Controls.ListBoxItem)(this.FindName("menu_prev")));
            this.menu_next = ((System.Windows.Controls.ListBoxItem)(this.FindName("menu_next")));
            this.PresetListComboBox = ((System.Windows.Controls.ComboBox)(this.FindName("PresetListComboBox")));
        }
    }
}
