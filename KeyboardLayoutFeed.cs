/*
 * Exposes keyboard layouts as a feed. Layout-change notifications from the string event source are
 * re-fired as events that wrap the new value. Requests return all layouts, one layout by id, or
 * the current layout id, or run the "Exists" entry, which activates a layout through the invoker.
 */
using System.Collections.Generic;
using System;
using SelmeNex.Domain.Interfaces;

internal sealed class KeyboardLayoutFeed : FeedBase
{
    private readonly IDelegateInvoker invoker;
    private readonly IStringEvents source;

    public KeyboardLayoutFeed(IDelegateInvoker invoker, IStringEvents layoutEvents)
    {
        // Only the event source is checked here; invoker is stored as given and is used only by
        // Exists.
        if (layoutEvents == null)
            throw new ArgumentNullException(nameof(layoutEvents));

        this.invoker = invoker;
        source = layoutEvents;

        // Registering in the constructor forwards every notification for as long as the source
        // keeps the handler.
        source.AddStringHandler(ValueChanged);
    }

    public override string Name
    {
        get { return ResourceStrings2.awt(1517520843); }
    }

    protected override IReadOnlyDictionary<string, FeedBase.ServiceHandler> GetValueMap()
    {
        // A new map is built on each call; the id-taking entries take their argument from the
        // caller.
        return new Dictionary<string, FeedBase.ServiceHandler>()
        {
            { "GetCurrent",  new AsyncAdapter<KeyboardLayout[]>(Contents, null)},
            { "Get", new ComputedValueEntry<string, KeyboardLayout>(Content, null, null)},
            { "GetCurrentRaw", new AsyncAdapter<string>(ContentRaw, null) },
            { "Exists", new ComputedValueEntry<string, bool>(Exists, null, null) }
        };
    }

    private void ValueChanged(object sender, string newValue)
    {
        // The new value is wrapped in a ValueHolder rather than sent as a bare string.
        FireEvent(ResourceStrings2.awt(1517520478), new ValueHolder<string>(newValue), null);
    }

    private KeyboardLayout[] Contents()
    {
        return source.GetLayouts();
    }

    private KeyboardLayout Content(string layoutId)
    {
        return source.GetLayout(layoutId);
    }

    private string ContentRaw()
    {
        return source.GetCurrentLayoutId();
    }

    private bool Exists(string layoutId)
    {
        // This calls ActivateLayout with the id through the invoker and casts the returned object
        // to bool, so the invoker must return the delegate's own bool result.
        return (bool)invoker.InvokeDelegate(new Func<bool>(() => source.ActivateLayout(layoutId)));
    }
}
