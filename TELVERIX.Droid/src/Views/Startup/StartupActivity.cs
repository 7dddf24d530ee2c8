/*
 * Chooses at launch between going straight home and a Google OAuth sign-in in a web view. OnCreate
 * either hands off to the navigation service and returns, or it builds the screen, creates the
 * view model and loads the authorization page. SignInWebViewClient then watches each navigation,
 * and the one to RedirectUri yields the code that FinalizeAuthent hands to the view model with
 * that same URI. While the view model reports IsLoading, a status line replaces the web view.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Plugin.Settings;
using TELVERIX.DataAccess.Login;
using TELVERIX.Helpers.IOC;
using TELVERIX.Services;
using TELVERIX.ViewModels;

namespace TELVERIX.Droid.Views.Startup
{
    /// <summary>
    /// The launcher. A saved token goes straight home; otherwise the Google sign-in page opens, and
    /// its redirect brings the code that the view model exchanges.
    /// </summary>
    [Activity(Label = "Channel Tracker", MainLauncher = true, NoHistory = true)]
    public class StartupActivity : AppCompatActivity
    {
        /// <summary>
        /// Sent as redirect_uri in the authorization request, matched as a prefix to catch the
        /// redirect, and passed again to the code exchange; OAuth needs both requests to carry the
        /// same value.
        /// </summary>
        public const string RedirectUri = "telverix.droid:/oauth2redirect";
        private const string Scope = "https://www.googleapis.com/auth/youtube https://www.googleapis.com/auth/userinfo.profile";

        private WebView _webView;
        private TextView _statusText;

        public StartupViewModel ViewModel { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // An expired token is accepted too: the first request refreshes it.
            if (LoginQuery.TryConnectOffline(true))
            {
                ServiceLocator.Resolve<INavigationService>().NavigateToHomePage();
                // Returning before SetContentView leaves ViewModel null and shows no layout.
                return;
            }

            SetContentView(Resource.Layout.StartupLayout);
            ViewModel = new StartupViewModel();
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            FindViewById<TextView>(Resource.Id.startup_title).Text = Strings.Startup_FlipViewItem3_Title_Text;
            FindViewById<TextView>(Resource.Id.startup_content).Text = Strings.Startup_FlipViewItem3_Content_Text;
            _statusText = FindViewById<TextView>(Resource.Id.startup_status);
            _webView = FindViewById<WebView>(Resource.Id.startup_webview);
            _webView.Settings.JavaScriptEnabled = true;
            // Set before the first LoadUrl so that the redirect is caught instead of loaded.
            _webView.SetWebViewClient(new SignInWebViewClient(this));
            LoadSignInPage();
        }

        private void LoadSignInPage()
        {
            // The path is concatenated straight onto this value, so an override must end with a
            // slash, as the default does.
            var accountsRoot = CrossSettings.Current.GetValueOrDefault("AccountsRoot", "https://accounts.google.com/");
            _webView.LoadUrl(accountsRoot + "o/oauth2/v2/auth?client_id=" + Uri.EscapeDataString(Setup.ClientId)
                + "&redirect_uri=" + Uri.EscapeDataString(RedirectUri) + "&response_type=code&scope=" + Uri.EscapeDataString(Scope));
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(ViewModel.IsLoading))
                return;
            _webView.Visibility = ViewModel.IsLoading ? ViewStates.Gone : ViewStates.Visible;
            _statusText.Visibility = ViewModel.IsLoading ? ViewStates.Visible : ViewStates.Gone;
            // Set on every IsLoading change, also when loading ends and the line is hidden.
            _statusText.Text = Strings.Startup_Connection_ReachingYoutube;
        }

        /// <summary>
        /// On success the view model goes home; on failure it shows the error and the sign-in
        /// starts again.
        /// </summary>
        private async void FinalizeAuthent(string code)
        {
            // Being async void, this returns control to its caller, ShouldOverrideUrlLoading, at
            // the first await that has not completed, without waiting for the exchange.
            if (await ViewModel.TryToFinalizeAuthentAsync(code, RedirectUri))
            {
                _statusText.Visibility = ViewStates.Visible;
                _statusText.Text = Strings.Startup_Connection_YoutubeReached;
            }
            else
            {
                LoadSignInPage();
            }
        }

        private class SignInWebViewClient : WebViewClient
        {
            private readonly StartupActivity _activity;

            public SignInWebViewClient(StartupActivity activity)
            {
                _activity = activity;
            }

            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                if (!url.StartsWith(RedirectUri, StringComparison.Ordinal))
                    return false;
                // For telverix.droid:/oauth2redirect?code=4%2Fab&scope=x the group is 4%2Fab,
                // unescaped to 4/ab; a redirect with no code parameter passes an empty string.
                _activity.FinalizeAuthent(Uri.UnescapeDataString(Regex.Match(url, "[?&]code=([^&]*)").Groups[1].Value));
                // True stops the web view from trying to load the custom-scheme URL.
                return true;
            }
        }
    }
}
