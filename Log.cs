/*
 * Static logging front end. Extension methods format a message, prepend the thread name and pass
 * it to swappable writer delegates. At first those delegates send debug text to the console and
 * drop info and error text. BeginScope points the info and error writers at two append-mode files,
 * and disposing the scope hands output back to the console. File writes pass through Redact and
 * LimitLength and are serialised by locking each StreamWriter. The class also formats byte sizes
 * and builds a sampled transfer-rate reporter.
 */
using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using SelmeNex.Domain.Interfaces;
using System.Text.RegularExpressions;
using System.Threading;

internal static class Log
{
    /// <summary>
    /// Info and error writers start as no-ops, so until BeginScope or ResetWriters runs only
    /// LogDebug output appears.
    /// </summary>
    public static Action<string> InfoWriter = e => { };
    public static Action<string> DebugWriter = Console.WriteLine;
    public static Action<string, Exception> ErrorWriter = (e, ex) => { };
    /// <summary>
    /// Saves and restores the console colour so only this one line is coloured.
    /// </summary>
    public static Action<string, ConsoleColor> ColorWriter = (e, c) =>
    {
        var currentColour = Console.ForegroundColor;
        Console.ForegroundColor = c;
        Console.WriteLine(e);
        Console.ForegroundColor = currentColour;
    };

    /// <summary>
    /// Each rule's matches are deleted: the text from "You are currently" through the next carriage
    /// return, the \r included, is removed; without a following \r the phrase stays.
    /// </summary>
    private static readonly Regex[] _replacementRules =
    {
        new Regex("(You are currently.+?)\\r", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled)
    };

    /// <summary>
    /// Serialises the swap of the global writer delegates in BeginScope with the matching check and
    /// reset on disposal.
    /// </summary>
    private static readonly object CaddieLock = new object();


    public static string Redact(string message)
    {
        // Null, empty or whitespace-only messages are returned unchanged.
        if (string.IsNullOrWhiteSpace(message)) return message;

        var sanitisedMessage = message;

        foreach (var rule in _replacementRules)
            sanitisedMessage = rule.Replace(sanitisedMessage, "");

        return sanitisedMessage;
    }

    public static string LogInfo(this string message)
    {
        InfoWriter(CreateLogString("", message));
        return message;
    }

    public static string LogDebug(this string message)
    {
        DebugWriter(CreateLogString("", message));
        return message;
    }

    public static string LogError(this string message, Exception error)
    {
        // Returns the combined text rather than the bare message; a null error is written as "Null
        // exception".
        var fullMessage = "[ERROR]" + message + " => " + (error?.ToString() ?? "Null exception");
        ErrorWriter(CreateLogString("", fullMessage), error);
        return fullMessage;
    }

    private static string CreateLogString(string prefix, string message)
    {
        // A named thread adds a prefix such as "[Worker] "; an unnamed thread adds nothing.
        var prepend = string.IsNullOrWhiteSpace(Thread.CurrentThread.Name) ? string.Empty : $"[{Thread.CurrentThread.Name}] ";
        var logEntry = prepend + prefix + message;
        return logEntry ?? string.Empty;
    }

    public static IDisposable BeginScope(string filePath)
    {
        StreamWriter errorLog = null;
        StreamWriter dailyLog = null;
        Action<string, Exception> errorWriter = null;
        Action<string> infoWriter = null;
        lock (CaddieLock)
        {
            errorLog = OpenWriter(filePath);
            // ChangeExtension replaces the last extension, so "app.err" becomes
            // "app.dd_MM_yyyy.log" with today's date, giving a separate file per day.
            dailyLog = OpenWriter(Path.ChangeExtension(filePath, "." + DateTime.Today.ToString("dd_MM_yyyy") + ".log"));
            // Both lambdas capture the writers, which stay open until the scope is disposed.
            ErrorWriter = errorWriter = delegate(string s, Exception ex) { CaddieLog(s, true, errorLog); };
            InfoWriter = infoWriter = delegate(string s) { CaddieLog(s, dailyLog); };
        }

        // Disposing writes a closing marker and closes both files; output goes back to the console
        // unless a later scope has taken it over.
        return Disposable.Create(delegate
        {
            // The closing markers are written straight to the files, not through the global
            // writers, so they land in this scope's files even if another scope has taken over.
            CaddieLog("End Logging", false, errorLog);
            CaddieLog("End Logging", false, dailyLog);
            lock (CaddieLock)
            {
                if (ErrorWriter == errorWriter && InfoWriter == infoWriter) ResetWriters();
                // Locking each writer waits for any CaddieLog call that is still writing before
                // the stream is closed.
                lock (errorLog) errorLog.Dispose();
                lock (dailyLog) dailyLog.Dispose();
            }
        });
    }

