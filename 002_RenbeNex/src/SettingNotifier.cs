using System;

internal sealed class SettingNotifier : IPropertyBag, IStringSetting
{
	private Action<string, bool> callback;

	private string currentValue;

	[global::System.Runtime.CompilerServices.SpecialName]
	public string Log()
	{
		return currentValue;
	}

	[global::System.Runtime.CompilerServices.SpecialName]
	public void Log(string value)
	{
		currentValue = value;
	}

	public void Log(string value, bool flag = true)
	{
		// A call made before a handler is set does nothing.
		callback?.Invoke(value, flag);
	}

	public void Log(Action<string, bool> handler)
	{
		// Only one handler is kept; setting another replaces it, and null turns notification off.
		callback = handler;
	}

	public string GetChannelName() => Log();

	public void SetChannelName(string name) => Log(name);

	public void Publish(string value, bool flag) => Log(value, flag);

	public void Subscribe(Action<string, bool> handler) => Log(handler);
}
