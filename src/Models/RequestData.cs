namespace Sellerix.Protocol.Http.Client.RequestRunner.Models;

/// <summary>
/// What is sent: Url is relative to the configured ServerUrl, DataBytes is the body or null.
/// </summary>
public class RequestData
{
    public string Url { get; set; }

    public byte[] DataBytes { get; set; }
}
