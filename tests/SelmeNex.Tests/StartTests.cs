using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using CefSharp;
using StructureMap;
using Xunit;

public class StartTests
{
    public sealed class TitledForm : Form, IForm
    {
        public TitledForm(string title)
        {
            Text = title;
        }
    }

    private sealed class SignIn : IAuthCallback
    {
        public readonly TaskCompletionSource<string> Answer = new TaskCompletionSource<string>();
        public void Continue(string username, string password) => Answer.TrySetResult(username + ":" + password);
        public void Cancel() => Answer.TrySetResult(null);
        public void Dispose() { }
    }

    private sealed class FolderHash : IUrlResolver
    {
        public string Resolve(string url, Action<string> onResolved) => "hash";
    }

    [Fact]
    public void SplashStepRunsAndAFailingStepThrowsWithItsName()
    {
        using (var splash = new SplashForm())
        {
            var ran = false;
            splash.ConnectWithTimeout("Loading settings", "settings", () => ran = true, TimeSpan.Zero);
            Assert.True(ran);

            var error = Assert.Throws<Exception>(() => splash.ConnectWithTimeout("Starting", "remote", () => throw new InvalidOperationException("boom"), TimeSpan.Zero));
            Assert.Equal("remote failed: boom", error.Message);
            Assert.IsType<InvalidOperationException>(error.InnerException);
        }
    }

    [Fact]
    public void FormFactoryMakesFormsThroughTheContainerWithParameters()
    {
        var forms = Program.CreateFormFactory(new Container());

        using (var form = forms.CreateFormWithParameters<TitledForm>(new Dictionary<string, object> { ["title"] = "Kiosk" }))
            Assert.Equal("Kiosk", form.Text);
        Assert.Throws<ArgumentNullException>(() => forms.CreateFormWithArgs<TitledForm>(null));
    }

    [Fact]
    public async Task RequestsCarryTheHeadersAndProxySignInIsAnswered()
    {
        var credentials = new ProxyCredentials();
        // The program passes DirectoryHasher, whose file patterns are hidden strings.
        var handler = new RequestHeaderHandler(credentials, new FolderHash());
        var request = new Request { Url = "http://127.0.0.1/", Headers = new NameValueCollection() };

        Assert.Equal(CefReturnValue.Continue, handler.OnBeforeResourceLoad(null, null, null, request, null));
        Assert.Equal("client", request.Headers["X-Navigator"]);
        Assert.Equal("SelmeNex/" + typeof(Program).Assembly.GetName().Version + " (hash)", request.Headers["User-Agent"]);
        Assert.EndsWith(";q=0.8", request.Headers["Accept-Language"]);

        credentials.ApplyCredentials(new NetworkCredential("kiosk", "secret"));
        var signIn = new SignIn();
        Assert.False(handler.GetAuthCredentials(null, null, null, false, "127.0.0.1", 80, null, "Basic", signIn));
        Assert.True(handler.GetAuthCredentials(null, null, null, true, "127.0.0.1", 3128, null, "Basic", signIn));
        Assert.Equal("kiosk:secret", await signIn.Answer.Task);
    }
}
