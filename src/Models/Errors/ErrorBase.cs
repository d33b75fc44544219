using JetBrains.Annotations;
using Sellerix.Protocol.Http.Interfaces;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Models.Errors
{
    /// <summary>
    /// A failed request: what kind of failure, the request and the response, if any.
    /// </summary>
    [PublicAPI]
    public abstract class ErrorBase<TSession> where TSession : ISessionPersistence
    {
        public abstract ErrorType Type { get; }

        public abstract string Message { get; }

        [NotNull]
        public RequestInfo<TSession> RequestInfo { get; }

        [CanBeNull]
        public ResponseData ResponseData { get; }

        protected ErrorBase([NotNull] RequestInfo<TSession> requestInfo, [CanBeNull] ResponseData responseData)
        {
            RequestInfo = requestInfo;
            ResponseData = responseData;
        }
    }
}
