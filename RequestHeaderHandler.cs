using System;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using CefSharp;

internal sealed partial class RequestHeaderHandler
{
	/// <summary>
	/// The product and version of this program, with the hash of its folder that the resolver gives.
	/// </summary>
	static string CreateUserAgent( IUrlResolver resolver ) {
		var name = Assembly.GetExecutingAssembly().GetName();
		
		return String.Format( "{0}/{1} ({2})", name.Name, name.Version, resolver.Resolve( null, null ) );
	}
	
	/// <summary>
	/// Answers the proxy sign-in with the credentials found, or cancels it when there are none or
	/// the lookup failed.
	/// </summary>
	static void OnCredentialsResolved( IWebBrowser browser, IAuthCallback callback, Task<ICredentials> task ) {
		var credential = task.Status == TaskStatus.RanToCompletion ? task.Result?.GetCredential( new Uri( browser?.Address ?? "http://localhost/" ), "Basic" ) : null;
		
		if( credential == null ) {
			Logger.Error( "No proxy credentials", task.Exception );
			callback.Cancel();
			return;
		}
		
		callback.Continue( credential.UserName, credential.Password );
	}
}
