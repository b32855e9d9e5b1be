namespace PelveRen.Arcade.Online;
/// <summary>
/// Installs a downloaded app package in the way of the current platform.
/// </summary>
public interface IAppInstaller
{
/// <summary>The name of the platform (<c>windows</c>/<c>android</c>/<c>linux</c>/<c>macos</c>).</summary>
string Platform { get; }
/// <summary>Can this installer install a package?</summary>
bool CanInstall { get; }
/// <summary>The folder the package is downloaded into.</summary>
string DownloadFolder { get; }
/// <summary>Installs <paramref name="package"/> of <paramref name="release"/> and returns
/// a text for the user.</summary>
Task<string> InstallAsync(string package, AppRelease release);
/// <summary>Does the app have to exit for the install?</summary>
bool ExitsApp { get; }
/// <summary>Opens the given URL.</summary>
void Open(string url);
/// <summary>Does installing need a permission the user must grant first? Default: no.</summary>
bool NeedsPermission => false;
/// <summary>Asks the user for that permission. Default: does nothing.</summary>
void AskPermission() { }
/// <summary>The name of the operating system. Default: <see cref="AppUpdates.DescribeSystem"/>.</summary>
string OsName => AppUpdates.DescribeSystem();
}
