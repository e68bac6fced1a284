/*
 * Shows pictures passed on the command line or picked in a file dialog, and also runs command
 * strings that PipeServer delivers while the window is open. A named mutex lets only the first
 * window start; later strings go through SplitCmd into ExecCmd, which hides, shows or closes the
 * window or hands the paths to photoView. When photoView reports that image data has loaded, the
 * window sizes and centers itself once per new path list, then sets the zoom range. Closing clears
 * the view and hides the window after a short timer rather than exiting.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Windows.Media.Animation;
using System.Diagnostics;
using PhotoViewer.Views;
using Application = System.Windows.Application;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace PhotoViewer
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Window size worked out for the first image of the current path list; zero until an image
        /// has loaded.
        /// </summary>
        private Size initSize = new Size { Width = 0, Height = 0 };
        /// <summary>
        /// Set by ExecCmd for each new path list and cleared after the next load sizes the window,
        /// so moving to the previous or next picture keeps the window size.
        /// </summary>
        private bool needReinitWndSize;
        /// <summary>
        /// Each tick of ResizeWndTimer_Tick grows the window by 2 in both directions; TimerCount
        /// counts those ticks.
        /// </summary>
        private DispatcherTimer ResizeWndTimer = new DispatcherTimer();
        /// <summary>
        /// Delays Hide by 100 ms after CloseWnd.
        /// </summary>
        private DispatcherTimer hideTimer = new DispatcherTimer();
        private PipeServer pipeSvr;
        /// <summary>
        /// Kept in a field so the named mutex stays referenced while the window lives.
        /// </summary>
        private Mutex preLoadMutex;
        private int TimerCount;
        public MainWindow()
        {
            bool createdNew;
            // createdNew is false when the named mutex already exists, so this window shuts the
            // application down before InitializeComponent runs.
            preLoadMutex = new Mutex(false, "QXPhotoViewerPreLoad", out createdNew);
            if (!createdNew)
            {
                Application.Current.Shutdown();
                return;
            }

            InitializeComponent();
            this.SizeChanged += MainWindow_SizeChanged;
            this.StateChanged += MainWindow_StateChanged;
            photoView.OnImageDataLoaded += photoView_OnImageDataLoaded;
            this.ResizeHelper = new WindowResizeHelper(this);
            // The 5-pixel transparent border on each side is added to the image size in
            // GetWndInitSize and taken off the window size in GetImageInitZoom.
            ResizeHelper.TransparentBorderWidth = 5;
            ResizeHelper.BorderWidth = 5;
            ResizeHelper.CornerWidth = 10;

            MaxWidth = SystemDisplayInfo.WorkingAreaWidth;
            MaxHeight = SystemDisplayInfo.WorkingAreaHeight;
            RenderOptions.SetBitmapScalingMode(photoView, BitmapScalingMode.HighQuality);

            hideTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            hideTimer.Tick += hideTimer_Tick;
            pipeSvr = new PipeServer();
            pipeSvr.OnCmdComing += pipeSvr_OnCmdComing;
            pipeSvr.Start();

            // GetInput returns null when the dialog is cancelled, and ExecCmd then shuts the
            // application down.
            string[] cmds = GetInput();
            ExecCmd(cmds);
        }
        /// <summary>
        /// Stays false until the first image has sized the window; MainWindow_SizeChanged ignores
        /// every event before that.
        /// </summary>
        private bool wndSizeInit;
        private void photoView_OnImageDataLoaded(object sender, EventArgs e)
        {
            if (needReinitWndSize)
            {

                initSize = GetWndInitSize(photoView.ImageWidth, photoView.ImageHeight);
                AdjustWndSize(initSize.Width, initSize.Height, photoView.ImageWidth, photoView.ImageHeight);
                // Centers in the working area; for example, a 1920-wide area and a 1010-wide
                // window give Left = 455.
                this.Left = (SystemDisplayInfo.WorkingAreaWidth - initSize.Width) / 2;
                this.Top = (SystemDisplayInfo.WorkingAreaHeight - initSize.Height) / 2;
                if (this.WindowState == WindowState.Normal)
                {
                    // Clip rectangle inset 1 pixel, with the two 5-pixel borders and the inset
                    // taken off each size, and corner radius 10; a 1010 x 610 window gives
                    // 1,1,998,598.
                    Rect wndRect=new Rect(1,1,this.Width-10-2,this.Height-10-2);
                    ImageHolder.Clip = new RectangleGeometry(wndRect,10,10);
                    Trace.WriteLine(wndRect); 
                }
                needReinitWndSize = false;
                wndSizeInit = true;
            }
            // Runs on every load, including ToPrev and ToNext, so the zoom range follows each
            // picture while the window size stays fixed.
            photoView.Pvm.MinZoom = GetMinZoom(this.Width, this.Height, photoView.ImageWidth, photoView.ImageHeight);
            photoView.Pvm.Zoom = GetImageInitZoom(photoView.ImageWidth, photoView.ImageHeight);
            photoView.SetCenter();
        }

        private double GetImageInitZoom(double ImageWidth, double ImageHeight)
        {
            // Fit ratio inside the borders, capped at 1 so small pictures are not enlarged; a 1010
            // x 610 window and a 2000 x 1200 image give 1000/2000 and 600/1200, so 0.5.
            double ratioH = (this.Width - ResizeHelper.TransparentBorderWidth * 2) / ImageWidth;
            double ratioV = (this.Height - ResizeHelper.TransparentBorderWidth * 2) / ImageHeight;
            return Math.Min(1, Math.Min(ratioH, ratioV));
        }

        private void pipeSvr_OnCmdComing(object sender, PipeCmdArgs e)
        {

            ExecCmd(e.Cmd);
        }

        private void ExecCmd(string Cmd)
        {
            string[] cmds = SplitCmd(Cmd);
            ExecCmd(cmds);
        }

        /// <summary>
        /// A null array (cancelled dialog or empty command string) shuts the application down and
        /// an empty one is ignored; otherwise the first item is checked case-insensitively for
        /// -hide, -show or -close, and anything else makes the whole array image paths.
        /// </summary>
        private void ExecCmd(string[] Params)
        {
            if (Params == null)
            {
                Application.Current.Shutdown();
                return;
            }
            if (Params.GetLength(0) == 0) return;
            if (Params[0].ToLower() == "-hide")
            {
                this.Hide();
                return;
            }
            if (Params[0].ToLower() == "-show")
            {
                this.Show();
                return;
            }
            if (Params[0].ToLower() == "-close")
            {
                Application.Current.Shutdown();
                return;
            }
            needReinitWndSize = true;
            photoView.ImagePaths = Params;
            photoView.SetCenter();
            // The arrow buttons appear only when more than one path was given.
            if (Params.GetLength(0) <= 1)
            {
                this.TurnLeft.Visibility = Visibility.Hidden;
                this.TurnRight.Visibility = Visibility.Hidden;
            }
            else
            {
                this.TurnLeft.Visibility = Visibility.Visible;
                this.TurnRight.Visibility = Visibility.Visible;
            }
            // Makes a previously hidden window visible again for the new pictures.
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Splits on double quotes: even-indexed pieces are outside quotes and are split on spaces,
        /// odd-indexed ones are kept whole. For example, -show "C:\a b.jpg" x becomes the pieces "
        /// -show ", "C:\a b.jpg" and " x ", then -show, C:\a b.jpg and x. The added spaces mean a
        /// leading quote leaves a non-empty first piece, so RemoveEmptyEntries does not shift that
        /// even/odd count.
        /// </summary>
        public string[] SplitCmd(string Cmd)
        {
            if (string.IsNullOrEmpty(Cmd)) return null;
            Cmd = " " + Cmd + " ";
            List<string> AllParams = new List<string>();
            string[] SplitByStrPre = Cmd.Split(new char[] { '"' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < SplitByStrPre.GetLength(0); i++)
            {
                if (i % 2 == 0)
                {
                    string[] strs = SplitByStrPre[i].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    AllParams.AddRange(strs);
                }
                else
                {
                    AllParams.Add(SplitByStrPre[i].Trim());
                }
            }

            return AllParams.ToArray();
        }

        private void MainWnd_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void AdjustWndSize(double WndNowWidth, double WndNowHeight, double ImageWidth, double ImageHeight)
        {
            // Keeps the even part of each window size and adds the image size's parity, so window
            // minus image is even: a 1011-wide window becomes 1010 for a 2000-wide image and 1011
            // for a 2001-wide one.
            Width = 2 * ((int)(WndNowWidth / 2)) + (int)(ImageWidth % 2);
            Height = 2 * ((int)(WndNowHeight / 2)) + (int)(ImageHeight % 2);
        }
        private Size GetWndInitSize(double ImageWidth, double ImageHeight)
        {
            Size init = new Size();
            // Image plus both borders, capped at 90% of the working area and raised to
            // MinWidth/MinHeight; an 800 x 600 image gives 810 x 610, and a 4000 x 3000 image on a
            // 1920 x 1040 area gives 1728 x 936.
            double WndMaxWidth = ImageWidth + this.ResizeHelper.TransparentBorderWidth * 2;
            double WndMaxHeight = ImageHeight + this.ResizeHelper.TransparentBorderWidth * 2;
            init.Width = Math.Min(WndMaxWidth, SystemDisplayInfo.WorkingAreaWidth * 0.9);
            init.Height = Math.Min(WndMaxHeight, SystemDisplayInfo.WorkingAreaHeight * 0.9);
            init.Width = Math.Max(init.Width, MinWidth);
            init.Height = Math.Max(init.Height, MinHeight);
            return init;
        }

        /// <summary>
        /// Half the fit ratio, never above 0.2; a 1010 x 610 window and a 2000 x 1200 image give
        /// 0.505 / 2 = 0.2525, so 0.2.
        /// </summary>
        private double GetMinZoom(double WndWidth, double WndHeight, double ImageWidth, double ImageHeight)
        {
            double ratioH = WndWidth / ImageWidth;
            double ratioV = WndHeight / ImageHeight;
            return Math.Min(Math.Min(ratioH, ratioV) / 2, 0.2);
        }

        /// <summary>
        /// Window bounds in the window's own coordinates, starting at 0,0.
        /// </summary>
        public Rect WndRect
        {
            get
            {
                return new Rect(0, 0, ActualWidth, ActualHeight);
            }
        }

        public WindowResizeHelper ResizeHelper
        {
            get;
            set;
        }

        /// <summary>
        /// Steps of 2 keep the size parity set by AdjustWndSize; starting from zero, the timer
        /// stops on the twelfth tick, when TimerCount has reached 11.
        /// </summary>
        private void ResizeWndTimer_Tick(object sender, EventArgs e)
        {
            Width += 2;
            Height += 2;
            if (TimerCount > 10)
            {
                TimerCount = 0;
                ResizeWndTimer.Stop();
            }
            TimerCount++;
        }

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            e.Handled = true;
            // Ignores size changes until the first image has sized the window.
            if (!wndSizeInit) return;
            if (this.WindowState == WindowState.Normal)
            {
                // Only a normal-state window has its size snapped; applying AdjustWndSize again to
                // a snapped size gives the same size, so the SizeChanged it raises settles.
                AdjustWndSize(e.NewSize.Width, e.NewSize.Height, photoView.ImageWidth, photoView.ImageHeight);
            }
            // Here the clip follows ImageHolder's actual size, not the window size used on load.
            Rect wndRect = new Rect(1,1,ImageHolder.ActualWidth-2,ImageHolder.ActualHeight-2);
            ImageHolder.Clip = new RectangleGeometry(wndRect, 10, 10);

            Trace.WriteLine(wndRect); 
        }

        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            // Any state other than Normal, including Minimized, shows the button as checked.
            MaxWnd.IsChecked = WindowState == WindowState.Normal ? false : true;
        }

        private string[] GetInput()
        {
            // The first argument is the program itself, so only the rest are taken as paths.
            string[] Args = Environment.GetCommandLineArgs();
            if (Args.GetLength(0) > 1)
            {
                string[] files = new string[Args.GetLength(0) - 1];
                Array.Copy(Args, 1, files, 0, files.GetLength(0));
                return files;
            }
            else
            {
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Multiselect = true;
                ofd.Title = "打开图片";
                if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    return ofd.FileNames;
                }
                else return null;
            }
        }

        private void Window_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicks on the toolbar buttons must not close the window.
            if (this.TurnLeft.IsMouseOver
                || this.TurnRight.IsMouseOver
                || this.FillOrOri.IsMouseOver
                || this.MaxWnd.IsMouseOver
                || this.Save.IsMouseOver) return;
            CloseWnd();

        }

        /// <summary>
        /// Does not exit: it clears the picture, hides the window through hideTimer and returns a
        /// maximized window to Normal.
        /// </summary>
        private void CloseWnd()
        {
            photoView.Clear();
            hideTimer.Start();
            if (this.MaxWnd.IsChecked == true)
            {
                this.MaxWnd.IsChecked = false;
                WindowState = WindowState.Normal;
            }
        }

        private void hideTimer_Tick(object sender, EventArgs e)
        {
            hideTimer.Stop();
            Hide();
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void border_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Title = "另存为图片";
            // Suffix is the text after the last dot of CurPath, or empty when there is no dot.
            int idx = photoView.CurPath.LastIndexOf('.');
            string suffix;
            if (idx != -1)
            {
                suffix = photoView.CurPath.Substring(idx + 1);
            }
            else
            {
                suffix = string.Empty;
            }
            // Name is a fixed prefix, a timestamp down to milliseconds, the dot from the format
            // string and the suffix, so an empty suffix leaves a trailing dot.
            sfd.FileName = "企信图片" + DateTime.Now.ToString("yyyyMMddHHmmssfff.") + suffix;
            sfd.DefaultExt = suffix;
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // The picture is read whole before the destination is opened, which may be the same file.
                    byte[] buff;
                    // Reads Pvm.CurrentImagePath, while the suffix above came from CurPath.
                    using (FileStream fs = new FileStream(photoView.Pvm.CurrentImagePath, FileMode.Open, FileAccess.Read))
                    {
                        long len = fs.Length;
                        buff = new byte[len];
                        fs.Read(buff, 0, (int)len);
                    }
                    using (FileStream wfs = new FileStream(sfd.FileName, FileMode.Create))
                    {
                        wfs.Write(buff, 0, buff.Length);
                    }
                }
                catch (Exception ex)
                {
                    // Any read or write failure is shown in a message box and the save is dropped.
                    System.Windows.MessageBox.Show("图片保存失败：" + ex.Message, "另存为图片");
                }
            }
        }

        /// <summary>  
        /// 取得文件名  
        /// </summary>  
        /// <param name="filepath">全路径名称</param>  
        /// <returns>文件名</returns>  
        public static string ExtractFilename(string filepath)
        {
            // Only backslash counts as a separator: a trailing backslash gives "", no backslash
            // returns the input, and C:\pics\a.jpg gives a.jpg.
            if (filepath.Trim().EndsWith("\\"))
                return "";

            int pos1 = filepath.LastIndexOf('\\');
            if (pos1 == -1)
                return filepath;

            return filepath.Substring(pos1 + 1);
        }

        private void TurnLeft_Click(object sender, RoutedEventArgs e)
        {
            this.photoView.ToPrev();
            e.Handled = true;
        }

        private void TurnRight_Click(object sender, RoutedEventArgs e)
        {
            this.photoView.ToNext();
            e.Handled = true;
        }

        private void FillOrOri_Click(object sender, RoutedEventArgs e)
        {
            // Toggles: at exactly zoom 1 the picture fills ImageHolder, and at any other zoom it
            // returns to original size.
            if (photoView.Pvm.Zoom == 1)
            {
                photoView.SetZoomToFill(ImageHolder.RenderSize);
            }
            else
            {
                photoView.ResetToOriginal();
            }
            e.Handled = true;
        }

        private void MaxWnd_Click(object sender, RoutedEventArgs e)
        {
            // A minimized window matches neither branch and is left unchanged.
            if (WindowState == WindowState.Normal)
            {
                WindowState = WindowState.Maximized;
            }
            else if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
            e.Handled = true;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Same path as a double-click: clear, then hide.
            CloseWnd();
        }
    }
}
