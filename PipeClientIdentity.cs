/*
 * Records who is on the other end of a server pipe. RunAsClient runs the worker while
 * impersonating the client, so GetCurrent yields the client's SID. The impersonation user name is
 * read as well. For non-server pipes all properties stay unset.
 */
using System;
using System.IO.Pipes;
using System.Threading.Tasks;

internal sealed class PipeClientIdentity
{
    public PipeClientIdentity(PipeStream processesPipe)
    {
        if (processesPipe is NamedPipeServerStream serverPipe)
        {
            TaskCompletionSource<string> sid = new TaskCompletionSource<string>();

            serverPipe.RunAsClient(new PipeStreamImpersonationWorker(() => { sid.SetResult(System.Security.Principal.WindowsIdentity.GetCurrent().User.Value); }));

            sid.Task.Wait(TimeSpan.FromSeconds(10));

            ImpersonationUserName = serverPipe.GetImpersonationUserName();
            ClientIdentity = sid.Task.Result;
        }
    }

    public string ImpersonationUserName {get;set;}
    public string ClientIdentity {get;set;}
    public int ImpersonationLevel {get;set;}
}
