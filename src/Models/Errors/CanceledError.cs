using JetBrains.Annotations;
using Sellerix.Protocol.Http.Interfaces;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Models.Errors
{
    /// <summary>
    /// The request was canceled by the global cancellation token.
    /// </summary>
    [PublicAPI]
    public class CanceledError<TSession> : ErrorBase<TSession> where TSession : ISessionPersistence
    {
        /// <inheritdoc />
        public override ErrorType Type => ErrorType.Canceled;
        /// <inheritdoc />
        public override string Message => "Sending request canceled";

        /// <inheritdoc />
        public CanceledError([NotNull] RequestInfo<TSession> requestInfo, [CanBeNull] ResponseData responseData) : base(requestInfo, responseData)
        {
        }
    }
}
