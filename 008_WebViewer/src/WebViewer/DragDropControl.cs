// Drags an object-size rectangle on the canvas: for now only the member its callers name (issue 8 gives it its behaviour).
using System.Windows;
using System.Windows.Controls;

namespace WebViewer
{
    public class DragDropControl
    {
        public void SetTarget(Canvas canvas, UIElement target)
        {
        }
    }
}
