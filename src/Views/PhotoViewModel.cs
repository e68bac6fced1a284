using System;
using System.ComponentModel;

namespace PhotoViewer.Views
{
    /// <summary>
    /// The pictures of PhotoView, the one shown and its zoom, kept with no WPF type.
    /// </summary>
    public class PhotoViewModel : INotifyPropertyChanged
    {
        private string[] imagePaths = new string[0];
        private int curIndex;
        private string currentImagePath;
        private double zoom = 1;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The pictures to show; setting them shows the first.
        /// </summary>
        public string[] ImagePaths
        {
            get { return imagePaths; }
            set
            {
                imagePaths = value;
                ToIndex(0);
            }
        }

        /// <summary>
        /// The path of the picture shown. Notifies on every set, so that the same path loads again.
        /// </summary>
        public string CurrentImagePath
        {
            get { return currentImagePath; }
            private set
            {
                currentImagePath = value;
                OnPropertyChanged("CurrentImagePath");
            }
        }

        /// <summary>
        /// Picture pixels per unit; never below MinZoom.
        /// </summary>
        public double Zoom
        {
            get { return zoom; }
            set
            {
                zoom = Math.Max(value, MinZoom);
                OnPropertyChanged("Zoom");
            }
        }

        public double MinZoom { get; set; }

        /// <summary>
        /// The previous picture; the first goes round to the last.
        /// </summary>
        public void ToPrev()
        {
            ToIndex(curIndex - 1);
        }

        /// <summary>
        /// The next picture; the last goes round to the first.
        /// </summary>
        public void ToNext()
        {
            ToIndex(curIndex + 1);
        }

        private void ToIndex(int index)
        {
            curIndex = (index + imagePaths.Length) % imagePaths.Length;
            CurrentImagePath = imagePaths[curIndex];
        }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
