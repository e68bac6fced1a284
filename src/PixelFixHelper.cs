using System.Windows;

namespace PhotoViewer
{
    partial class PixelFixHelper
    {
        public PixelFixHelper(FrameworkElement Container, FrameworkElement Content)
        {
            // Runs the handler again each time the container's size changes.
            Container.SizeChanged += new SizeChangedEventHandler(FixElmt_SizeChanged);
        }
    }
}
