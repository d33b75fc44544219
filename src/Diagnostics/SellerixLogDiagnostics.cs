/*
 * Logs each HTTP request, its response or error, and how long it took, with a caller-supplied id
 * tying the three together. OnRequest starts a stopwatch for the id in a static dictionary.
 * OnResponse and OnError stop that stopwatch and call ReportTimer, which reads the elapsed time,
 * removes the entry and passes it to OnTimings. Request, response and timing lines are written
 * only when debug logging is on, and a stopwatch exists only if debug was on when OnRequest ran.
 * Errors are logged at any level.
 */
using Microsoft.Extensions.Logging;
using Sellerix.Protocol.Http.Client.RequestRunner.Models;
using Sellerix.Protocol.Http.Client.RequestRunner.Models.Errors;
using Sellerix.Protocol.Http.Interfaces;
using Sellerix.Protocol.Http.Operations;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Diagnostics {
    public class SellerixLogDiagnostics : IDiagnostics {
        /// <summary>
        /// Format arguments arrive as type name, id, timings, so {1} puts the bold id first and {0}
        /// the operation name after the tab.
        /// </summary>
        private static readonly string _timingFormat = "<b>{1}</b>\t{0}  {2}";
        private ILogger<SellerixLogDiagnostics> _logger;
        /// <summary>
        /// Shared by every instance and keyed only by request id, so ids must be unique across all
        /// instances; callers that leave the default id 0 share one stopwatch. Locked on every use.
        /// </summary>
        private static Dictionary<long, Stopwatch> _stopWatches = new Dictionary<long, Stopwatch>();

        public SellerixLogDiagnostics(
            ILogger<SellerixLogDiagnostics> logger
        ) {
            this._logger = logger;
        }

        public void OnRequest<TSession>(RequestInfo<TSession> requestInfo, RequestData requestData, long id = 0) where TSession : ISessionPersistence {
            if (!this._logger.IsEnabled(LogLevel.Debug)) {
                return;
            }
            // A repeated id resets and restarts its stopwatch, so timing for an unfinished earlier
            // request with that id is lost.
            lock (_stopWatches) {
                if (_stopWatches.ContainsKey(id)) {
                    _stopWatches[id].Reset();
                } else {
                    _stopWatches[id] = new Stopwatch();
                }
                _stopWatches[id].Start();
            }

            // DateTime ticks are 100 ns intervals since year 1, so dividing by TicksPerMillisecond
            // (10,000) gives wall-clock milliseconds, printed with two decimals.
            var time = DateTime.Now.Ticks / (double)TimeSpan.TicksPerMillisecond;
            // Null-conditional parts print as empty text when the operation or data is missing,
            // but requestInfo itself must not be null.
            this._logger.LogDebug(
                $"<b>{id}</b>\t" +
                $"<b>{time:0.00}</b>: " +
                $"{requestInfo.Operation?.GetType()?.Name} " +
                $"{requestInfo.Operation?.IsAsync} " +
                $"{requestInfo.Operation?.IsConcurred}\t" +

                $"{requestInfo.Operation?.HttpMethod} " +
                $"{requestInfo.Operation?.CodeName} " +
                $"{requestData?.Url} " +
                $"{requestData?.DataBytes?.Length}b" +
            "");
        }

        public void OnResponse<TSession>(RequestInfo<TSession> requestInfo, ResponseData responseData, long id = 0) where TSession : ISessionPersistence {
            if (!this._logger.IsEnabled(LogLevel.Debug)) {
                return;
            }
            var time = DateTime.Now.Ticks / (double)TimeSpan.TicksPerMillisecond;
            lock (_stopWatches) {
                // The entry is absent when debug was off at request time or the id was already
                // reported.
                if (_stopWatches.ContainsKey(id)) {
                    _stopWatches[id].Stop();
                }
            }

            this._logger.LogDebug(
                $"<b>{id}</b>\t" +
                $"<b>{time:0.00}</b>: " +
                $"{requestInfo.Operation?.GetType()?.Name} " +
                $"{requestInfo.Operation?.IsAsync} " +
                $"{requestInfo.Operation?.IsConcurred}\t" +

                $"{requestInfo.Operation?.HttpMethod} " +
                $"{requestInfo.Operation?.CodeName} " +
                $"{responseData?.StatusCode} " +
                $"{responseData?.DataBytes?.Length}b" +
            "");
            this.ReportTimer(requestInfo, id);
        }

        /// <summary>
        /// There is no level check here, so the error line is always handed to the logger; error
        /// must be non-null because its Message is read directly.
        /// </summary>
        public void OnError<TSession>(RequestInfo<TSession> requestInfo, ErrorBase<TSession> error, long id = 0) where TSession : ISessionPersistence {
            var time = DateTime.Now.Ticks / (double)TimeSpan.TicksPerMillisecond;
            lock (_stopWatches) {
                if (_stopWatches.ContainsKey(id)) {
                    _stopWatches[id].Stop();
                }
            }
            var str = $"[Error] " +
                $"<b>{id}</b>\t" +
                $"<b>{time:0.00}</b>: " +
                $"{requestInfo.Operation?.GetType().Name} " +
                $"{requestInfo.Operation?.IsAsync} " +
                $"{requestInfo.Operation?.IsConcurred}\t" +

                $"{requestInfo.Operation?.HttpMethod} " +
                $"{requestInfo.Operation?.CodeName} " +
                $"{error.Message}";

            this._logger.LogError(str);
            // The timing line is still filtered by the debug check in OnTimings.
            this.ReportTimer(requestInfo, id);
        }

        private void ReportTimer<TSession>(RequestInfo<TSession> requestInfo, long id) where TSession : ISessionPersistence {
            long elapsed;
            lock (_stopWatches) {
                if (!_stopWatches.ContainsKey(id)) {
                    return;
                }
                // Elapsed.Ticks are TimeSpan ticks, not raw Stopwatch ticks, which is what the
                // conversion in OnTimings expects.
                elapsed = _stopWatches[id].Elapsed.Ticks;
                // Removed once read, so a second response or error for this id reports no time.
                _stopWatches.Remove(id);
            }
            this.OnTimings(requestInfo, new long[] { elapsed }, id);
        }

        public void OnTimings<TSession>(RequestInfo<TSession> requestInfo, long[] timings, long id = 0) where TSession : ISessionPersistence {
            if (!_logger.IsEnabled(LogLevel.Debug)) {
                return;
            }
            // Each timing is converted to milliseconds and the values are joined by two spaces;
            // for example, 25,000 ticks becomes "2.50ms".
            _logger.LogDebug(
                string.Format(_timingFormat,
                    requestInfo.Operation?.GetType()?.Name,
                    id,
                    string.Join("  ", timings.Select(t => string.Format("{0:0.00}ms", t / (double)TimeSpan.TicksPerMillisecond))))
            );
        }
    }
}
