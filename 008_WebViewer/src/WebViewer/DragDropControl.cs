// Lets the user drag an element (the object-size rectangles) about a canvas: pressed on the element, it follows the
// mouse over the canvas until the button is released.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WebViewer
{
    public class DragDropControl
    {
        private Canvas _canvas;
        private UIElement _target;
        private bool _isDragging = false;
        private Point _grabPt;

        public void SetTarget(Canvas canvas, UIElement target)
        {
            _canvas = canvas;
            _target = target;
            _target.MouseLeftButtonDown += Target_MouseLeftButtonDown;
            _canvas.MouseMove += Canvas_MouseMove;
            _canvas.MouseLeftButtonUp += Canvas_MouseLeftButtonUp;
        }

        private void Target_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isDragging = _target.CaptureMouse();
            _grabPt = e.GetPosition(_target);
        }

        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isDragging)
                return;

            Point pt = e.GetPosition(_canvas);
            Canvas.SetLeft(_target, pt.X - _grabPt.X);
            Canvas.SetTop(_target, pt.Y - _grabPt.Y);
        }

        private void Canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isDragging)
                return;

            _isDragging = false;
            _target.ReleaseMouseCapture();
        }
    }
}
