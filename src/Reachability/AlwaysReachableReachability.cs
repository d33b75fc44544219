namespace Sellerix.Protocol.Http.Client.RequestRunner.Reachability;

/// <summary>
/// Reports both connection kinds as available; the builder's default.
/// </summary>
public class AlwaysReachableReachability : IReachability
{
    public bool CheckWiFi() => true;

    public bool CheckMobile() => true;
}
