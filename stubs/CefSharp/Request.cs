// Stand-in for CefSharp: the two plain classes the stand-in browser hands out. Request is built
// before each page fetch so the request handler can set its headers (assigning Headers stores a
// copy); LoadingStateChangedEventArgs tells whether a fetch has started or ended.
using System;
using System.Collections.Specialized;

namespace CefSharp
{
    public sealed class Request : IRequest
    {
        private NameValueCollection headers = new NameValueCollection();

        public string Url { get; set; }

        public string Method { get; set; } = "GET";

        public NameValueCollection Headers
        {
            get { return headers; }
            set { headers = value == null ? new NameValueCollection() : new NameValueCollection(value); }
        }
    }

    public sealed class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(bool isLoading)
        {
            IsLoading = isLoading;
        }

        public bool IsLoading { get; }
    }
}
