/*
 * Reads the screen's logical DPI through Win32 GDI calls, and converts the primary screen's
 * working area from pixels into 96-DPI device-independent units.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;

namespace PhotoViewer
{
    public class SystemDisplayInfo
    {
        private const int LOGPIXELSX = 88;
        private const int LOGPIXELSY = 90;

        [DllImport("user32.dll")]
        static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDc);

        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(
        IntPtr hdc, // handle to DC
        int nIndex // index of capability
        );

        public static int ScreenDpiX
        {
            get {
                // Each read takes the whole-screen device context and releases it right after, so
                // the value reflects the DPI at call time.
                IntPtr hdc = GetDC(IntPtr.Zero);
                int dpi = GetDeviceCaps(hdc, LOGPIXELSX);
                ReleaseDC(IntPtr.Zero, hdc);
                return dpi;
            }
        }

        public static int ScreenDpiY
        {
            get
            {
                IntPtr hdc = GetDC(IntPtr.Zero);
                int dpi = GetDeviceCaps(hdc, LOGPIXELSY);
                ReleaseDC(IntPtr.Zero, hdc);
                return dpi;
            }
        }

        public static int WorkingAreaWidth
        {
            get
            {
                // Integer math: a 1920-pixel-wide working area at 144 DPI gives 1920 * 96 / 144 =
                // 1280 units; the multiply comes first, so the division truncates only once.
                return Screen.PrimaryScreen.WorkingArea.Width * 96 / SystemDisplayInfo.ScreenDpiX;
            }
        }

        public static int WorkingAreaHeight
        {
            get
            {
                return Screen.PrimaryScreen.WorkingArea.Height * 96 / SystemDisplayInfo.ScreenDpiY;
            }
        }
    }
}
