namespace Sellerix.Protocol.Http.Interfaces;

/// <summary>
/// Marks a session type; requests and their results carry it as a type argument.
/// </summary>
public interface ISessionPersistence
{
}
