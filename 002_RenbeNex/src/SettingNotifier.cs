using System;

internal sealed class SettingNotifier : IPropertyBag
{
	private Action<string, bool> callback;

	private string currentValue;

	[global::System.Runtime.CompilerServices.SpecialName]
	public string __nf8988dcc21fead21b0e29309()
	{
		return currentValue;
	}

	[global::System.Runtime.CompilerServices.SpecialName]
	public void __nf8988dcc21fead21b0e29309(string value)
	{
		currentValue = value;
	}

	public void __nf8988dcc21fead21b0e29309(string value, bool flag = true)
	{
		// A call made before a handler is set does nothing.
		callback?.Invoke(value, flag);
	}

	public void __nf8988dcc21fead21b0e29309(Action<string, bool> handler)
	{
		// Only one handler is kept; setting another replaces it, and null turns notification off.
		callback = handler;
	}
}
