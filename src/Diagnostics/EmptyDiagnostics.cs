/*
 * Null-object IDiagnostics whose three callbacks return at once, so a runner holding it calls
 * diagnostics without checking for null.
 */
using Sellerix.Protocol.Http.Client.RequestRunner.Models;
using Sellerix.Protocol.Http.Client.RequestRunner.Models.Errors;
using Sellerix.Protocol.Http.Interfaces;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Diagnostics {
    /// <summary>
    /// Ignores every call; used when no diagnostics are added.
    /// </summary>
    public class EmptyDiagnostics : IDiagnostics {
        /// <summary>
        /// The private constructor makes this the only instance, so it can be recognized by
        /// reference comparison.
        /// </summary>
        public static readonly EmptyDiagnostics Instance = new EmptyDiagnostics();

        private EmptyDiagnostics() {
        }

        public void OnRequest<TSession>(RequestInfo<TSession> requestInfo, RequestData requestData, long id = 0) where TSession : ISessionPersistence {
        }

        public void OnResponse<TSession>(RequestInfo<TSession> requestInfo, ResponseData responseData, long id = 0) where TSession : ISessionPersistence {
        }

        public void OnError<TSession>(RequestInfo<TSession> requestInfo, ErrorBase<TSession> error, long id = 0) where TSession : ISessionPersistence {
        }
    }
}
