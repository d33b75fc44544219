using JetBrains.Annotations;
using Sellerix.Protocol.Http.Interfaces;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Models.Errors
{
    /// <summary>
    /// Таймаут запроса
    /// </summary>
    [PublicAPI]
    public class TimeoutError<TSession> : ErrorBase<TSession> where TSession : ISessionPersistence
    {
        /// <inheritdoc />
        public override ErrorType Type => ErrorType.Timeout;
        /// <inheritdoc />
        public override string Message => "Sending request timeout";

        /// <inheritdoc />
        public TimeoutError([NotNull] RequestInfo<TSession> requestInfo, [CanBeNull] ResponseData responseData) : base(requestInfo, responseData)
        {
        }
    }
}
