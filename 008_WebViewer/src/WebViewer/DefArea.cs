// DefArea as src/WebViewer/MainPage.2.xaml.cs (another product variant, out of the build) has it.
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WebViewer
{
    /// <summary>
    /// A plain holder for one defined area, with public fields only: the path, geometry and figure
    /// that draw it, its segments, a temporary line and point, and its event-rule flags.
    /// </summary>
    public class DefArea
    {
        public int id;
        public System.Windows.Shapes.Path _polygonPath;
        public PathGeometry _pg;
        public PathFigure _pf;
        public System.Windows.Media.LineSegment[] _polyline;
        public Line _tempLine;
        public int _polylineCount;
        public Point _tempPt;
        /// <summary>
        /// The area starts out invalid until other code marks it valid.
        /// </summary>
        public bool _isValid = false;
        public int token = 0;
        public bool _defArea_entering = false;
        public bool _defArea_exiting = false;
        public bool _defArea_appearing = false;
        public bool _defArea_disappearing = false;

        public DefArea()
        {
            _polygonPath = new System.Windows.Shapes.Path();
            _pg = new PathGeometry();
            _pf = new PathFigure();
            // There is room for four line segments, and _polylineCount, which starts at 0, counts
            // the ones in use.
            _polyline = new LineSegment[4];
            _tempLine = new Line();
            _polylineCount = 0;
            _tempPt = new Point();
            token = 0;
        }
    }
}
