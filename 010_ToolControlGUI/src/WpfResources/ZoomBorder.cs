using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ToolControlGUI.WpfResources
{
    /// <summary>
    /// A border whose child can be zoomed with the mouse wheel and moved by dragging with the left
    /// button; a right click puts it back.
    /// </summary>
    public class ZoomBorder : Border
    {
        private Point mOrigin;
        private Point mStart;

        public override UIElement Child
        {
            get { return base.Child; }
            set
            {
                if (value != null && value != base.Child)
                {
                    var group = new TransformGroup();
                    group.Children.Add(new ScaleTransform());
                    group.Children.Add(new TranslateTransform());
                    value.RenderTransform = group;
                    value.RenderTransformOrigin = new Point(0.0, 0.0);
                }
                base.Child = value;
            }
        }

        public ZoomBorder()
        {
            ClipToBounds = true;
            MouseWheel += OnMouseWheel;
            MouseLeftButtonDown += OnMouseLeftButtonDown;
            MouseLeftButtonUp += (sender, e) => { Child?.ReleaseMouseCapture(); Cursor = Cursors.Arrow; };
            MouseMove += OnMouseMove;
            PreviewMouseRightButtonDown += (sender, e) => Reset();
        }

        private ScaleTransform Scale => (Child?.RenderTransform as TransformGroup)?.Children.OfType<ScaleTransform>().First();

        private TranslateTransform Translate => (Child?.RenderTransform as TransformGroup)?.Children.OfType<TranslateTransform>().First();

        public void Reset()
        {
            if (Scale == null)
                return;
            Scale.ScaleX = 1.0;
            Scale.ScaleY = 1.0;
            Translate.X = 0.0;
            Translate.Y = 0.0;
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Scale == null)
                return;
            double zoom = e.Delta > 0 ? .2 : -.2;
            if (zoom < 0 && (Scale.ScaleX < .4 || Scale.ScaleY < .4))
                return;

            Point relative = e.GetPosition(Child);
            double absoluteX = relative.X * Scale.ScaleX + Translate.X;
            double absoluteY = relative.Y * Scale.ScaleY + Translate.Y;
            Scale.ScaleX += zoom;
            Scale.ScaleY += zoom;
            // Keeps the point under the mouse where it is.
            Translate.X = absoluteX - relative.X * Scale.ScaleX;
            Translate.Y = absoluteY - relative.Y * Scale.ScaleY;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Translate == null)
                return;
            mStart = e.GetPosition(this);
            mOrigin = new Point(Translate.X, Translate.Y);
            Cursor = Cursors.Hand;
            Child.CaptureMouse();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Child != null && Child.IsMouseCaptured)
            {
                Vector moved = mStart - e.GetPosition(this);
                Translate.X = mOrigin.X - moved.X;
                Translate.Y = mOrigin.Y - moved.Y;
            }
        }
    }
}
