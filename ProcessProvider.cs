/*
 * Thin wrapper over Process and Environment that lets callers get the current process, start a
 * process and read command-line arguments through an interface.
 */
using System;
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using SelmeNex.Domain.Interfaces.Remote;

internal sealed class ProcessProvider : IProcessStarter
{
    public Process CurrentProcess()
    {
        return Process.GetCurrentProcess();
    }

    public Process StartProcess(ProcessStartInfo processInfo)
    {
        return Process.Start(processInfo);
    }

    public string[] GetCommandLineArgs()
    {
        return Environment.GetCommandLineArgs();
    }
}
