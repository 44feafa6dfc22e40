using System;

internal sealed class SettingNotifier : IPropertyBag, IStringSetting
{
	private Action<string, bool> callback;

	private string currentValue;

	public string GetChannelName()
	{
		return currentValue;
	}

	public void SetChannelName(string value)
	{
		currentValue = value;
	}

	public void Publish(string value, bool flag = true)
	{
		// A call made before a handler is set does nothing.
		callback?.Invoke(value, flag);
	}

	public void Subscribe(Action<string, bool> handler)
	{
		// Only one handler is kept; setting another replaces it, and null turns notification off.
		callback = handler;
	}
}
