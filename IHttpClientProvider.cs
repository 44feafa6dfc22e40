using System.Net.Http;

internal partial interface IHttpClientProvider
{
    /// <summary>
    /// This hands out a shared HttpClient rather than creating one per request.
    /// </summary>
    HttpClient GetHttpClient();
}
