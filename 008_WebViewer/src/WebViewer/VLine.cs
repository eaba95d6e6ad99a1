// A virtual line of the IV rules: two points, drawn as a path, with up to two direction arrows.
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WebViewer
{
    public class VLine
    {
        public int id;
        public Path _polygonPath2;
        public PathGeometry _pg2;
        public PathFigure _pf2;
        public LineSegment[] _polyline2;
        public Line _tempLine2;
        public int _polylineCount2;
        public Point _tempPt2;
        public bool _isValid;
        public bool _vl_rt;
        public bool _vl_lt;
        public Path[] _ObjectArrow;
        public int _ArrowCount;

        public VLine()
        {
            _polygonPath2 = new Path();
            _pg2 = new PathGeometry();
            _pf2 = new PathFigure();
            _polyline2 = new LineSegment[2];
            _tempLine2 = new Line();
            _polylineCount2 = 0;
            _tempPt2 = new Point();
            _ObjectArrow = new Path[2];
            _ArrowCount = 0;
        }
    }
}
