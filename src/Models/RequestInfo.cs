using Sellerix.Protocol.Http.Interfaces;
using Sellerix.Protocol.Http.Operations;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Models;

/// <summary>
/// One request: its operation and its data; TSession only carries the session type.
/// </summary>
public class RequestInfo<TSession> where TSession : ISessionPersistence
{
    public IBaseHttpOperation Operation { get; set; }

    public RequestData RequestData { get; set; }
}
