namespace PelveRen.Arcade.Online;

/// <summary>
/// Data-handoff request mirrors the Worker schema.
/// Big save reports move here when one score request would be too large.
/// </summary>
public sealed record TransferRow(string Data, int? Parts = null);

/// <summary>
/// Data-handoff import receipt names the temporary server session id.
/// The client sends that id back with bounded report parts.
/// </summary>
public sealed record TransferUpload(string Id, int PartSize);
