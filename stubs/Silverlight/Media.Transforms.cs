// Stand-in of the Silverlight runtime (System.Windows.Media): transforms and geometries that hold their values; a
// transform group and a geometry hold their parts. Nothing is drawn.
using System.Collections.ObjectModel;
using System.Windows.Markup;

namespace System.Windows.Media
{
    /// <summary>
    /// Transform values in this stub are plain properties, while Silverlight backs them with
    /// dependency properties that can be bound or animated.
    /// </summary>
    public abstract class Transform : DependencyObject { }

    public class TransformCollection : Collection<Transform> { }

    [ContentProperty("Children")]
    public sealed class TransformGroup : Transform
    {
        public TransformCollection Children { get; } = new TransformCollection();
    }

    public sealed class ScaleTransform : Transform
    {
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
        public double CenterX { get; set; }
        public double CenterY { get; set; }
    }

    public sealed class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public sealed class RotateTransform : Transform
    {
        public double Angle { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
    }

    public abstract class Geometry : DependencyObject
    {
        public Transform Transform { get; set; }
    }

    public sealed class GeometryCollection : Collection<Geometry> { }

    [ContentProperty("Children")]
    public sealed class GeometryGroup : Geometry
    {
        public GeometryCollection Children { get; } = new GeometryCollection();
    }

    public sealed class LineGeometry : Geometry
    {
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
    }

    public sealed class PathFigureCollection : Collection<PathFigure> { }

    [ContentProperty("Figures")]
    public sealed class PathGeometry : Geometry
    {
        public PathFigureCollection Figures { get; } = new PathFigureCollection();
    }

    public abstract class PathSegment : DependencyObject { }

    public sealed class PathSegmentCollection : Collection<PathSegment> { }

    [ContentProperty("Segments")]
    public sealed class PathFigure : DependencyObject
    {
        public Point StartPoint { get; set; }
        public PathSegmentCollection Segments { get; } = new PathSegmentCollection();
        public bool IsClosed { get; set; }
        public bool IsFilled { get; set; } = true;
    }

    public sealed class LineSegment : PathSegment
    {
        public Point Point { get; set; }
    }

    public sealed class PointCollection : Collection<Point> { }

    public sealed class PolyLineSegment : PathSegment
    {
        public PointCollection Points { get; set; } = new PointCollection();
    }
}

namespace System.Windows.Shapes
{
    using System.Windows.Media;

    public sealed class Path : Shape
    {
        /// <summary>
        /// Data is a plain property here, unlike Silverlight's dependency property, so it cannot be
        /// bound or animated.
        /// </summary>
        public Geometry Data { get; set; }
    }

    public sealed class Line : Shape
    {
        public double X1 { get; set; }
        public double Y1 { get; set; }
        public double X2 { get; set; }
        public double Y2 { get; set; }
    }

    public sealed class Ellipse : Shape { }
}
