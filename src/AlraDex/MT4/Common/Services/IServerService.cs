/*
 * Two void calls, each keyed by a product id: update check and licence key validation.
 */
namespace AlraDex.MT4.Common.Services
{
    public interface IServerService
    {
        void CheckForUpdates(int productId, double installedVersionNumber);
        void ValidateLicenceKey(int productId, string licenceKey);
    }
}
