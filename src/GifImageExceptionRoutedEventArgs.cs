/*
 * Routed event arguments that carry the exception behind a failure, set through the public
 * ErrorException field after construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace PhotoViewer
{
    public class GifImageExceptionRoutedEventArgs : RoutedEventArgs
    {
        public Exception ErrorException;

        public GifImageExceptionRoutedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source) { }
    }
}
