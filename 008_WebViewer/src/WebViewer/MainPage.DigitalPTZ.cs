using System;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WebViewer
{
    // The digital zoom (e-PTZ) and the right-click menu: the handlers AddePTZEventHandlers and the XAML hook up, and
    // the zoom the page's calls reset.
    public partial class MainPage : UserControl
    {
        // zooms the picture (and what is drawn on it) by zoom about center
        private void Zoom(Point center, double zoom)
        {
            // The first child of DigitalPTZTransformGroup has to be the ScaleTransform, or this
            // cast throws. Panning is kept separately in DigitalPTTranslateTransform.
            ScaleTransform scale = (ScaleTransform)DigitalPTZTransformGroup.Children[0];
            scale.CenterX = center.X;
            scale.CenterY = center.Y;
            scale.ScaleX = zoom;
            scale.ScaleY = zoom;
        }

        // the picture as the camera sends it
        private void ChangeOriginalImage()
        {
            // At a scale of 1 the centre has no effect. The pan also goes back to
            // _originX/_originY, so nothing stays shifted.
            Zoom(new Point(0, -1), 1);
            _zoomValue = 1;
            DigitalPTTranslateTransform.X = _originX;
            DigitalPTTranslateTransform.Y = _originY;
        }

        private void LayoutRoot_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (_mouseMode != MouseControlMode.DIGIZOOM)
                return;

            e.Handled = true;
            // Each wheel event moves one step, whatever the size of Delta, kept within _min.._max.
            // For example, a turn down at 3 gives 2, and a turn up at _max stays at _max.
            _zoomValue = Math.Max(_min, Math.Min(_max, _zoomValue + (e.Delta > 0 ? 1 : -1)));
            // Reaching _min drops the pan as well as the scale.
            if (_zoomValue == _min)
                ChangeOriginalImage();
            else
                Zoom(e.GetPosition(TransformCanvas), _zoomValue);
        }

        // the page's own wheel events: while the wheel zooms the picture, the page does not scroll
        private void OnMouseWheelTurned(object sender, HtmlEventArgs args)
        {
            if (_mouseMode == MouseControlMode.DIGIZOOM)
                args.PreventDefault();
        }

        // dragging the zoomed picture
        private void Page_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a zoomed picture can be dragged.
            if (_mouseMode != MouseControlMode.DIGIZOOM || _zoomValue <= _min)
                return;

            // If the capture fails, IsMouseCapture stays false and mouse moves are ignored.
            IsMouseCapture = TransformCanvas.CaptureMouse();
            ClickPosition = e.GetPosition(LayoutRoot);
        }

        private void Page_MouseMove(object sender, MouseEventArgs e)
        {
            if (!IsMouseCapture)
                return;

            Point pt = e.GetPosition(LayoutRoot);
            // ClickPosition moves with each event, so each bit of movement counts once. A press at
            // x 100, then moves to 110 and 115, shifts the picture by 10 and then by 5.
            DigitalPTTranslateTransform.X += pt.X - ClickPosition.X;
            DigitalPTTranslateTransform.Y += pt.Y - ClickPosition.Y;
            ClickPosition = pt;
        }

        private void Page_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!IsMouseCapture)
                return;

            IsMouseCapture = false;
            TransformCanvas.ReleaseMouseCapture();
        }

        // the plug-in's own menu takes the place of Silverlight's
        private void TransformCanvas_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handling the right press keeps Silverlight's own menu from showing.
            e.Handled = true;
        }

        private void Page_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isRightClickMenuAvailable)
                return;

            Point pt = e.GetPosition(LayoutRoot);
            ContextMenu.Margin = new Thickness(pt.X, pt.Y, 0, 0);
            // Clearing the selection keeps the last chosen item from acting again on the next
            // click.
            ContextMenu.SelectedIndex = -1;
            ContextMenu.Visibility = Visibility.Visible;
        }

        private void ContextMenu_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        // area zoom on and off, and back through the area zoom's steps (step 0: where it began)
        private void ContextMenu_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            object item = ContextMenu.SelectedItem;
            // A click on any other item leaves the menu open.
            if (item != menu_areazoom && item != menu_close && item != menu_goto1x && item != menu_prev && item != menu_next)
                return;

            ContextMenu.Visibility = Visibility.Collapsed;
            if (item == menu_areazoom)
            {
                _azStart = true;
                DoAreaZoom();
            }
            else if (item == menu_close)
            {
                _azStart = false;
                DoLockDrawing();
            }
            else if (item == menu_goto1x)
                MoveToAreazoomStep(0);
            else if (item == menu_prev && _nPTZindex > 0)
                MoveToAreazoomStep(_nPTZindex - 1);
            else if (item == menu_next && _nPTZindex < 4 && _nStepZ[_nPTZindex + 1] != 0)
                MoveToAreazoomStep(_nPTZindex + 1);
        }

        private void MoveToAreazoomStep(int index)
        {
            _nPTZindex = index;
            SetAreaZoom(_nStepPT[index, 0], _nStepPT[index, 1], _nStepZ[index]);
        }
    }
}
