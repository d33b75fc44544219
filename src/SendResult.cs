namespace Sellerix.Protocol.Http.Client.RequestRunner;

/// <summary>
/// Members have no explicit values, so reordering changes their numbers and breaks any stored or
/// compared integer values.
/// </summary>
public enum SendResult
{
    /// <summary>
    /// The operation was successful.
    /// </summary>
    Success,

    /// <summary>
    /// The connection to the server was lost.
    /// </summary>
    ConnectionLost,

    /// <summary>
    /// The server returned an error.
    /// </summary>
    ServerError,

    /// <summary>
    /// The maximum number of reconnection attempts was reached.
    /// </summary>
    OutOfReconnectionAttempts,

    /// <summary>
    /// The operation was skipped.
    /// </summary>
    Skipped,

    /// <summary>
    /// The authentication was not successful.
    /// </summary>
    NotAuthenticated,

    /// <summary>
    /// The operation timed out.
    /// </summary>
    Timeout,

    /// <summary>
    /// The operation was canceled.
    /// </summary>
    Canceled
}
