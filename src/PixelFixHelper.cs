using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace PhotoViewer
{
    partial class PixelFixHelper
    {
        private FrameworkElement content;

        /// <summary>
        /// Moves Content by its own render transform, so that what places it in layout stays untouched.
        /// </summary>
        private TranslateTransform shift = new TranslateTransform();

        public PixelFixHelper(FrameworkElement Container, FrameworkElement Content)
        {
            this.content = Content;
            Content.RenderTransform = shift;
            // Runs the handler again each time the container's size changes.
            Container.SizeChanged += new SizeChangedEventHandler(FixElmt_SizeChanged);
        }

        private void FixElmt_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Content is placed by the layout that follows; fix it once that has run.
            content.Dispatcher.BeginInvoke(new Action(FixToDevicePixel), DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Shifts Content so that its top-left corner falls on a whole device pixel.
        /// </summary>
        private void FixToDevicePixel()
        {
            PresentationSource source = PresentationSource.FromVisual(content);
            if (source == null) return;
            Visual parent = (Visual)VisualTreeHelper.GetParent(content);
            Matrix toDevice = source.CompositionTarget.TransformToDevice;
            Point placed = parent.TransformToAncestor(source.RootVisual).Transform((Point)VisualTreeHelper.GetOffset(content));
            Point device = toDevice.Transform(placed);
            toDevice.Invert();
            Vector fix = toDevice.Transform(new Vector(Math.Round(device.X) - device.X, Math.Round(device.Y) - device.Y));
            shift.X = fix.X;
            shift.Y = fix.Y;
        }
    }
}
