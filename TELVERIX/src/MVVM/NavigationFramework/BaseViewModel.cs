using System.Collections.Generic;
using System.Threading.Tasks;

namespace TELVERIX.MVVM.NavigationFramework
{
    public enum PageNavigationMode
    {
        New,
        Back
    }

    /// <summary>
    /// A screen's view model. The screen calls OnNavigatedToAsync when it is shown and
    /// OnNavigatedFrom when it is left, so IsUserOnPage tells whether the user sees it.
    /// </summary>
    public class BaseViewModel : BindableBase
    {
        public bool IsUserOnPage { get; private set; }

        public Task OnNavigatedToAsync(PageNavigationMode navMode, IDictionary<string, string> context = null)
        {
            IsUserOnPage = true;
            return OnNavigatedToCoreAsync(navMode, context ?? new Dictionary<string, string>());
        }

        public void OnNavigatedFrom()
        {
            IsUserOnPage = false;
        }

        protected virtual Task OnNavigatedToCoreAsync(PageNavigationMode navMode, IDictionary<string, string> context)
        {
            return Task.FromResult(true);
        }
    }
}
