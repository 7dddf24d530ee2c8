/*
 * Completes sign-in by running LoginQuery with the returned code and callback URL. On success it
 * goes to the home page and returns true. On any failure it shows an error toast and returns
 * false.
 */
using System;
using System.Threading.Tasks;
using TELVERIX.DataAccess.Login;
using TELVERIX.Helpers.IOC;
using TELVERIX.MVVM.NavigationFramework;
using TELVERIX.Services;

namespace TELVERIX.ViewModels
{
    public class StartupViewModel : BaseViewModel
    {
        public StartupViewModel()
        {

        }

        public async Task<bool> TryToFinalizeAuthentAsync(string code, string callbackUrlUsed)
        {
            try
            {
                IsLoading = true;
                await new LoginQuery(code, callbackUrlUsed).ExecuteAsync();
                ServiceLocator.Resolve<INavigationService>().NavigateToHomePage();
                return true;
            }
            catch (Exception e)
            {
                // The toast is not awaited. IsLoading is cleared in finally before false is
                // returned.
                ServiceLocator.Resolve<IMessageService>().DisplayErrorToastAsync(e);
            }
            finally
            {
                IsLoading = false;
            }
            return false;
        }
    }
}
