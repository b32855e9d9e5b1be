using System.Net;

namespace PelveRen.Arcade.Online;

/// A failed call to the online service. Status is null when no answer came back.
public sealed class OnlineException : Exception
{
    public OnlineException(HttpStatusCode? status, string message, Exception? inner = null) : base(message, inner)
    {
        Status = status;
    }

    /// <summary>
    /// Null when no answer came back, and then Rejected, MissingFunction and Claimed are all false.
    /// </summary>
    public HttpStatusCode? Status { get; }

    /// The server turned down the request itself.
    public bool Rejected => Status is HttpStatusCode.BadRequest
        or HttpStatusCode.RequestEntityTooLarge or HttpStatusCode.UnprocessableEntity;

    /// PostgREST has no such function (PGRST202).
    public bool MissingFunction =>
        Status == HttpStatusCode.NotFound && Message.Contains("PGRST202", StringComparison.Ordinal);

    /// <summary>
    /// Every 403 counts as claimed, whatever its body says.
    /// </summary>
    public bool Claimed => Status == HttpStatusCode.Forbidden;
}
