namespace PelveRen.Arcade.Online;

/// <summary>One-time transfer code and when it expires.</summary>
public sealed record TransferTicket(string Code, DateTimeOffset ExpiresAt);
