/*
 * Contract reporting whether the device is currently connected over Wi-Fi.
 */
namespace TELVERIX.Services
{
    public interface INetworkService
    {
        bool IsConnectedToWifi();
    }
}
