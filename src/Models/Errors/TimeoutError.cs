using JetBrains.Annotations;
using Sellerix.Protocol.Http.Params.Result;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Models.Errors
{
    /// <summary>
    /// Таймаут запроса
    /// </summary>
    [PublicAPI]
    public class TimeoutError : ErrorBase
    {
        /// <inheritdoc />
        public override ErrorType Type => ErrorType.Timeout;
        /// <inheritdoc />
        public override string Message => "Sending request timeout";

        /// <inheritdoc />
        public TimeoutError([NotNull] RequestInfo requestInfo, [CanBeNull] ResponseData responseData) : base(requestInfo, responseData)
        {
        }
    }
}
