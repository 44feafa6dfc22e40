using System;

public interface IPropertyBag
{
    string GetChannelName();
    void SetChannelName(string name);
    /// <summary>
    /// Hands the value and its flag to the subscribed handler.
    /// </summary>
    void Publish(string value, bool flag);
    /// <summary>
    /// The handler receives each published value and its flag.
    /// </summary>
    void Subscribe(Action<string, bool> handler);
}
