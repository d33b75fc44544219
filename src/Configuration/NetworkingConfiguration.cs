using System;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Configuration;

/// <summary>
/// Settings read by NetworkListenerBuilder; only ServerUrl has no usable default.
/// </summary>
public class NetworkingConfiguration
{
    /// <summary>
    /// Request urls are appended to this one as they are.
    /// </summary>
    public string ServerUrl { get; set; }

    /// <summary>
    /// How many requests the default transport sends at once.
    /// </summary>
    public int MaxConnections { get; set; } = 4;

    /// <summary>
    /// Accepts any server certificate when set.
    /// </summary>
    public bool IgnoreTLS { get; set; }

    public TimeSpan DefaultTimeout { get; set; } = TimeSpan.FromSeconds(30);

    /// <summary>
    /// How many times a request is sent again after a lost connection or a successful
    /// authentication.
    /// </summary>
    public int DefaultRetryCount { get; set; } = 3;
}
