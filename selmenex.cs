/*
 * Wraps a value with value-based equality, carries two text fields, adds headers to every browser
 * resource request, and reports fixed device details. The request handler sets three headers in
 * OnBeforeResourceLoad and hands proxy login challenges to the injected validator, which finishes
 * the login later through a continuation. Its other callbacks return false, null or nothing.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

using CefSharp;

internal sealed class ValueHolder<T> {
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	[Newtonsoft.Json.JsonProperty( "Value" )]
	private readonly T value;
	
	[DebuggerHidden]
	public ValueHolder( T value ) {
		this.value = value;
	}
	
	public T GetValue() {
		return value;
	}
	
	[DebuggerHidden]
	public override bool Equals( object other ) {
		var holder = other as ValueHolder<T>;
		
		// A null argument or one of another type gives false. Otherwise the wrapped values are
		// compared with the default comparer, so two holders of null are equal.
		return holder != null && EqualityComparer<T>.Default.Equals( value, holder.value );
	}
	
	[DebuggerHidden]
	public override int GetHashCode() {
		// The default comparer hashes null as 0, so a holder of null hashes to the constant alone.
		return -37725659 + EqualityComparer<T>.Default.GetHashCode( value );
	}
	
	[DebuggerHidden]
	public override string ToString() {
		// The doubled braces become literal braces, and a null value gives "{ Value =  }".
		return String.Format( "{{ Value = {0} }}", value?.ToString() );
	}
}

internal sealed class RequestState {
	public RequestState() {
	}
	
	public string Label { get; set; }
	
	public string Note { get; set; }
}

internal sealed partial class RequestHeaderHandler : IRequestHandler {
	/// <summary>
	/// This field is static, so every handler instance shares the first value computed.
	/// </summary>
	static string NavigatorHeader;
	
	readonly ICredentialsValidator Authenticator;
	
	readonly Lazy<string> UserAgent;
	
	public RequestHeaderHandler( ICredentialsValidator authenticator, IUrlResolver resolver ) {
		Authenticator = authenticator;
		// The user agent is built on the first resource load, and only once even when loads run at
		// the same time.
		UserAgent = new Lazy<string>( () => CreateUserAgent( resolver ), LazyThreadSafetyMode.ExecutionAndPublication );
	}
	
	public bool OnBeforeBrowse( IWebBrowser browser, IBrowser cefBrowser, IFrame frame, IRequest request, bool user ) {
		return false;
	}
	
	public bool OnOpenUrlFromTab( IWebBrowser browser, IBrowser cefBrowser, IFrame frame, string address, WindowOpenDisposition opener, bool user ) {
		return false;
	}
	
	public bool OnCertificateError( IWebBrowser browser, IBrowser cefBrowser, CefErrorCode error, string address, ISslInfo information, IRequestCallback callback ) {
		return false;
	}
	
	public void OnPluginCrashed( IWebBrowser browser, IBrowser cefBrowser, string name ) {
	}
	
	public CefReturnValue OnBeforeResourceLoad( IWebBrowser browser, IBrowser cefBrowser, IFrame frame, IRequest request, IRequestCallback callback ) {
		var headers = request.Headers;
		
		headers[ "X-Navigator" ] = GetRequestType( request );
		headers[ "User-Agent" ] = UserAgent.Value;
		// With the UI culture "de-DE", this gives "de-DE,de;q=0.8".
		headers[ "Accept-Language" ] = String.Format( "{0},{1};q=0.8", CultureInfo.CurrentUICulture.Name, CultureInfo.CurrentUICulture.TwoLetterISOLanguageName );
		
		// The headers are changed on a local collection, and assigning it back applies them to the
		// request.
		request.Headers = headers;
		
		return CefReturnValue.Continue;
	}
	
	public bool GetAuthCredentials( IWebBrowser browser, IBrowser cefBrowser, IFrame frame, bool proxy, string address, int port, string type, string realm, IAuthCallback completion_callback ) {
		if( proxy ) {
			// Returning true tells CEF the callback will be completed later. Non-proxy challenges
			// return false and get no credentials.
			Authenticator.GetCredentialsAsync().ContinueWith( task => OnCredentialsResolved( browser, completion_callback, task ) );
			
			return true;
		}
		
		return false;
	}
	
	public bool OnSelectClientCertificate( IWebBrowser browser, IBrowser cefBrowser, bool proxy, string host, int port, System.Security.Cryptography.X509Certificates.X509Certificate2Collection certificates, ISelectClientCertificateCallback callback ) {
		return false;
	}
	
	public void OnRenderProcessTerminated( IWebBrowser browser, IBrowser cefBrowser, CefTerminationStatus status ) {
	}
	
	public bool OnQuotaRequest( IWebBrowser browser, IBrowser cefBrowser, string originurl, long new_size, IRequestCallback callback ) {
		return false;
	}
	
	public void OnResourceRedirect( IWebBrowser browser, IBrowser cefBrowser, IFrame frame, IRequest request, IResponse response, ref string url ) {
	}
	
	public bool OnProtocolExecution( IWebBrowser browser, IBrowser cefBrowser, string url ) {
		return false;
	}
	
	public void OnRenderViewReady( IWebBrowser browser, IBrowser cefBrowser ) {
	}
	
	public bool OnResourceResponse( IWebBrowser browser, IBrowser cefBrowser, IFrame frame, IRequest request, IResponse response ) {
		return false;
	}
	
	public IResponseFilter GetResourceResponseFilter( IWebBrowser browser, IBrowser cefBrowser, IFrame frame, IRequest request, IResponse response ) {
		return null;
	}
	
	public void OnResourceLoadComplete( IWebBrowser browser, IBrowser cefBrowser, IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, long size ) {
	}
	
	/// <summary>
	/// The first call joins the request's own X-Navigator value with "client", dropping a null or
	/// empty value. Existing "app" gives "app; client", and none gives "client". Later calls return
	/// that cached text whatever the request holds.
	/// </summary>
	static string GetRequestType( IRequest request ) {
		if( NavigatorHeader == null ) {
			NavigatorHeader = String.Join( "; ", new[] { request.Headers[ "X-Navigator" ], "client" }
										.Where( item => !String.IsNullOrEmpty( item  ) ) );
		}
		
		return NavigatorHeader;
	}
}

public sealed class BrowserSettings : IDeviceInfo {
	public BrowserSettings() {
	}
	
	/// <summary>
	/// Each getter returns a fixed literal that does not depend on the machine.
	/// </summary>
	public string GetDeviceName() {
		return "device-name";
	}
	
	public string GetDeviceId() {
		return "device-id";
	}
	
	public string GetDeviceModel() {
		return "device-model";
	}
	
	public string GetDeviceVersion() {
		return "device-version";
	}
	
	public string GetDeviceSerial() {
		return "device-serial";
	}
}
