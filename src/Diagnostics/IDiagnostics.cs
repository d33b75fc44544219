/*
 * Diagnostic hooks for the request runner: an interface with callbacks for the outgoing request,
 * the response and an error, plus delegate types that observe either raw request and response data
 * or a DTO. Each callback takes the request info and an optional id that is 0 when omitted.
 */
using Sellerix.Protocol.Http.Client.RequestRunner.Models;
using Sellerix.Protocol.Http.Client.RequestRunner.Models.Errors;
using Sellerix.Protocol.Http.Interfaces;
using Sellerix.Protocol.Http.Operations;

using Sellerix.Types.Interfaces;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Diagnostics;

public interface IDiagnostics
{
    void OnRequest<TSession>(RequestInfo<TSession> requestInfo, RequestData requestData, long id = 0) where TSession : ISessionPersistence;

    void OnResponse<TSession>(RequestInfo<TSession> requestInfo, ResponseData responseData, long id = 0) where TSession : ISessionPersistence;

    void OnError<TSession>(RequestInfo<TSession> requestInfo, ErrorBase<TSession> error, long id = 0) where TSession : ISessionPersistence;
}

/// <summary>
/// The DTO delegates receive an IBaseDTO in place of RequestData or ResponseData.
/// </summary>
public delegate void OnRequestDto<TSession>(RequestInfo<TSession> requestInfo, IBaseDTO dto, long id = 0) where TSession : ISessionPersistence;

public delegate void OnRequestData<TSession>(RequestInfo<TSession> requestInfo, RequestData requestData, long id = 0) where TSession : ISessionPersistence;

public delegate void OnResponseData<TSession>(RequestInfo<TSession> requestInfo, ResponseData responseData, long id = 0) where TSession : ISessionPersistence;

public delegate void OnResponseDto<TSession>(RequestInfo<TSession> requestInfo, IBaseDTO dto, long id = 0) where TSession : ISessionPersistence;
