// A virtual line of the IV rules: for now only the members its callers name (issue 8 gives it its behaviour).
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
    }
}
