using System;

namespace RenbeNex.Contracts
{
    /// <summary>
    /// Marks a message that may cross the service boundary.
    /// </summary>
    interface IValidServiceMessage { }

    interface IServiceMessage { }

    /// <summary>
    /// This is a payload with no data; the message type alone carries the request.
    /// </summary>
    internal partial class DisableRegistryFeaturesClientRequest : IPayload
    { }

    internal partial class HasRegisteredForRestart : IPayload
    { }

    /// <summary>
    /// It is both an event argument and a payload, so the same object can be raised locally or
    /// sent.
    /// </summary>
    public partial class HasRegisteredArgs : EventArgs, IPayload
    {
        public bool HasRegistered { get; set; }
    }

    internal partial class RegisterForRestart : IPayload
    { }
}
