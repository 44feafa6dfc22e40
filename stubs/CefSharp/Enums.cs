// Stand-in for CefSharp: the enums the program's request handler uses. Only a few values are
// listed; they carry no meaning beyond their names.
namespace CefSharp
{
    public enum CefReturnValue
    {
        Cancel, Continue, ContinueAsync
    }

    public enum CefErrorCode
    {
        None = 0, Failed, Aborted, TimedOut, ConnectionRefused, NameNotResolved, CertAuthorityInvalid, CertDateInvalid
    }

    public enum CefTerminationStatus
    {
        AbnormalTermination, ProcessWasKilled, ProcessCrashed, OutOfMemory
    }

    public enum UrlRequestStatus
    {
        Unknown, Success, IoPending, Canceled, Failed
    }

    public enum WindowOpenDisposition
    {
        Unknown, CurrentTab, NewForegroundTab, NewBackgroundTab, NewPopup, NewWindow, IgnoreAction
    }
}
