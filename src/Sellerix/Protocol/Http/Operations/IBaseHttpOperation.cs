using System.Net.Http;

namespace Sellerix.Protocol.Http.Operations;

/// <summary>
/// Describes a request's operation: the HTTP method it is sent with and how it is named in logs.
/// </summary>
public interface IBaseHttpOperation
{
    HttpMethod HttpMethod { get; }

    string CodeName { get; }

    bool IsAsync { get; }

    bool IsConcurred { get; }
}
