using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

internal static class ReactiveExtensions
{
    public static IObservable<T> CreateObservable<T>(Func<IObserver<T>, IDisposable> subscribe)
    {
        return Observable.Create(subscribe);
    }

    public static bool IsBlank(string value)
    {
        return string.IsNullOrWhiteSpace(value);
    }

    /// <summary>
    /// Blocks until the task ends and throws its own exception rather than an AggregateException.
    /// </summary>
    public static T GetResultOrThrow<T>(Task<T> task)
    {
        return task.GetAwaiter().GetResult();
    }
}

internal static class CollectionExtensions
{
    /// <summary>
    /// The only item, or the default when there are none or several.
    /// </summary>
    public static T SingleOrNull<T>(IEnumerable<T> items)
    {
        var list = (items ?? Enumerable.Empty<T>()).Take(2).ToList();
        return list.Count == 1 ? list[0] : default(T);
    }

    public static T AddToCollection<T>(this T item, ICollection<IDisposable> collection) where T : IDisposable
    {
        collection.Add(item);
        return item;
    }
}

/// <summary>
/// Text handed back in place of an answer, cut to the length that the log keeps.
/// </summary>
internal sealed class TruncatedString
{
    public const int MaxLength = 5000;

    public TruncatedString(string value)
    {
        Value = value != null && value.Length > MaxLength ? value.Substring(0, MaxLength) : value;
    }

    public string Value { get; }

    public override string ToString() => Value;
}

internal static class JsonHelper
{
    public static string ToJson<T>(T value)
    {
        return JsonConvert.SerializeObject(value);
    }

    /// <summary>
    /// Text that is not JSON of T gives the default, as blank text does.
    /// </summary>
    public static T FromJson<T>(string json)
    {
        try
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
        catch (JsonException)
        {
            return default(T);
        }
    }

    /// <summary>
    /// JSON that names the .NET type of each object, for the log.
    /// </summary>
    public static string ToJsonTypeString<T>(T value)
    {
        return JsonConvert.SerializeObject(value, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects });
    }
}

internal static class DirectoryHelper
{
    public static void DeleteDirectory(string path)
    {
        if (Directory.Exists(path))
            Directory.Delete(path, true);
    }
}

/// <summary>
/// Options of a download; none are defined yet.
/// </summary>
internal sealed class DownloadOptions { }

/// <summary>
/// A file to download and where to keep it.
/// </summary>
internal sealed class DownloadRequest
{
    public string Url { get; set; }
    public string Path { get; set; }
}

internal static class HttpDownloadExtensions
{
    /// <summary>
    /// Streams the answer into the file, reporting the share done (0 to 1) when the size is known.
    /// </summary>
    public static async Task DownloadFileAsync(HttpClient client, string url, string path, Action<float> progress, CancellationToken token, DownloadOptions options)
    {
        using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token))
        {
            response.EnsureSuccessStatusCode();
            var total = response.Content.Headers.ContentLength;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (var source = await response.Content.ReadAsStreamAsync())
            using (var target = File.Create(path))
            {
                var buffer = new byte[81920];
                long done = 0;
                int read;
                while ((read = await source.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                {
                    await target.WriteAsync(buffer, 0, read, token);
                    done += read;
                    if (total > 0)
                        progress?.Invoke((float)done / total.Value);
                }
            }
        }
    }

    public static Task DownloadFileWithProgress(this HttpClient client, string url, string path, Action<float> progress, CancellationToken token)
    {
        return DownloadFileAsync(client, url, path, progress, token, null);
    }
}
