using Sellerix.Protocol.Http.Client.RequestRunner.Models.Errors;
using Sellerix.Protocol.Http.Interfaces;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Models;

/// <summary>
/// How a request ended; ResponseData is set when the server answered, Error when it failed.
/// </summary>
public class RequestRunResult<TSession> where TSession : ISessionPersistence
{
    public SendResult Result { get; set; }

    public ResponseData ResponseData { get; set; }

    public ErrorBase<TSession> Error { get; set; }
}
