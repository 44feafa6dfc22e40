using System;
using System.Diagnostics;

internal static class LogExtensions
{
    /// <summary>
    /// Empty defaults keep the delegates non-null; the static constructor replaces both with Trace
    /// output.
    /// </summary>
    public static Action<string> InfoLogger = message => { };
    public static Action<string, Exception> ErrorLogger = (message, exception) => { };

    static LogExtensions()
    {
        // Both reach the writers of Log, so a log scope also receives these messages.
        InfoLogger = message => Log.InfoWriter(message);
        ErrorLogger = (message, exception) => Log.ErrorWriter(message, exception);
    }

    public static string LogDebug(string message)
    {
        InfoLogger(ResourceStrings2.Get(1517525132) + message);
        // Each method returns its input (or the composed text) so calls can be chained inline.
        return message;
    }

    public static string LogInfo(string message)
    {
        InfoLogger(ResourceStrings2.Get(1517525182) + message);
        return message;
    }

    public static string LogError(string message, Exception exception)
    {
        var text = ResourceStrings2.Get(1517525153)
                   + message
                   + ResourceStrings2.Get(1517525200)
                   + (exception?.ToString() ?? ResourceStrings2.Get(1517525209));
        ErrorLogger(text, exception);
        return text;
    }

    public static string LogFormatted(this string message, object value)
    {
        // The format string takes the value as argument 0 and the message as argument 1.
        return LogDebug(string.Format(ResourceStrings2.Get(1517525235), value, message));
    }

    public static string LogFormattedError(this string message, object value, Exception exception)
    {
        return LogError(string.Format(ResourceStrings2.Get(1517525235), value, message), exception);
    }

    public static string LogFormattedInfo(this string message, object value)
    {
        return LogInfo(string.Format(ResourceStrings2.Get(1517525235), value, message));
    }
}
