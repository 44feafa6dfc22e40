// Small replacement for the Rssdp library (SSDP discovery), written for this program's callers.
// This file holds DiscoveredSsdpDevice: one device that answered an SSDP search, as read from
// its "HTTP/1.1 200 OK" reply (ST, USN, LOCATION, CACHE-CONTROL max-age and all the headers).
using System;
using System.Collections.Generic;

namespace Rssdp
{
    public sealed class DiscoveredSsdpDevice
    {
        /// <summary>The ST header: the search target (device or service type) the device answered for.</summary>
        public string NotificationType { get; set; }

        /// <summary>The USN header: the device's unique service name.</summary>
        public string Usn { get; set; }

        /// <summary>The LOCATION header: where the device's description document is.</summary>
        public Uri DescriptionLocation { get; set; }

        /// <summary>The max-age of the CACHE-CONTROL header; zero when the reply gave none.</summary>
        public TimeSpan CacheLifetime { get; set; }

        /// <summary>When the reply was received.</summary>
        public DateTimeOffset AsAt { get; set; }

        /// <summary>Every header of the reply, by name, with case-insensitive names.</summary>
        public IDictionary<string, string> ResponseHeaders { get; set; } =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }
}
