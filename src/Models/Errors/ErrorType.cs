/*
 * Classifies an error as none, HTTP failure, timeout or cancellation.
 */
namespace Sellerix.Protocol.Http.Client.RequestRunner.Models.Errors;

public enum ErrorType
{
    None,
    HttpError,
    Timeout,
    Canceled
}
