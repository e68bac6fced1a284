using System.IO;
using System.Net;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace PhotoViewer
{
    /// <summary>
    /// tracking the state of asynchronous requests
    /// </summary>
    internal class WebReadState
    {
        /// <summary>
        /// Keeps one request's objects together across its asynchronous callbacks.
        /// </summary>
        public WebRequest webRequest;
        public MemoryStream memoryStream;
        public Stream readStream;
        public byte[] buffer;
    }
}
