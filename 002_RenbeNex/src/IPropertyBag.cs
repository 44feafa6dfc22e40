using System;

public interface IPropertyBag
{
    string Log();
    void Log(string message);
    /// <summary>
    /// safeForProd marks messages that may be kept in production logs.
    /// </summary>
    void Log(string message, bool safeForProd);
    /// <summary>
    /// The builder receives a message and its safeForProd flag.
    /// </summary>
    void Log(Action<string, bool> buildLogString);
}
