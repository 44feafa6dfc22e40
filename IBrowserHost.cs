using CefSharp;

internal interface IBrowserHost : IHostBridge, IBrowserEvents
{
    void SubscribeToEvents(IJavascriptCallback callback);
    /// <summary>
    /// Results and failures go back to the page through two separate JavaScript callbacks.
    /// </summary>
    void HandleBrowserRequest(string target, string json, IJavascriptCallback callback, IJavascriptCallback exceptionCallback);
}
