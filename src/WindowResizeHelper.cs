using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace PhotoViewer
{
    /// <summary>
    /// Resizes a window that has no system frame by the edges and corners of its visible body.
    /// </summary>
    public class WindowResizeHelper
    {
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_SIZE = 0xF000;

        /// <summary>
        /// The cursor for each SC_SIZE direction: none, left, right, top, top-left, top-right, bottom, bottom-left, bottom-right.
        /// </summary>
        private static readonly Cursor[] SizeCursors =
        {
            null, Cursors.SizeWE, Cursors.SizeWE, Cursors.SizeNS, Cursors.SizeNWSE,
            Cursors.SizeNESW, Cursors.SizeNS, Cursors.SizeNESW, Cursors.SizeNWSE
        };

        private Window window;
        private double transparentBorderWidth;

        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        public WindowResizeHelper(Window window)
        {
            this.window = window;
            window.PreviewMouseMove += Window_PreviewMouseMove;
            window.PreviewMouseLeftButtonDown += Window_PreviewMouseLeftButtonDown;
        }

        /// <summary>
        /// The transparent margin round the window's content.
        /// </summary>
        public double TransparentBorderWidth
        {
            get { return transparentBorderWidth; }
            set
            {
                transparentBorderWidth = value;
                ((FrameworkElement)window.Content).Margin = new Thickness(value);
            }
        }

        /// <summary>
        /// How far into the visible body an edge resizes.
        /// </summary>
        public double BorderWidth { get; set; }

        /// <summary>
        /// How far along an edge from its corner a point resizes both ways.
        /// </summary>
        public double CornerWidth { get; set; }

        /// <summary>
        /// The SC_SIZE direction for a point of the window, 0 where it does not resize.
        /// </summary>
        private int GetSizeDirection(Point p)
        {
            if (window.WindowState != WindowState.Normal) return 0;
            double edge = TransparentBorderWidth + BorderWidth;
            double corner = TransparentBorderWidth + CornerWidth;
            double w = window.ActualWidth;
            double h = window.ActualHeight;
            bool left = p.X < edge, right = p.X > w - edge, top = p.Y < edge, bottom = p.Y > h - edge;
            if (top || bottom)
            {
                left = p.X < corner;
                right = p.X > w - corner;
            }
            if (left || right)
            {
                top = p.Y < corner;
                bottom = p.Y > h - corner;
            }
            return (left ? 1 : right ? 2 : 0) + (top ? 3 : bottom ? 6 : 0);
        }

        private void Window_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            window.Cursor = SizeCursors[GetSizeDirection(e.GetPosition(window))];
        }

        private void Window_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int direction = GetSizeDirection(e.GetPosition(window));
            if (direction == 0) return;
            SendMessage(new WindowInteropHelper(window).Handle, WM_SYSCOMMAND, (IntPtr)(SC_SIZE + direction), IntPtr.Zero);
            e.Handled = true;
        }
    }
}
