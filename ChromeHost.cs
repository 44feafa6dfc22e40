/*
 * Hosts a browser window and routes named API calls and events between it and registered handlers.
 * Most browser-facing calls pass straight through to the wrapped window. CallApiAsync splits an
 * API string into a handler name and a method name, finds the handler in a name-keyed table filled
 * by RegisterHandler, and passes the call to it. Events raised by handlers go to the bridge stored
 * by RegisterApi, so RegisterApi must run before any handler raises an event. Started and stopped
 * listeners live in delegate fields that are updated without locks.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SelmeNex.Domain.Interfaces;


internal sealed class ChromeHost : IApiHost, IDelegateInvoker
{
	private readonly IBrowserWindow browser;

	private IBrowserBridge bridge;

	private EventHandler started;

	private EventHandler stopped;

	/// <summary>
	/// Keyed by each handler's GetApiName with the default case-sensitive ordinal comparer, so each
	/// name maps to exactly one handler.
	/// </summary>
	private readonly Dictionary<string, IApiHandler> handlers = new Dictionary<string, IApiHandler>();

	public ChromeHost(IBrowserWindow browser)
	{
		this.browser = browser;
	}

	/// <summary>
	/// Compiled once and shared by all instances. Singleline lets the dot match newlines.
	/// CallApiAsync reads two named groups from each match.
	/// </summary>
	private static readonly Regex ApiPattern = new Regex(ResourceStrings2.awt(1517534149), RegexOptions.Compiled | RegexOptions.Singleline);

	public void RegisterApi(IBrowserBridge bridge)
	{
		this.bridge = bridge;
	}

	public void RegisterHost(IBrowserHost host)
	{
		this.browser.RegisterHost(host);
	}

	public void AddStartedListener(EventHandler handler)
	{
		// Lock-free update: it builds a new delegate from a snapshot and stores it only if the
		// field still holds that snapshot. Otherwise it retries with the value that
		// CompareExchange returned. Delegates are immutable, so concurrent adds and removes are
		// not lost.
		EventHandler currentHandlers = this.started;
		EventHandler expectedHandlers;
		do
		{
			expectedHandlers = currentHandlers;
			EventHandler value = (EventHandler)Delegate.Combine(expectedHandlers, handler);
			currentHandlers = Interlocked.CompareExchange<EventHandler>(ref this.started, value, expectedHandlers);
		}
		while (currentHandlers != expectedHandlers);
	}

	public void RemoveStartedListener(EventHandler handler)
	{
		EventHandler currentHandlers = this.started;
		EventHandler expectedHandlers;
		do
		{
			expectedHandlers = currentHandlers;
			EventHandler value = (EventHandler)Delegate.Remove(expectedHandlers, handler);
			currentHandlers = Interlocked.CompareExchange<EventHandler>(ref this.started, value, expectedHandlers);
		}
		while (currentHandlers != expectedHandlers);
	}

	/// <summary>
	/// Uses the same compare-exchange loop, but on the stopped field.
	/// </summary>
	public void AddEventHandler(EventHandler handler)
	{
		EventHandler currentHandlers = this.stopped;
		EventHandler expectedHandlers;
		do
		{
			expectedHandlers = currentHandlers;
			EventHandler value = (EventHandler)Delegate.Combine(expectedHandlers, handler);
			currentHandlers = Interlocked.CompareExchange<EventHandler>(ref this.stopped, value, expectedHandlers);
		}
		while (currentHandlers != expectedHandlers);
	}

	public void RemoveEventHandler(EventHandler handler)
	{
		EventHandler currentHandlers = this.stopped;
		EventHandler expectedHandlers;
		do
		{
			expectedHandlers = currentHandlers;
			EventHandler value = (EventHandler)Delegate.Remove(expectedHandlers, handler);
			currentHandlers = Interlocked.CompareExchange<EventHandler>(ref this.stopped, value, expectedHandlers);
		}
		while (currentHandlers != expectedHandlers);
	}

	public IObservable<string> MessageStream()
	{
		return this.browser.MessageStream();
	}

	public Control BrowserControl()
	{
		return this.browser.BrowserControl();
	}

	public object InvokeDelegate(Delegate method)
	{
		// When a control exists, Control.Invoke runs the delegate on the thread that owns the
		// control's handle and blocks until it returns. Otherwise the delegate runs on the calling
		// thread with no arguments.
		Control control = this.BrowserControl();
		if (control != null)
		{
			return control.Invoke(method);
		}
		return method.DynamicInvoke(Array.Empty<object>());
	}

	public void Reload()
	{
		this.browser.Reload();
	}

	public void SetEnabled(bool enabled)
	{
		this.browser.SetFlag(enabled);
	}

	/// <summary>
	/// Every subscription sends the text again. Disposing the subscription stops the wait for a
	/// reply.
	/// </summary>
	public IObservable<string> ObserveApi(string text)
	{
		// The text is sent once the caller subscribes, after the stream is watched, so the reply that
		// follows it is the first message and completes the sequence.
		return Observable.Create<string>(observer =>
		{
			IDisposable subscription = Observable.FirstAsync(this.browser.MessageStream()).Subscribe(observer);
			this.browser.SendText(text);
			return subscription;
		});
	}

	public IObservable<string> ObserveEvents()
	{
		return this.browser.GetValues();
	}

	public IObservable<bool> ObserveState()
	{
		return this.browser.ObserveState();
	}

	public void OnStarted()
	{
		this.started?.Invoke(this, EventArgs.Empty);
	}

	public string GetSnapshot()
	{
		// Blocks until the call finishes. A failed task surfaces here as an AggregateException
		// thrown by Result.
		return this.CallApiAsync(ResourceStrings2.awt(1517534189), null).Result;
	}

	public string GetLatest()
	{
		return this.CallApiAsync(ResourceStrings2.awt(1517533709), null).Result;
	}

	public void OnStopped()
	{
		this.stopped?.Invoke(this, EventArgs.Empty);
	}

	public void RegisterHandler(IApiHandler handler)
	{
		if (handler == null)
		{
			throw new ArgumentNullException(ResourceStrings2.awt(1517533743));
		}
		// On a duplicate name, Add throws ArgumentException before AddHandler runs, so a rejected
		// handler never gets wired to OnHandlerEvent.
		this.handlers.Add(handler.GetApiName(), handler);
		handler.AddHandler(new EventHandler<ApiHandlerEventArgs>(OnHandlerEvent));
	}

	internal void RaiseStarted()
	{
		this.started?.Invoke(this, EventArgs.Empty);
	}

	internal void RaiseStopped()
	{
		this.stopped?.Invoke(this, EventArgs.Empty);
	}

	public Task<string> CallApiAsync(string api, string argsJson)
	{
		// A null api is matched as empty text instead of throwing. All failures below come back as
		// faulted tasks, so nothing throws synchronously and callers see the error when they
		// await.
		Match match = ChromeHost.ApiPattern.Match(api ?? string.Empty);
		if (!match.Success)
		{
			return Task.FromException<string>(new Exception(ResourceStrings2.awt(1517533778) + api + ResourceStrings2.awt(1517525529)));
		}
		string apiName = match.Groups[ResourceStrings2.awt(1517533816)].Value;
		string methodName = match.Groups[ResourceStrings2.awt(1517533802)].Value;
		if (!this.handlers.TryGetValue(apiName, out var handler))
		{
			return Task.FromException<string>(new Exception(ResourceStrings2.awt(1517533855) + api + ResourceStrings2.awt(1517533885) + apiName + ResourceStrings2.awt(1517533864)));
		}
		// The handler exists, but the method must also be one that the handler reports through
		// HasApi.
		if (!handler.HasApi(methodName))
		{
			return Task.FromException<string>(new Exception(ResourceStrings2.awt(1517533855) + api + ResourceStrings2.awt(1517533885) + apiName + ResourceStrings2.awt(1517533890) + methodName + ResourceStrings2.awt(1517525529)));
		}
		return handler.InvokeApiAsync(methodName, argsJson);
	}

	private void OnHandlerEvent(object sender, ApiHandlerEventArgs e)
	{
		// The sender is cast to IApiHandler, and its name tags the event so the bridge can tell
		// apart events from different handlers.
		this.bridge.Publish(((IApiHandler)sender).GetApiName(), e.EventName, e.ArgsJson);
	}
}
