using System.Text.Json;

namespace PelveRen.Arcade.Online;

/// <summary>
/// Is this build one of the newest? Asks the backend once a launch (and again every few hours for the players
/// who never close the app); a newer build of <i>this platform</i> shows up as <see cref="Latest"/>.
/// Without an installer nothing is checked.
/// </summary>
public sealed class AppUpdates
{
	/// <summary>How often a running game asks again, on top of having asked when it opened.</summary>
	public static readonly TimeSpan CheckEvery = TimeSpan.FromHours(6);

	/// <summary>
	/// How many times a download is tried, each try going on from where the last one stopped.
	/// </summary>
	public const int MaxAttempts = 8;

	/// <summary>
	/// The version string the deploy writes, so never assume it – compare numbers, see <see cref="IsNewer"/>.
	/// </summary>
	public static string Current => OnlineConfig.AppVersion;

	public IAppInstaller? Installer { get; }

	readonly HttpClient _http;
	readonly string _server;
	readonly string? _deviceFolder;
	DateTimeOffset _checkedAt = DateTimeOffset.MinValue;
	Task? _checking;

	public AppUpdates(string server, IAppInstaller? installer, string? deviceFolder = null, HttpMessageHandler? handler = null)
	{
		_server = OnlineConfig.Clean(server);
		Installer = installer;
		_deviceFolder = deviceFolder;
		// no overall timeout: each request brings its own cancellation.
		_http = handler is null ? new HttpClient() : new HttpClient(handler);
		_http.Timeout = Timeout.InfiniteTimeSpan;
		// so the backend's log knows which build is asking, and on which platform.
		_http.DefaultRequestHeaders.UserAgent.ParseAdd($"FitRace/{Current} ({installer?.Platform ?? "app"})");
	}

	/// <summary>
	/// A random id for this device, kept beside the game's own files. null where there is no folder to keep it,
	/// or the file can be neither read nor written.
	/// </summary>
	public string? DeviceId()
	{
		if (_deviceFolder is null) return null;
		var file = Path.Combine(_deviceFolder, "device.id");
		try
		{
			// An existing id is reused only if it parses as a GUID. Anything else is overwritten
			// with a fresh id. Both paths return the 32-hex-digit "N" form.
			if (File.Exists(file) && Guid.TryParse(File.ReadAllText(file).Trim(), out var seen)) return seen.ToString("N");
			Directory.CreateDirectory(_deviceFolder);
			var draw = Guid.NewGuid().ToString("N");
			File.WriteAllText(file, draw);
			return draw;
		}
		catch (Exception error) when (error is IOException or UnauthorizedAccessException) { return null; }
	}

	/// <summary>What the device says about itself: the operating system's name and version.</summary>
	public static string DescribeSystem()
	{
		var version = Environment.OSVersion.Version;
		// Windows 11 still reports major version 10, so build 22000 or later is what separates it
		// from Windows 10.
		if (OperatingSystem.IsWindows()) return version.Major == 10 ? version.Build >= 22000 ? "Windows 11" : "Windows 10" : $"Windows {version.Major}.{version.Minor}";
		if (OperatingSystem.IsMacOS() || OperatingSystem.IsMacCatalyst()) return $"macOS {version.Major}.{version.Minor}";
		if (OperatingSystem.IsIOS()) return $"iOS {version.Major}.{version.Minor}";
		if (OperatingSystem.IsAndroid()) return "Android";
		if (OperatingSystem.IsLinux())
		{
			try
			{
				// The first PRETTY_NAME line wins, with surrounding quotes stripped. A missing or
				// unreadable file falls through to the generic name below.
				foreach (var line in File.ReadLines("/etc/os-release"))
					if (line.StartsWith("PRETTY_NAME=", StringComparison.Ordinal)) return line["PRETTY_NAME=".Length..].Trim('"');
			}
			catch (Exception error) when (error is IOException or UnauthorizedAccessException) { }
		}
		// macOS, iOS and Android are matched above, so a Unix platform here is reported as plain
		// "Linux".
		return Environment.OSVersion.Platform == PlatformID.Unix ? "Linux" : Environment.OSVersion.VersionString;
	}

