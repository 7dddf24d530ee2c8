using Android.Views;
using Android.Webkit;

namespace TELVERIX.Droid.Views.VideoDisplay
{
    /// <summary>
    /// Puts the player's full-screen view in the page's full-screen container, and takes it out
    /// when the player leaves full screen.
    /// </summary>
    public class VideoWebChromeClient : WebChromeClient
    {
        private readonly ViewGroup _fullscreenContainer;
        private View _customView;

        public VideoWebChromeClient(ViewGroup fullscreenContainer)
        {
            _fullscreenContainer = fullscreenContainer;
        }

        public override void OnShowCustomView(View view, ICustomViewCallback callback)
        {
            _customView = view;
            _fullscreenContainer.AddView(view);
        }

        public override void OnHideCustomView()
        {
            _fullscreenContainer.RemoveView(_customView);
            _customView = null;
        }
    }
}
