using System.Net;
using JetBrains.Annotations;
using Sellerix.Protocol.Http.Interfaces;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Models.Errors
{
    /// <summary>
    /// Http ошибка
    /// </summary>
    [PublicAPI]
    public class HttpError<TSession> : ErrorBase<TSession> where TSession : ISessionPersistence
    {
        /// <inheritdoc />
        public override ErrorType Type => ErrorType.HttpError;

        /// <inheritdoc />
        public override string Message => "Http Error on sending request";

        /// <summary>
        /// Статус код ответа
        /// </summary>
        [CanBeNull]
        public HttpStatusCode? StatusCode => ResponseData?.StatusCode;

        /// <inheritdoc />
        public HttpError([NotNull]RequestInfo<TSession> requestInfo, [CanBeNull] ResponseData responseData) : base(
            requestInfo, responseData)
        {
        }
    }
}