	/// <summary>
	/// The check's address: the platform, the version this build says it is, the name the OS calls itself (at most 60 characters)
	/// and the device id, where there is one.
	/// </summary>
	public string CheckUrl()
	{
		var parts = new List<string>();
		if (Installer is { } installer)
		{
			parts.Add("platform=" + Uri.EscapeDataString(installer.Platform));
			parts.Add("version=" + Uri.EscapeDataString(Current));
			var os = installer.OsName;
			// The name is cut to 60 characters before escaping, so the escaped value can be longer
			// than 60.
			parts.Add("os=" + Uri.EscapeDataString(os.Length > 60 ? os[..60] : os));
			// The id is hex digits only, so it needs no escaping. The first call may create the id
			// file.
			if (DeviceId() is { } device) parts.Add("device=" + device);
		}
		// Without an installer the address carries no query at all.
		return _server + "/api/version" + (parts.Count > 0 ? "?" + string.Join('&', parts) : "");
	}

	/// <summary>The newest release of our platform, once one is known.</summary>
	public AppRelease? Latest { get; private set; }

	/// <summary>Is the newest one newer than this build?</summary>
	public bool Available { get => Latest is { } l && IsNewer(l.Version, Current); }

	/// <summary>Two version numbers, compared – a missing build number counts as zero and the revision is ignored.</summary>
	public static bool IsNewer(string version, string than)
		=> Version.TryParse(version, out var v) && Version.TryParse(than, out var seen) && Normal(v) > Normal(seen);

	static Version Normal(Version v) => new(v.Major, v.Minor, Math.Max(0, v.Build));

	public void CheckNow(DateTimeOffset now)
	{
		// No installer or no server means no request.
		if (Installer is null || _server.Length == 0) return;
		// A check still in flight is never started twice.
		if (_checking is { IsCompleted: false }) return;
		if (now - _checkedAt < CheckEvery) return;
		// The time is stamped before the request, so a failed check also waits CheckEvery before
		// the next try. MinValue lets the first call through.
		_checkedAt = now;
		_checking = CheckAsync();
	}

	public async Task CheckAsync()
	{
		if (Installer is null) return;
		try
		{
			// These ten seconds cover the whole exchange, reading the body included.
			using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
			using var answer = await _http.GetAsync(CheckUrl(), cts.Token);
			if (!answer.IsSuccessStatusCode) return;
			// one block per platform; a platform the backend has nothing for is simply not there.
			using var document = await JsonDocument.ParseAsync(await answer.Content.ReadAsStreamAsync(cts.Token), cancellationToken: cts.Token);
			// When our platform is absent or not an object, Latest keeps whatever it held before.
			if (!document.RootElement.TryGetProperty(Installer.Platform, out var ours) || ours.ValueKind != JsonValueKind.Object) return;
			// GetString throws InvalidOperationException on a non-string value. That is caught
			// below, so such an answer is ignored.
			var version = ours.TryGetProperty("version", out var v) ? v.GetString() : null;
			var url = ours.TryGetProperty("url", out var u) ? u.GetString() : null;
			if (version is null || url is null) return;
			// what it is and where to get it, its size, its digest and its notes.
			Latest = new AppRelease(version, Absolute(url),
				ours.TryGetProperty("size", out var size) && size.TryGetInt64(out var bytes) ? bytes : 0,
				ours.TryGetProperty("sha256", out var sum) && sum.ValueKind == JsonValueKind.String ? sum.GetString() : null,
				ours.TryGetProperty("notes", out var notes) && notes.ValueKind == JsonValueKind.String ? notes.GetString() ?? "" : "");
		}
		catch (Exception error) when (error is HttpRequestException or OperationCanceledException or JsonException or InvalidOperationException) { }
	}

