using System;

/// <summary>
/// This is the persisted pairing state; the secondary URL is a second remote endpoint.
/// </summary>
internal interface IPairingState
{
    bool IsParied { get; set; }
    string RemoteUrl { get; set; }
    string SecondaryRemoteUrl { get; set; }
    DateTime? LastPairedDate { get; set; }
    string PreparedWith { get; set; }
    string StartUrl { get; set; }
    string StartupPath { get; set; }
}
