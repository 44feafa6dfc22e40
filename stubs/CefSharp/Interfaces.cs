// Stand-in for CefSharp: the small interfaces that the request handler and the page bridge
// receive. They hold only the members a caller can reasonably use; nothing here renders.
using System;
using System.Collections.Specialized;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace CefSharp
{
    public interface IWebBrowser : IDisposable
    {
        string Address { get; }
        bool IsLoading { get; }
        IRequestHandler RequestHandler { get; set; }
        event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
        void Load(string url);
        void Reload();
    }

    public interface IBrowser
    {
        IFrame MainFrame { get; }
    }

    public interface IFrame
    {
        string Url { get; }
    }

    public interface IRequest
    {
        string Url { get; set; }
        string Method { get; set; }
        NameValueCollection Headers { get; set; }
    }

    public interface IResponse
    {
        int StatusCode { get; }
        string StatusText { get; }
    }

    public interface IResponseFilter : IDisposable
    {
    }

    public interface ISslInfo
    {
        X509Certificate2 Certificate { get; }
    }

    public interface IRequestCallback : IDisposable
    {
        void Continue(bool allow);
        void Cancel();
    }

    public interface IAuthCallback : IDisposable
    {
        void Continue(string username, string password);
        void Cancel();
    }

    public interface ISelectClientCertificateCallback : IDisposable
    {
        void Select(X509Certificate2 certificate);
    }

    /// <summary>
    /// A function the page handed to the program; calling it runs the function in the page.
    /// </summary>
    public interface IJavascriptCallback : IDisposable
    {
        bool CanExecute { get; }
        Task ExecuteAsync(params object[] parms);
    }
}
