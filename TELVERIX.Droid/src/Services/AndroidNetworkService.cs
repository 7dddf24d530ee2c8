/*
 * Reports whether the active network is Wi-Fi. A missing connectivity manager or no active network
 * gives false. Any exception is recorded for analytics, and the answer is then true.
 */
using System;
using Android.Net;
using TELVERIX.Services;

namespace TELVERIX.Droid.Services
{
    public class AndroidNetworkService : INetworkService
    {
        public bool IsConnectedToWifi()
        {
            try
            {
                var connectivityManager = (ConnectivityManager)(Android.App.Application.Context.GetSystemService("connectivity"));
                return connectivityManager?.ActiveNetworkInfo?.Type == ConnectivityType.Wifi;
            }
            catch(Exception e)
            {
                ErrorManagementService.RecordExceptionForAnalytic(e, nameof(AndroidNetworkService), nameof(IsConnectedToWifi));
                return true;
            }
        }
    }
}
