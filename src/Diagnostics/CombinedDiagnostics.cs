/*
 * Fans each diagnostics call out to an array of IDiagnostics, so the runner can hold one object
 * for many diagnostics. Calls go to the members in array order. An exception from one member is
 * logged at Error with that member's type name, and it neither stops the later members nor reaches
 * the caller.
 */
using Microsoft.Extensions.Logging;
using Sellerix.Protocol.Http.Client.RequestRunner.Models;
using Sellerix.Protocol.Http.Client.RequestRunner.Models.Errors;
using Sellerix.Protocol.Http.Interfaces;
using System;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Diagnostics {
    /// <summary>
    /// Passes each call to all of its diagnostics in order; one that throws is logged as an error
    /// and the rest still get the call.
    /// </summary>
    public class CombinedDiagnostics : IDiagnostics {
        private readonly ILogger<CombinedDiagnostics> _logger;
        /// <summary>
        /// Kept as given, and its order is the order in which calls are made.
        /// </summary>
        private readonly IDiagnostics[] _diagnostics;

        public CombinedDiagnostics(
            ILogger<CombinedDiagnostics> logger,
            IDiagnostics[] diagnostics
        ) {
            this._logger = logger;
            this._diagnostics = diagnostics;
        }

        public void OnRequest<TSession>(RequestInfo<TSession> requestInfo, RequestData requestData, long id = 0) where TSession : ISessionPersistence {
            this.ForEach(d => d.OnRequest(requestInfo, requestData, id));
        }

        public void OnResponse<TSession>(RequestInfo<TSession> requestInfo, ResponseData responseData, long id = 0) where TSession : ISessionPersistence {
            this.ForEach(d => d.OnResponse(requestInfo, responseData, id));
        }

        public void OnError<TSession>(RequestInfo<TSession> requestInfo, ErrorBase<TSession> error, long id = 0) where TSession : ISessionPersistence {
            this.ForEach(d => d.OnError(requestInfo, error, id));
        }

        /// <summary>
        /// All three callbacks pass through here, so one throwing diagnostic costs one Error line
        /// per callback. A request that succeeds therefore gives two such lines, one from OnRequest
        /// and one from OnResponse.
        /// </summary>
        private void ForEach(Action<IDiagnostics> call) {
            foreach (var diagnostics in this._diagnostics) {
                try {
                    call(diagnostics);
                } catch (Exception e) {
                    this._logger.LogError(e, $"{diagnostics.GetType().Name} failed");
                }
            }
        }
    }
}
