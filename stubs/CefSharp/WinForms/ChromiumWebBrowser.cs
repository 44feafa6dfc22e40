// Stand-in for CefSharp: the browser control. It renders nothing; it fetches the address over
// HTTP, lets the request handler set the request's headers, and shows as plain text the address,
// the status code and the page's title, or the error message when the fetch fails.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private static readonly Regex Title = new Regex("<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private readonly Dictionary<string, object> jsObjects = new Dictionary<string, object>();
        private readonly Label label = new Label { Dock = DockStyle.Fill, UseMnemonic = false };
        private int generation;
        private bool started;

        public ChromiumWebBrowser(string address)
        {
            Address = address;
            Controls.Add(label);
        }

        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        public string Address { get; private set; }

        public bool IsLoading { get; private set; }

        public IRequestHandler RequestHandler { get; set; }

        public void Load(string url)
        {
            Address = url;
            Start();
        }

        public void Reload() => Start();

        // The page's objects are registered and read on the UI thread.
        public void RegisterJsObject(string name, object target) => jsObjects[name] = target;

        public object GetJsObject(string name) => name != null && jsObjects.TryGetValue(name, out var target) ? target : null;

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (!started)
            {
                Start();
            }
        }

        protected override void Dispose(bool disposing)
        {
            Interlocked.Increment(ref generation); // a fetch still running must not report here
            base.Dispose(disposing);
        }

        private void Start()
        {
            started = true;
            var current = Interlocked.Increment(ref generation);
            var address = Address;
            Task.Run(() => FetchAsync(address, current));
        }

        private async Task FetchAsync(string address, int current)
        {
            Post(current, () => SetLoading(true));
            string text;
            try
            {
                text = await DescribePageAsync(address).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                text = address + "\r\nError: " + ex.Message;
                for (var inner = ex.InnerException; inner != null; inner = inner.InnerException)
                {
                    if (!text.Contains(inner.Message))
                    {
                        text += " (" + inner.Message + ")"; // the inner messages name the cause
                    }
                }
            }
            Post(current, () =>
            {
                Text = label.Text = text;
                SetLoading(false);
            });
        }

        private async Task<string> DescribePageAsync(string address)
        {
            var request = new Request { Url = address, Method = "GET" };
            var page = new Page { Url = address };
            var handler = RequestHandler;
            if (handler != null && handler.OnBeforeResourceLoad(this, page, page, request, null) == CefReturnValue.Cancel)
            {
                return address + "\r\nCancelled by the request handler.";
            }
            using (var message = new HttpRequestMessage(new HttpMethod(request.Method ?? "GET"), new Uri(request.Url)))
            {
                foreach (var name in request.Headers.AllKeys)
                {
                    if (name != null)
                    {
                        message.Headers.TryAddWithoutValidation(name, request.Headers.GetValues(name));
                    }
                }
                using (var response = await Client.SendAsync(message).ConfigureAwait(false))
                {
                    var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var match = Title.Match(body);
                    var shown = match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value).Trim() : body.Substring(0, Math.Min(body.Length, 2000));
                    return address + "\r\n" + (int)response.StatusCode + " " + response.ReasonPhrase + "\r\n" + shown;
                }
            }
        }

        private void SetLoading(bool loading)
        {
            IsLoading = loading;
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(loading));
        }

        private void Post(int current, Action action)
        {
            Action latest = () =>
            {
                if (current == Volatile.Read(ref generation) && !IsDisposed)
                {
                    action();
                }
            };
            try
            {
                if (IsHandleCreated)
                {
                    BeginInvoke(latest);
                }
                else
                {
                    latest();
                }
            }
            catch (Exception)
            {
                // The handle went away while posting, or a listener failed off the UI thread;
                // the page is only a display, so neither may end the program.
            }
        }

        private sealed class Page : IBrowser, IFrame
        {
            public IFrame MainFrame => this;

            public string Url { get; set; }
        }
    }
}
