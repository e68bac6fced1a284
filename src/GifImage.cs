using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace PhotoViewer
{
    /// <summary>
    /// Shows a picture from a file or an http/https address, and plays a GIF of several frames.
    /// </summary>
    public class GifImage : Image
    {
        public static readonly RoutedEvent LoadFailedEvent = EventManager.RegisterRoutedEvent(
            "LoadFailed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GifImage));

        /// <summary>
        /// The web request of the path last asked for; a read of any other is dropped.
        /// </summary>
        private WebReadState curWebRead;

        /// <summary>
        /// Raised with a GifImageExceptionRoutedEventArgs when a picture fails to load.
        /// </summary>
        public event RoutedEventHandler LoadFailed
        {
            add { AddHandler(LoadFailedEvent, value); }
            remove { RemoveHandler(LoadFailedEvent, value); }
        }

        /// <summary>
        /// Raised when a picture has loaded; PixelWidth and PixelHeight then hold its size.
        /// </summary>
        public event EventHandler DataLoaded;

        public int PixelWidth { get; private set; }

        public int PixelHeight { get; private set; }

        /// <summary>
        /// Stops what is shown and loads the file or http/https address; null only clears.
        /// </summary>
        public void Load(string path)
        {
            BeginAnimation(SourceProperty, null);
            Source = null;
            curWebRead = null;
            if (path == null) return;
            try
            {
                Uri uri;
                if (Uri.TryCreate(path, UriKind.Absolute, out uri)
                    && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    curWebRead = new WebReadState();
                    curWebRead.webRequest = WebRequest.Create(uri);
                    curWebRead.memoryStream = new MemoryStream();
                    curWebRead.buffer = new byte[4096];
                    curWebRead.webRequest.BeginGetResponse(WebResponded, curWebRead);
                }
                else
                {
                    // Read whole, so that the file is not held open.
                    Show(new MemoryStream(File.ReadAllBytes(path)));
                }
            }
            catch (Exception e)
            {
                RaiseLoadFailed(e);
            }
        }

        private void WebResponded(IAsyncResult result)
        {
            WebReadState state = (WebReadState)result.AsyncState;
            try
            {
                state.readStream = state.webRequest.EndGetResponse(result).GetResponseStream();
                state.readStream.BeginRead(state.buffer, 0, state.buffer.Length, WebRead, state);
            }
            catch (Exception e)
            {
                WebReadEnded(state, e);
            }
        }

        private void WebRead(IAsyncResult result)
        {
            WebReadState state = (WebReadState)result.AsyncState;
            try
            {
                int count = state.readStream.EndRead(result);
                if (count > 0)
                {
                    state.memoryStream.Write(state.buffer, 0, count);
                    state.readStream.BeginRead(state.buffer, 0, state.buffer.Length, WebRead, state);
                    return;
                }
                state.readStream.Close();
                state.memoryStream.Position = 0;
                WebReadEnded(state, null);
            }
            catch (Exception e)
            {
                WebReadEnded(state, e);
            }
        }

        /// <summary>
        /// Back on the interface thread, shows the data or reports the error, unless another path was asked for since.
        /// </summary>
        private void WebReadEnded(WebReadState state, Exception error)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (state != curWebRead) return;
                curWebRead = null;
                if (error != null)
                {
                    RaiseLoadFailed(error);
                    return;
                }
                try
                {
                    Show(state.memoryStream);
                }
                catch (Exception e)
                {
                    RaiseLoadFailed(e);
                }
            }));
        }

        private void Show(Stream stream)
        {
            BitmapDecoder decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            if (decoder is GifBitmapDecoder && decoder.Frames.Count > 1)
            {
                PixelWidth = Convert.ToInt32(decoder.Metadata.GetQuery("/logscrdesc/Width"));
                PixelHeight = Convert.ToInt32(decoder.Metadata.GetQuery("/logscrdesc/Height"));
                BeginAnimation(SourceProperty, Animate(decoder));
            }
            else
            {
                PixelWidth = decoder.Frames[0].PixelWidth;
                PixelHeight = decoder.Frames[0].PixelHeight;
                Source = decoder.Frames[0];
            }
            if (DataLoaded != null)
            {
                DataLoaded(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Each frame drawn at its offset over the one before, for its own delay, looping for ever.
        /// </summary>
        private ObjectAnimationUsingKeyFrames Animate(BitmapDecoder decoder)
        {
            ObjectAnimationUsingKeyFrames animation = new ObjectAnimationUsingKeyFrames();
            TimeSpan time = TimeSpan.Zero;
            BitmapSource canvas = null;
            foreach (BitmapFrame frame in decoder.Frames)
            {
                BitmapMetadata metadata = (BitmapMetadata)frame.Metadata;
                Rect area = new Rect(Convert.ToDouble(metadata.GetQuery("/imgdesc/Left")),
                    Convert.ToDouble(metadata.GetQuery("/imgdesc/Top")), frame.PixelWidth, frame.PixelHeight);
                BitmapSource shown = Compose(canvas, frame, area);
                animation.KeyFrames.Add(new DiscreteObjectKeyFrame(shown, KeyTime.FromTimeSpan(time)));

                // The delay is in hundredths of a second; 0 or 1 plays as 10.
                int delay = Convert.ToInt32(metadata.GetQuery("/grctlext/Delay"));
                time += TimeSpan.FromMilliseconds((delay <= 1 ? 10 : delay) * 10);

                // Disposal 2 restores the frame's area to the background before the next frame.
                canvas = Convert.ToInt32(metadata.GetQuery("/grctlext/Disposal")) == 2 ? Compose(shown, null, area) : shown;
            }
            animation.Duration = time;
            animation.RepeatBehavior = RepeatBehavior.Forever;
            return animation;
        }

        /// <summary>
        /// Draws the frame into area over the canvas or, with no frame, clears area from the canvas.
        /// </summary>
        private BitmapSource Compose(BitmapSource canvas, BitmapSource frame, Rect area)
        {
            Rect full = new Rect(0, 0, PixelWidth, PixelHeight);
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                if (frame == null)
                {
                    dc.PushClip(new CombinedGeometry(GeometryCombineMode.Exclude,
                        new RectangleGeometry(full), new RectangleGeometry(area)));
                }
                if (canvas != null)
                {
                    dc.DrawImage(canvas, full);
                }
                if (frame != null)
                {
                    dc.DrawImage(frame, area);
                }
            }
            RenderTargetBitmap bitmap = new RenderTargetBitmap(PixelWidth, PixelHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            bitmap.Freeze();
            return bitmap;
        }

        private void RaiseLoadFailed(Exception e)
        {
            GifImageExceptionRoutedEventArgs args = new GifImageExceptionRoutedEventArgs(LoadFailedEvent, this);
            args.ErrorException = e;
            RaiseEvent(args);
        }
    }
}
