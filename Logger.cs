using System;

/// <summary>
/// The log calls of the domain and host parts, written through Log.
/// </summary>
internal static class Logger
{
    public static void Error(string message, Exception exception) => message.LogError(exception);

    public static void Info(string message) => message.LogInfo();

    public static void Info(string message, object argument) => (message + argument).LogInfo();

    public static void Write(string message, string url) => message.LogInfoArg(url);

    public static void Write(string message, Exception exception) => message.LogError(exception);

    public static void LogToFile(string message) => message.LogInfo();

    /// <summary>
    /// Logs the clipboard failure and hands its text back for the exception.
    /// </summary>
    public static string GetClipboardErrorMessage(string message) => message.LogError(null);
}
