/*
 * Contract for page navigation: startup, home, search, donation, channel and video pages, going
 * back, and showing the change log.
 */
namespace TELVERIX.Services
{
    public interface INavigationService
    {
        void NavigateToStartupPage();
        void NavigateBack();
        void NavigateToHomePage();
        void NavigateToChannelPage(NavigateToChannelParam param);
        void NavigateToVideoPage(NavigateToVideoParam param);

        void DisplayChangeLogAsync();

        void NavigateToSearchPage();
        void NavigateToDonationPage();
    }
}
