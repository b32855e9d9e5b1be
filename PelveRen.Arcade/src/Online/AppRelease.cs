namespace PelveRen.Arcade.Online;
/// <summary>An app version the server offers for download.</summary>
public sealed record AppRelease(string Version, string Url, long Size, string Sha256, string Notes);
