/*
 * Publishes battery state as a feed. The monitor's change callbacks are re-fired as "OnChange"
 * events carrying the status, and the "GetCurrent" request reads the monitor's current status
 * through an async adapter.
 */
using System.Collections.Generic;
using System;
using SelmeNex.Domain.Interfaces;

internal sealed class BatteryStatusFeed : FeedBase
{
    private readonly IBatteryMonitor source;

    public BatteryStatusFeed(IBatteryMonitor source)
    {
        if (source == null)
            throw new ArgumentNullException(nameof(source));

        this.source = source;
        // The handler is registered in the constructor, after the null check, so change events
        // reach this feed for its whole lifetime.
        this.source.AddBatteryHandler(ValueChanged);
    }

    public override string Name
    {
        get { return "OnBatterStateChanged"; }
    }

    protected override IReadOnlyDictionary<string, FeedBase.ServiceHandler> GetValueMap()
    {
        return new Dictionary<string, FeedBase.ServiceHandler>()
        {
            { "GetCurrent",  new AsyncAdapter<BatteryStatus>(Source, null) }
        };
    }

    private void ValueChanged(object sender, BatteryStatus batteryStatus)
    {
        FireEvent("OnChange", batteryStatus, null);
    }

    private BatteryStatus Source()
    {
        return source.GetBatteryStatus();
    }
}
