/*
 * Two separate boolean connectivity checks, one Wi-Fi, one mobile.
 */
namespace Sellerix.Protocol.Http.Client.RequestRunner.Reachability;

public interface IReachability
{
    bool CheckWiFi();

    bool CheckMobile();
}
