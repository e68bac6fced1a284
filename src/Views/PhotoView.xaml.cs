using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PhotoViewer.Views
{
    /// <summary>
    /// Shows the current picture of its view model, centred at the view model's zoom.
    /// </summary>
    public partial class PhotoView : UserControl
    {
        /// <summary>
        /// How much one notch of the mouse wheel zooms in or out.
        /// </summary>
        private const double ZoomStep = 1.2;

        public PhotoView()
        {
            InitializeComponent();
            Pvm = new PhotoViewModel();
            Pvm.PropertyChanged += Pvm_PropertyChanged;
            new PixelFixHelper(canvas, image);
        }

        /// <summary>
        /// Raised each time a picture has loaded and ImageWidth and ImageHeight hold its size.
        /// </summary>
        public event EventHandler OnImageDataLoaded;

        public PhotoViewModel Pvm { get; private set; }

        /// <summary>
        /// The pictures to show; shows the first.
        /// </summary>
        public string[] ImagePaths
        {
            get { return Pvm.ImagePaths; }
            set { Pvm.ImagePaths = value; }
        }

        public string CurPath
        {
            get { return Pvm.CurrentImagePath; }
        }

        public double ImageWidth
        {
            get { return image.PixelWidth; }
        }

        public double ImageHeight
        {
            get { return image.PixelHeight; }
        }

        public void ToPrev()
        {
            Pvm.ToPrev();
        }

        public void ToNext()
        {
            Pvm.ToNext();
        }

        /// <summary>
        /// Puts the middle of the picture at the middle of the view.
        /// </summary>
        public void SetCenter()
        {
            Canvas.SetLeft(image, (canvas.ActualWidth - image.Width) / 2);
            Canvas.SetTop(image, (canvas.ActualHeight - image.Height) / 2);
        }

        /// <summary>
        /// The largest zoom at which the whole picture fits size, centred.
        /// </summary>
        public void SetZoomToFill(Size size)
        {
            Pvm.Zoom = Math.Min(size.Width / ImageWidth, size.Height / ImageHeight);
        }

        /// <summary>
        /// One picture pixel per unit, centred.
        /// </summary>
        public void ResetToOriginal()
        {
            Pvm.Zoom = 1;
        }

        /// <summary>
        /// Drops the shown picture and stops its animation.
        /// </summary>
        public void Clear()
        {
            image.Load(null);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            Pvm.Zoom *= e.Delta > 0 ? ZoomStep : 1 / ZoomStep;
            e.Handled = true;
        }

        private void Pvm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentImagePath")
            {
                image.Load(Pvm.CurrentImagePath);
            }
            else if (e.PropertyName == "Zoom")
            {
                // Sized in pixels, so that the dots per inch that a file records don't count.
                image.Width = ImageWidth * Pvm.Zoom;
                image.Height = ImageHeight * Pvm.Zoom;
                SetCenter();
            }
        }

        private void Image_DataLoaded(object sender, EventArgs e)
        {
            if (OnImageDataLoaded != null)
            {
                OnImageDataLoaded(this, EventArgs.Empty);
            }
        }

        private void Image_LoadFailed(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(((GifImageExceptionRoutedEventArgs)e).ErrorException.Message);
        }

        private void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetCenter();
        }
    }
}
