/*
 * Builds JSON POST requests for a PostgREST endpoint and sends them: row inserts go to
 * /rest/v1/<table> and function calls to /rest/v1/rpc/<function>. Build attaches the key, the
 * player secret and, for JWT-shaped keys, a Bearer header. SendAsync disposes each request and
 * imposes its own deadline. It turns network failures and timeouts into an OnlineException with no
 * status. EnsureSuccess turns any non-success answer into an OnlineException carrying the status
 * code and part of the body.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading;

namespace PelveRen.Arcade.Online;

/// The online client's contact with the database: PostgREST inserts and RPCs.
public sealed class SupabaseClient
{
    /// <summary>
    /// Default deadline for every call; the RpcAsync overloads let a caller pass a longer or
    /// shorter one.
    /// </summary>
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

    private readonly HttpClient _http;
    private readonly string     _baseUrl;
    private readonly string     _key;

    /// Sent with every request as X-Player-Secret when set.
    public string? PlayerSecret { get; set; }

    /// The handler is a test seam; without one a plain HttpClient is used.
    public SupabaseClient(string url, string key, HttpMessageHandler? handler = null)
    {
        _baseUrl = url.TrimEnd('/');
        _key = key;
        _http = handler is null ? new HttpClient() : new HttpClient(handler);
        // The client's own timeout is switched off, so only the per-request token made in
        // SendAsync decides when a call gives up.
        _http.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
    }

    /// <summary>
    /// Serialized by the row's runtime type, so members of a derived type are written too;
    /// return=minimal asks PostgREST not to send the inserted row back.
    /// </summary>
    public HttpRequestMessage BuildInsert(string table, object row) =>
        Build("/rest/v1/" + table, JsonSerializer.Serialize(row, row.GetType(), OnlineJson.Rows),
            r => r.Headers.Add("Prefer", "return=minimal"));

    public HttpRequestMessage BuildRpc(string function, IReadOnlyDictionary<string, object?> arguments) =>
        Build("/rest/v1/rpc/" + function, JsonSerializer.Serialize(arguments, OnlineJson.Arguments));

    /// Builds one JSON POST with the key and the player secret attached.
    private HttpRequestMessage Build(string path, string json, Action<HttpRequestMessage>? setup = null)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, _baseUrl + path)
        {
            Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json"),
        };
        request.Headers.Add("apikey", _key);
        // The secret is read when the request is built, so changing PlayerSecret affects only
        // requests built afterwards; a null or empty secret sends no header.
        var secret = PlayerSecret;
        if (secret is { Length: > 0 }) request.Headers.Add("X-Player-Secret", secret);

        // Only a genuine JWT goes in Bearer; other API keys already ride in
        // apikey above.
        if (IsJwt(_key))
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _key);

        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        setup?.Invoke(request);
        return request;
    }

    /// <summary>
    /// A JWT's base64 header starts with "eyJ", and its three dot-separated parts mean exactly two
    /// dots: "eyJa.b.c" passes, while "eyJa.b" and "abc.d.e" do not.
    /// </summary>
    public static bool IsJwt(string key) =>
        key.StartsWith("eyJ", StringComparison.Ordinal) && key.Count(ch => ch == '.') == 2;

    public async Task InsertAsync(string table, object row)
    {
        using var response = await SendAsync(BuildInsert(table, row)).ConfigureAwait(false);
        // A 409 Conflict counts as success, so an insert that is retried does not throw.
        if (response.StatusCode == HttpStatusCode.Conflict)
            return; // duplicate id = this row already landed
        await EnsureSuccess(response).ConfigureAwait(false);
    }

    public async Task<List<T>> RpcAsync<T>(
        string function, IReadOnlyDictionary<string, object?> arguments, TimeSpan? timeout = null)
    {
        using var response = await SendAsync(BuildRpc(function, arguments), timeout).ConfigureAwait(false);
        await EnsureSuccess(response).ConfigureAwait(false);
        return Parse<T>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
    }

    /// For functions that return nothing: no parse.
    public async Task RpcAsync(
        string function, IReadOnlyDictionary<string, object?> arguments, TimeSpan? timeout = null)
    {
        using var response = await SendAsync(BuildRpc(function, arguments), timeout).ConfigureAwait(false);
        await EnsureSuccess(response).ConfigureAwait(false);
    }

    /// Reads a list of rows; an answer that isn't one becomes an OnlineException.
    public static List<T> Parse<T>(string json)
    {
        try
        {
            // A literal JSON null body becomes an empty list rather than null.
            return JsonSerializer.Deserialize<List<T>>(json, OnlineJson.Rows) ?? new List<T>();
        }
        catch (JsonException thrown)
        {
            throw new OnlineException(null, "Unexpected answer from the server", thrown);
        }
    }

    private async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, TimeSpan? wait = null)
    {
        // The request is disposed once sent, so a built request cannot be sent twice.
        using (request)
        {
            try
            {
                // With no wait given, the 5-second Timeout applies.
                using var timeout = new CancellationTokenSource(wait ?? Timeout);
                return await _http.SendAsync(request, timeout.Token).ConfigureAwait(false);
            }
            catch (Exception thrown) when (thrown is HttpRequestException or TaskCanceledException or OperationCanceledException)
            {
                throw new OnlineException(null, "No connection", thrown);
            }
        }
    }

    private static async Task EnsureSuccess(HttpResponseMessage response)
    {
        if (response.IsSuccessStatusCode)
            return;
        var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        // Only the first 200 characters of the body go into the message, so MissingFunction finds
        // PGRST202 only when it appears within them.
        throw new OnlineException(response.StatusCode,
            $"{(int)response.StatusCode}: {body[..Math.Min(body.Length, 200)]}"); // bounded
    }
}
