namespace Sellerix.Protocol.Client.Interfaces;

/// <summary>
/// Called once an authentication has succeeded.
/// </summary>
public delegate void SuccessHandler();
