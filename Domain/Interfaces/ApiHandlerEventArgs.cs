using RenbeNex.Contracts;
using System;

namespace SelmeNex.Domain.Interfaces
{
    /// <summary>
    /// Payload for an API event; ArgsJson stays null when the event is raised with no arguments.
    /// </summary>
    public class ApiHandlerEventArgs : EventArgs, IValidServiceMessage, IServiceMessage
    {
        public ApiHandlerEventArgs(string eventName, string argsJson = null)
        {
            EventName = eventName;
            ArgsJson = argsJson;
        }

        public string EventName { get; }
        public string ArgsJson { get; }
    }
}