	/// <summary>
	/// Only a leading slash is resolved against the server; any other value is used as given.
	/// </summary>
	string Absolute(string url) => url.StartsWith('/') ? _server + url : url;

	/// <summary>What the badge opens: the release's own address when it came without a digest, otherwise the install page.</summary>
	public string Page => Latest is { Sha256: null } latest ? latest.Url : _server + "/#install";

	/// <summary>
	/// Downloads <paramref name="release"/> into the installer's download folder and returns the package's path. A try
	/// that drops or stalls is followed by another from where it stopped (up to <see cref="MaxAttempts"/>); a package
	/// whose digest is not the release's is thrown away.
	/// </summary>
	public async Task<string> DownloadAsync(AppRelease release, IProgress<float> progress, CancellationToken cancel)
	{
		if (Installer is null) throw new UpdateException("THIS VERSION CAN'T UPDATE ITSELF");
		Directory.CreateDirectory(Installer.DownloadFolder);
		var name = Path.GetFileName(new Uri(release.Url).LocalPath);
		var package = Path.Combine(Installer.DownloadFolder, name.Length > 0 ? name : "update");
		var buffer = new byte[81920];
		long got = 0;
		await using (var file = new FileStream(package, FileMode.Create))
		{
			for (var attempt = 1; ; attempt++)
			{
				try
				{
					using var request = new HttpRequestMessage(HttpMethod.Get, release.Url);
					if (got > 0) request.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(got, null);
					using var answer = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel);
					if (!answer.IsSuccessStatusCode) throw new UpdateException($"THE SERVER SAID {(int)answer.StatusCode} - TRY AGAIN LATER");
					// A server that ignores the range sends the whole package again.
					if (got > 0 && answer.StatusCode != System.Net.HttpStatusCode.PartialContent) { got = 0; file.SetLength(0); }
					long total = release.Size > 0 ? release.Size : got + (answer.Content.Headers.ContentLength ?? 0);
					await using var body = await answer.Content.ReadAsStreamAsync(cancel);
					int read;
					while ((read = await ReadAsync(body, buffer, cancel)) > 0)
					{
						await file.WriteAsync(buffer.AsMemory(0, read), cancel);
						got += read;
						if (total > 0) progress.Report(Math.Min(1f, got / (float)total));
					}
					break;
				}
				catch (Exception error) when ((error is StalledException or HttpRequestException or IOException) && attempt < MaxAttempts && !cancel.IsCancellationRequested)
				{
					await Task.Delay(TimeSpan.FromSeconds(attempt), cancel);
				}
			}
		}
		if (!string.IsNullOrEmpty(release.Sha256))
		{
			await using var written = File.OpenRead(package);
			var digest = Convert.ToHexString(await System.Security.Cryptography.SHA256.HashDataAsync(written, cancel));
			if (!digest.Equals(release.Sha256, StringComparison.OrdinalIgnoreCase))
			{
				written.Close();
				File.Delete(package);
				throw new UpdateException("THE DOWNLOAD CAME DAMAGED - TRY AGAIN");
			}
		}
		progress.Report(1);
		return package;
	}

	/// <summary>
	/// One read off a download, given up as stalled when nothing arrives for thirty seconds.
	/// </summary>
	static async Task<int> ReadAsync(Stream from, byte[] buffer, CancellationToken cancel)
	{
		using var stall = CancellationTokenSource.CreateLinkedTokenSource(cancel);
		try { stall.CancelAfter(TimeSpan.FromSeconds(30)); return await from.ReadAsync(buffer, stall.Token); }
		catch (OperationCanceledException) when (!cancel.IsCancellationRequested) { throw new StalledException(); }
	}

	sealed class StalledException : Exception { }
}

/// <summary>An update that could not be done, with the reason.</summary>
public sealed class UpdateException(string message) : Exception(message);
