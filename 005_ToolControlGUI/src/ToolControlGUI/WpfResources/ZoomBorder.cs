/*
 * Gives whatever child is set a scale transform followed by a translate transform, and afterwards
 * changes only those two objects on mouse input. The mouse wheel zooms around the pointer. The
 * left button drags the child while the child holds mouse capture, using the start point and
 * translate saved on button down. Zooming out below scale 1, or a right click, resets both
 * transforms.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ToolControlGUI.WpfResources
{
    //  A border whose child zooms with the mouse wheel and pans with the left button; a right click resets it
    public class ZoomBorder : Border
    {
        private readonly ScaleTransform mScale = new ScaleTransform();
        private readonly TranslateTransform mTranslate = new TranslateTransform();
        private Point mStart;
        private Point mOrigin;

        public ZoomBorder()
        {
            // Keeps a zoomed or panned child from drawing outside the border.
            ClipToBounds = true;
        }

        public override UIElement Child
        {
            get { return base.Child; }
            set
            {
                if (value != null)
                {
                    // The scale comes before the translate, so the translation is in screen units
                    // and is not itself scaled.
                    var group = new TransformGroup();
                    group.Children.Add(mScale);
                    group.Children.Add(mTranslate);
                    value.RenderTransform = group;
                    // The origin at the top left matches the zoom math in OnMouseWheel, which
                    // scales about the child's point 0,0.
                    value.RenderTransformOrigin = new Point(0, 0);
                }
                base.Child = value;
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (Child == null)
            {
                return;
            }
            // Each notch zooms by a factor of 1.2, in or out.
            double zoom = e.Delta > 0 ? 1.2 : 1 / 1.2;
            // Zooming out past scale 1 snaps back to the unzoomed, unpanned view, so from scale 1
            // any notch out resets.
            if (e.Delta < 0 && mScale.ScaleX * zoom < 1)
            {
                Reset();
                return;
            }
            // This is the point under the pointer in the child's own units. Absolute is where that
            // point now sits on screen, and the new translate keeps it there. With scale 1,
            // translate 0 and the pointer at x 100, zooming to 1.2 gives a translate of 100 - 120
            // = -20.
            Point relative = e.GetPosition(Child);
            double absoluteX = relative.X * mScale.ScaleX + mTranslate.X;
            double absoluteY = relative.Y * mScale.ScaleY + mTranslate.Y;
            mScale.ScaleX *= zoom;
            mScale.ScaleY *= zoom;
            mTranslate.X = absoluteX - relative.X * mScale.ScaleX;
            mTranslate.Y = absoluteY - relative.Y * mScale.ScaleY;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (Child != null)
            {
                mStart = e.GetPosition(this);
                // The translate at the start of the drag; each move adds the pointer's offset to
                // it.
                mOrigin = new Point(mTranslate.X, mTranslate.Y);
                Cursor = Cursors.Hand;
                // Capture keeps move events reaching the child when the pointer leaves the border,
                // and IsMouseCaptured is what marks a drag as active.
                Child.CaptureMouse();
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (Child != null)
            {
                Child.ReleaseMouseCapture();
                Cursor = Cursors.Arrow;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (Child != null && Child.IsMouseCaptured)
            {
                // The offset is measured in the border's coordinates, so the child's own
                // transforms do not affect it.
                Vector v = mStart - e.GetPosition(this);
                mTranslate.X = mOrigin.X - v.X;
                mTranslate.Y = mOrigin.Y - v.Y;
            }
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown(e);
            Reset();
        }

        private void Reset()
        {
            mScale.ScaleX = 1;
            mScale.ScaleY = 1;
            mTranslate.X = 0;
            mTranslate.Y = 0;
        }
    }
}
