using System.Text.Json;
using System.Text.RegularExpressions;
namespace PelveRen.Arcade.Online;
/// <summary>
/// One advertising banner the server offers. The picture is stored locally under its
/// file name. The banner says where it is shown and how large its share of the turns is.
/// </summary>
public sealed record AdBanner(string Id, string Image, bool Track, bool Road,
int Weight, bool Main = false, string Name = "")
{
/// <summary>File name of the banner picture, also its local name on the tablet.</summary>
public string File => Image[(Image.LastIndexOf('/') + 1)..];
/// <summary>Is the banner shown on the given placement (track, road or either)?</summary>
public bool On(string place) => place switch
{
AdBanners.Track => Track,
AdBanners.Road => Road,
AdBanners.App => Track || Road,
_ => false,
};
}
/// <summary>
/// Sponsored banners. The class fetches the banner index from the server and downloads the
/// pictures the tablet does not have yet. It then serves the banners from the local folder.
///
/// Downloading is careful:
/// - the received index is saved beside the pictures (<c>ads.json</c>), so a restart shows
///   the banners already downloaded;
/// - each picture is downloaded into a temp file and moved to its name only when complete;
/// - a picture larger than <see cref="MaxPicture"/> is not accepted;
/// - errors are swallowed, so a failed attempt never stops the race.
///
/// <see cref="Version"/> rises whenever <see cref="Ready"/> is replaced.
/// </summary>
public sealed partial class AdBanners
{
/// <summary>Placement: banners shown on the track view.</summary>
public const string Track = "track";
/// <summary>Placement: banners shown on the road view.</summary>
public const string Road = "road";
/// <summary>Placement: banners shown on either view.</summary>
public const string App = "app";
/// <summary>Length of one turn in seconds: each turn shows the next banner of the ring.</summary>
public const double TurnSeconds = 12;
/// <summary>Index of the row that holds the main banner.</summary>
public const int MainRow = 0;
/// <summary>Upper bound for one picture in bytes.</summary>
public const long MaxPicture = 8 * 1024 * 1024;
/// <summary>How often a new list is asked from the server.</summary>
public static readonly TimeSpan CheckEvery = TimeSpan.FromHours(6);
readonly HttpClient _http;
readonly string _server;
readonly string _folder;
readonly Func<string> _device;
Task? _checking;
int _version;
const string ListFile = "ads.json";
DateTimeOffset _checkedAt = DateTimeOffset.MinValue;
IReadOnlyList<AdBanner> _ready = [];
public AdBanners(string server, string folder, Func<string>? device = null,
HttpMessageHandler? handler = null)
{
_server = OnlineConfig.Clean(server);
_folder = folder;
_device = device ?? (()=>null);
_http = handler is null ? new() : new(handler);
_http.Timeout = TimeSpan.FromSeconds(30);
_http.DefaultRequestHeaders.UserAgent.ParseAdd($"FitRace/{OnlineConfig.AppVersion}");
// the banners that are already downloaded are available right after starting.
if (_folder is not null) Ready = Load();
}
bool Enabled => _server.Length > 0 && _folder is not null;
/// <summary>The banners available at the moment.</summary>
public IReadOnlyList<AdBanner> Ready
{
get => _ready;
private set { _ready = value; Interlocked.Increment(ref _version); }
}
/// <summary>Rises each time the banner list is replaced.</summary>
public int Version => Volatile.Read(ref _version);
/// <summary>The first main banner meant for the given placement, or null.</summary>
public AdBanner? Sponsor(string place) =>
Ready.FirstOrDefault(b => b.Main && b.On(place));
/// <summary>The banner on show on the given placement at the given time: the banners of
/// the placement form a ring (<see cref="Turns"/>), and each turn of
/// <see cref="TurnSeconds"/> seconds moves one step along it.</summary>
public AdBanner? Turn(string place, double time)
{
var list = Turns([.. Ready.Where(b => b.On(place))]);
if (list.Count == 0) return null;
// Negative times count as turn 0. At 30 seconds, 30 / 12 gives turn 2, which shows slot 2 of a
// 5-banner ring.
var slot = (int)(Math.Max(0, time) / TurnSeconds) % list.Count;
return list[slot];
}
/// <summary>Order of the banners in the turn ring, shared out by weight with <see cref="Rows"/>.
/// The ring has the total weight as its length, at most 12, but never fewer
/// slots than there are banners.</summary>
public static List<AdBanner> Turns(IReadOnlyList<AdBanner> banners)
{
if (banners.Count == 0) return [];
// Weights 3 and 2 give a 5-slot ring. Three banners of weight 10 give 12 slots. Fifteen banners of
// weight 1 give 15 slots, so every banner keeps at least one turn.
var length = Math.Max(banners.Count, Math.Min(12, banners.Sum(b => b.Weight)));
return [.. Rows(banners, length).OfType<AdBanner>()];
}
/// <summary>Local path of a banner picture.</summary>
public string PathOf(AdBanner banner) => Path.Combine(_folder ?? "", banner.File);
/// <summary>Starts a refresh when the last check is older than <see cref="CheckEvery"/>
/// and no refresh is running.</summary>
public void CheckNow(DateTimeOffset now)
{
// The check time is stamped before the refresh starts, so a failed refresh still waits a full
// CheckEvery before the next try.
if (!Enabled || _checking is { IsCompleted: false } || now - _checkedAt < CheckEvery) return;
_checkedAt = now;
_checking = RefreshAsync();
}
// Banner picture path on the server: jpg / png under /media/ or /img/.
// A banner with another path is not put in the list.
[GeneratedRegex("^/(media|img)/[A-Za-z0-9_\\-]{1,80}\\.(jpg|png)$")]
private static partial Regex ImageRule();
[GeneratedRegex("^[A-Za-z0-9_\\-]{1,40}$")]
private static partial Regex IdRule();
/// <summary>Fetches the banner list and downloads the pictures the tablet does not have yet.</summary>
public async Task RefreshAsync()
{
try
{
using var response = await _http.GetAsync($"{_server}/api/ads",
HttpCompletionOption.ResponseHeadersRead);
if (!response.IsSuccessStatusCode) return;
var received = Parse(await response.Content.ReadAsStringAsync());
// Records compare by value, so an unchanged index is not written again. Ready is still replaced,
// so Version rises after every successful fetch.
var changed = !Same(Ready, received);
if (changed)
{
try
{
Directory.CreateDirectory(_folder!);
File.WriteAllText(Path.Combine(_folder!, ListFile),
JsonSerializer.Serialize(received));
}
catch (Exception) { }
}
foreach (var banner in received)
{
var path = PathOf(banner);
// Only missing pictures are fetched. A file that already exists under the same name is kept as it
// is.
if (!File.Exists(path)) await DownloadAsync(banner, path);
}
Ready = [.. received.Where(b => File.Exists(PathOf(b)))];
}
catch (Exception)
{
// connection, HTTP, parsing or file errors: the next check tries again.
}
}
/// <summary>Reads the banner index. A banner needs a valid id and picture path and must be
/// shown on the track or on the road. The weight is clamped to 1..10 (default 1), and
/// the optional name is trimmed and cut to 60 characters.</summary>
public static List<AdBanner> Parse(string json)
{
var list = new List<AdBanner>();
using var document = JsonDocument.Parse(json);
if (!document.RootElement.TryGetProperty("ads", out var array) ||
array.ValueKind != JsonValueKind.Array) return list;
foreach (var element in array.EnumerateArray())
{
if (element.ValueKind != JsonValueKind.Object) continue;
var id = element.TryGetProperty("id", out var idValue) && idValue.ValueKind == JsonValueKind.String
? idValue.GetString() : null;
var image = element.TryGetProperty("image", out var imageValue) && imageValue.ValueKind == JsonValueKind.String
? imageValue.GetString() : null;
// The image rule allows only letters, digits, _ and - in the file name, so File has no separators
// and PathOf stays inside the folder.
if (id is null || image is null || !IdRule().IsMatch(id) || !ImageRule().IsMatch(image)) continue;
var track = element.TryGetProperty(Track, out var trackValue) && trackValue.ValueKind == JsonValueKind.True;
var road = element.TryGetProperty(Road, out var roadValue) && roadValue.ValueKind == JsonValueKind.True;
// Out-of-range weights are clamped: 0 or -3 becomes 1, and 25 becomes 10.
var weight = element.TryGetProperty("weight", out var weightValue) && weightValue.TryGetInt32(out var value)
? Math.Clamp(value, 1, 10) : 1;
var main = element.TryGetProperty("main", out var mainValue) && mainValue.ValueKind == JsonValueKind.True;
var name = element.TryGetProperty("name", out var nameValue) && nameValue.ValueKind == JsonValueKind.String
? (nameValue.GetString() ?? "").Trim() : "";
if (name.Length > 60) name = name[..60];
// A banner shown on neither the track nor the road is dropped.
if (track || road) list.Add(new(id, image, track, road, weight, main, name));
}
return list;
}
/// <summary>Downloads one banner picture into a temp file and moves it into place when it
/// is complete. Pictures above <see cref="MaxPicture"/> are refused, both by the announced
/// size and while reading.</summary>
private async Task<bool> DownloadAsync(AdBanner banner, string path)
{
var temp = path + ".imgdl";
try
{
using var response = await _http.GetAsync($"{_server}{banner.Image}",
HttpCompletionOption.ResponseHeadersRead);
if (!response.IsSuccessStatusCode) return false;
// The announced size is checked before any body is read. The loop below still enforces the limit
// when the header is missing or wrong.
if (response.Content.Headers.ContentLength is { } length and > MaxPicture) return false;
await using var stream = await response.Content.ReadAsStreamAsync();
using var memory = new MemoryStream();
var buffer = new byte[64 * 1024];
int read;
while ((read = await stream.ReadAsync(buffer)) > 0)
{
// The whole picture is held in memory, up to MaxPicture (8 MiB), before it touches the disk.
if (memory.Length + read > MaxPicture) return false;
memory.Write(buffer, 0, read);
}
Directory.CreateDirectory(_folder!);
await File.WriteAllBytesAsync(temp, memory.ToArray());
// The picture appears under its final name only when complete, so Load and File.Exists never see a
// partial picture.
File.Move(temp, path, true);
return true;
}
catch (Exception)
{
// Removes a partly written temp file, so the next attempt starts clean.
try { File.Delete(temp); }
catch (Exception) { }
return false;
}
}
/// <summary>Reads the saved index and keeps the banners whose picture is on the tablet.</summary>
private List<AdBanner> Load()
{
try
{
var path = Path.Combine(_folder, ListFile);
if (!File.Exists(path)) return [];
var saved = JsonSerializer.Deserialize<List<AdBanner>>(File.ReadAllText(path)) ?? [];
// The saved file is checked again with the same path rule. A banner whose picture is missing is
// left out, so Ready never points at an absent file.
return [.. saved.Where(b => b is not null && ImageRule().IsMatch(b.Image ?? "") && File.Exists(PathOf(b)))];
}
catch (Exception)
{
return [];
}
}
/// <summary>Are both lists the same banners in the same order?</summary>
static bool Same(IReadOnlyList<AdBanner> a, IReadOnlyList<AdBanner> b) =>
a.Count == b.Count && a.Zip(b).All(p => p.First == p.Second);
/// <summary>Shares the given number of rows among the banners by weight. Main banners come
/// first, then the heaviest. Every chosen banner gets one row, and the remaining rows go
/// one by one to the banner furthest below its share. The rows are then filled in turn.</summary>
/// <param name="banners">The banners to share out.</param>
/// <param name="rows">The number of rows.</param>
public static AdBanner?[] Rows(IReadOnlyList<AdBanner> banners, int rows)
{
var got = new AdBanner?[rows];
if (banners.Count == 0) return got;
// Take(rows) drops the lightest non-main banners when there are fewer rows than banners. Turns
// never passes fewer rows than banners.
var chosen = banners.OrderByDescending(b => b.Main)
.ThenByDescending(b => b.Weight).Take(rows).ToList();
var counts = chosen.Select(_ => 1).ToArray();
var total = chosen.Sum(b => b.Weight);
for (var left = rows - chosen.Count; left > 0; left--)
{
var best = 0;
var arrears = double.MinValue;
for (var i = 0; i < chosen.Count; i++)
{
// Shortfall against the fair share. For weights 3 and 1 over 4 rows, each starts with one row and
// the 3 is behind by 2, so both spare rows go to it and the counts end 3 and 1. The strict > gives
// ties to the earlier banner, so main and heavier banners win.
var arrear = (double)chosen[i].Weight / total * rows - counts[i];
if (arrear > arrears) (best, arrears) = (i, arrear);
}
counts[best]++;
}
// Deals the rows round-robin, one per banner per pass. Counts 3 and 1 give A, B, A, A. The counts
// always add up to rows, so every slot is filled and the loop ends.
var slot = 0;
while (slot < rows)
for (var i = 0; i < chosen.Count && slot < rows; i++)
if (counts[i] > 0) { counts[i]--; got[slot++] = chosen[i]; }
return got;
}
/// <summary>Reports the banners seen on a placement to the server, in the background.
/// An empty list sends nothing, and network errors are ignored.</summary>
public void Seen(string place, IEnumerable<string> ids)
{
// Duplicate ids are reported only once.
var list = ids.Distinct().ToList();
if (!Enabled || list.Count == 0) return;
Task.Run(async () =>
{
try
{
using var body = new StringContent(
JsonSerializer.Serialize(new { place, banners = list, device = _device() }),
System.Text.Encoding.UTF8, "application/json");
using var response = await _http.PostAsync($"{_server}/api/ads/seen", body);
}
catch (Exception e) when (e is HttpRequestException or OperationCanceledException) { }
});
}
}
