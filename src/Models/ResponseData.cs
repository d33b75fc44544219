using System.Net;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Models;

/// <summary>
/// What the server answered: its status code and body.
/// </summary>
public class ResponseData
{
    public HttpStatusCode StatusCode { get; set; }

    public byte[] DataBytes { get; set; }
}
