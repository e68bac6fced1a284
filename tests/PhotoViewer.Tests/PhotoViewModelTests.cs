/*
 * Drives PhotoViewModel with no view: one test pages a three-picture list both ways and records
 * each CurrentImagePath notification in order, the other checks that Zoom is clamped to MinZoom.
 */
using System.Collections.Generic;
using PhotoViewer.Views;
using Xunit;

namespace PhotoViewer.Tests
{
    public class PhotoViewModelTests
    {
        [Fact]
        public void PagingWrapsBothWaysAndNotifiesEachPath()
        {
            PhotoViewModel pvm = new PhotoViewModel();
            List<string> shown = new List<string>();
            pvm.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "CurrentImagePath") shown.Add(pvm.CurrentImagePath);
            };

            pvm.ImagePaths = new[] { "a.jpg", "b.gif", "c.png" };
            // From index 0, (0 - 1 + 3) % 3 gives 2, so c.png follows a.jpg.
            pvm.ToPrev();
            pvm.ToNext();
            pvm.ToNext();
            pvm.ToNext();
            pvm.ToNext();
            // A new list starts at its first picture and loads it again, even when it was shown last.
            pvm.ImagePaths = new[] { "c.png" };
            // With one path, (0 + 1 + 1) % 1 gives 0, so c.png is notified once more.
            pvm.ToNext();

            Assert.Equal(new[] { "a.jpg", "c.png", "a.jpg", "b.gif", "c.png", "a.jpg", "c.png", "c.png" }, shown);
        }

        [Fact]
        public void ZoomNeverGoesBelowMinZoom()
        {
            PhotoViewModel pvm = new PhotoViewModel();
            int notified = 0;
            pvm.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "Zoom") notified++;
            };

            pvm.MinZoom = 0.2;
            pvm.Zoom = 0.1;
            Assert.Equal(0.2, pvm.Zoom);
            pvm.Zoom = 3;
            Assert.Equal(3, pvm.Zoom);
            // Both Zoom sets notify, the clamped one included; setting MinZoom does not.
            Assert.Equal(2, notified);
        }
    }
}
