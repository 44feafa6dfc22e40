/*
 * Clears the clipboard by replacing its contents with an empty object. If that fails, it logs the
 * error, finds which process holds the clipboard open, and throws an exception naming that process
 * and its id.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Diagnostics;

/// <summary>
/// Clears the clipboard on request
/// </summary>
internal sealed class ClipboardService : IRefreshable
{
    [DllImport("user32.dll", SetLastError = true)]
    static extern IntPtr GetOpenClipboardWindow();

    [DllImport("user32.dll", SetLastError = true)]
    static extern UInt32 GetWindowThreadProcessId(
       IntPtr hWnd,
      out UInt32 lpdwProcessId);

    /// <summary>
    /// Clears the clipboard
    /// </summary>
    public void Refresh()
    {
        try
        {
            // The copy flag is true, and the call retries up to 200 times with 58 ms between tries
            // before it throws.
            Clipboard.SetDataObject(new object(), true, 200, 58);
        }
        catch (Exception ex)
        {
            Logger.Error("Error received when clearing clipboard", ex);
            // LogClipboardError always ends by throwing, so a failed clear still reaches the
            // caller after it has been logged.
            LogClipboardError();
        }
    }

    private void LogClipboardError()
    {
        string clipboardCurrentProcessName = "Unknown";
        UInt32 clipboardCurrentProcessId = 0;

        IntPtr hwnd = GetOpenClipboardWindow();
        // A zero handle means no window holds the clipboard open, so the name stays "Unknown" and
        // the id stays 0.
        if (hwnd != IntPtr.Zero)
        {
            GetWindowThreadProcessId(hwnd, out clipboardCurrentProcessId);
            // The process can exit between the two calls, so a failed lookup is only logged and
            // the default name is kept.
            try
            {
                Process clipboardCurrentProcess = Process.GetProcessById((Int32)clipboardCurrentProcessId);
                clipboardCurrentProcessName = clipboardCurrentProcess.ProcessName;
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to retrieve Process Name", ex);
            }
        }

        throw new Exception(Logger.GetClipboardErrorMessage(String.Format(ResourceStrings2.awt(1517535200), clipboardCurrentProcessName, clipboardCurrentProcessName, clipboardCurrentProcessId)));
    }

}