    private static StreamWriter OpenWriter(string filePath)
    {
        EnsureDirectory(filePath);
        // Append creates the file if it is missing; FileShare.ReadWrite lets other handles read or
        // write the file while it is open.
        return new StreamWriter(File.Open(filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
    }

    private static void EnsureDirectory(string filePath)
    {
        // A bare file name lies in the working folder.
        filePath = Path.GetFullPath(filePath);
        if (!Directory.Exists(Path.GetDirectoryName(filePath)))
        {
            var directoryName = Path.GetDirectoryName(filePath);
            // CreateDirectory also creates any missing parent folders.
            if (Directory.CreateDirectory(directoryName).Exists == false)
                throw new Exception($"Unable to create directory ({directoryName}) for the caddie log file");
        }
    }

    public static string WithLogExtension(string filePath)
    {
        // Appends rather than replaces, e.g. "run.log" gives "run.log.x.err".
        return filePath + ".x.err";
    }

    private static string EnsureErrorFile(string filePath)
    {
        var text = WithLogExtension(filePath);
        // Writes "0" only when the file is absent; an existing file keeps its content.
        if (File.Exists(text) == false) File.WriteAllText(text, "0");
        return text;
    }

    private static string LimitLength(string message)
    {
        // A longer message is replaced by a summary holding its length and its first and last 250
        // characters.
        if (message.Length <= TruncatedString.MaxLength) return message;
        return $"Message logged exceeds 5000 characters {message.Length} which is too large to log. First 250 Chars : {message.Substring(0, 250)}, Last 250 Chars {message.Substring(message.Length - 250, 250)}";
    }

    private static void CaddieLog(string message, StreamWriter writer)
    {
        var str = LimitLength(Redact(message));
        // Flushed after every line so entries survive a crash; one thread writes at a time.
        lock (writer)
        {
            // The timestamp ends in tenths of a second, e.g. "[dd/MM/yyyy - HH:mm:ss:f]" filled
            // in.
            writer.WriteLine("[" + DateTime.Now.ToString("dd/MM/yyyy - HH:mm:ss:f") + "]" + str);
            writer.Flush();
        }
    }

    private static void CaddieLog(string message, bool isError, StreamWriter writer)
    {
        var str = LimitLength(Redact(message));
        lock (writer)
        {
            // Entries are tagged [E] or [N] and followed by an extra blank line.
            writer.WriteLine((isError ? "[E] " : "[N] ") + "[" + DateTimeOffset.Now.ToString("dd/MM/yyyy - HH:mm:ss:f") + "] => " +
                          str + Environment.NewLine);
            writer.Flush();
        }
    }

    public static void ResetWriters()
    {
        // Sends both streams to DebugWriter; errors keep only the exception message, so a null
        // exception gives "text => ".
        InfoWriter = e => DebugWriter(e);
        ErrorWriter = (e, ex) => DebugWriter(e + " => " + ex?.Message);
    }

    public static void RunLocked(Action action, object syncRoot)
    {
        lock (syncRoot)
        {
            action();
        }
    }

    public static string LogInfoArg(this string message, object context)
    {
        // Puts the context in brackets first, e.g. context 42 and "started" give "[42] started".
        return LogInfo(string.Format("[{0}] {1}", context, message));
    }

    public static string LogErrorArg(this string message, object context, Exception error)
    {
        return LogError(string.Format("[{0}] {1}", context, message), error);
    }

    public static string LogInfoFormatted(this string message, object context)
    {
        return LogInfo(string.Format("[{0}] {1}", context, message));
    }

    public static string LogWithPrefix(this string message, string prefix)
    {
        // Goes straight to InfoWriter, skipping CreateLogString, so no thread-name prefix is
        // added.
        InfoWriter(prefix + message);
        return message;
    }

    public static Action<long, long> CreateRateReporter(string label)
    {
        var startTime = DateTime.Now;
        long dataCount = 0L;
        var subject = new Subject<Tuple<long, long>>();
        // Sample logs only the latest progress once every 0.1 minutes (6 seconds), however often
        // the reporter is called.
        subject
            .Sample(TimeSpan.FromMinutes(0.1))
            .Do(delegate(Tuple<long, long> data)
            {
                // Elapsed time is floored at one second, so a rate computed right after start is
                // not inflated by a tiny divisor.
                var seconds = Math.Max((DateTime.Now - startTime).TotalSeconds, 1d);
                LogInfo(label + " " + ((double)data.Item2).FormatByteSize(false) + " / " +
                        ((double)data.Item1).FormatByteSize(false) + " (" + (data.Item2 / seconds).FormatByteSize(false) + "/s)");
            })
            .Subscribe();
        // The second argument is a delta added to a running total, e.g. calls (1000, 200) then
        // (1000, 300) report 500 of 1000.
        return delegate(long total, long received)
        {
            dataCount += received;
            subject.OnNext(new Tuple<long, long>(total, dataCount));
        };
    }

    public static string FormatByteSize(this double size, bool decimalUnits)
    {
        var units = new[]
        {
            " B",
            " KB",
            " MB",
            " GB",
            " TB",
            " PB"
        };
        var unitIndex = 0;
        var value = size;
        // Divides until below the base or at the last unit, e.g. 1536 with base 1024 gives 1.5 KB.
        for (var divisor = decimalUnits ? 1000 : 1024; value >= divisor && unitIndex + 1 < units.Length; unitIndex++, value /= divisor) { }

        // "0.##" keeps up to two decimals, e.g. 1234567 in binary units gives 1.18 MB; values past
        // the last unit stay in PB.
        return $"{value:0.##}{units[unitIndex]}";
    }
}
