/*
 * Implements user-facing messages on Android: toasts, yes/no and informational dialogs, a
 * full-screen loader popup, and intents that open a mail composer or a web page. Every UI call
 * uses the activity that CrossCurrentActivity reports as current. Loader popups are kept as a
 * stack in _currentPopups: CreateLoader pushes one, and HandleBackKey dismisses and pops the top
 * one. Dialog methods return tasks that button or cancel callbacks complete. Several methods send
 * an analytics event first.
 */
using System.Threading.Tasks;
using TELVERIX.Services;
using TELVERIX.DataAccess;
using Android.Support.V7.App;
using Plugin.CurrentActivity;
using Android.Content;
using Android.Net;
using GoogleAnalytics;
using TELVERIX.Droid.Controls;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Support.V4.Widget;
using Android.Runtime;
using Android.Views;
using TELVERIX.Models;
using Android.Graphics.Drawables;

namespace TELVERIX.Droid.Services
{
    public class AndroidMessageService : IMessageService
    {
        /// <summary>
        /// Stack of loader popups; the last element is the top, exposed by CurrentPopup.
        /// </summary>
        private List<PopupWindow> _currentPopups = new List<PopupWindow>();

        public PopupWindow CurrentPopup
        {
            get => _currentPopups.LastOrDefault();
            // Assigning a popup pushes it. Assigning null pops the top one, dismissing it first if
            // it is still showing, and does nothing on an empty stack. Assigning the same popup
            // twice pushes it twice.
            set
            {
                if (value == null)
                {
                    if (CurrentPopup != null)
                    {
                        if (CurrentPopup.IsShowing)
                            CurrentPopup.Dismiss();
                        _currentPopups.Remove(CurrentPopup);
                    }
                }
                else
                {
                    _currentPopups.Add(value);
                }
            } }

        public PopupWindow CreateLoader(string labelText)
        {

            var popupLayout = CrossCurrentActivity.Current.Activity.LayoutInflater.Inflate(Resource.Layout.LoaderCustom, null);
            var downloadingErrorLabel = popupLayout.FindViewById<TextView>(Resource.Id.downloadingErrorLabel);
            downloadingErrorLabel.Text = labelText;


            // The object initializer runs after the constructor, so Focusable = false overrides
            // the constructor's true. The popup then takes no key events, and the back key goes to
            // the activity.
            CurrentPopup = new PopupWindow(popupLayout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent,true)
            {
                Touchable = true,
                Focusable = false,
                OutsideTouchable = true
            };
            // The popup is anchored to the activity's window, its own content view having none
            // yet. Its MatchParent size makes it cover the whole screen, centered.
            CurrentPopup.ShowAtLocation(CrossCurrentActivity.Current.Activity.Window.DecorView, GravityFlags.Center, 0, 0);

            return CurrentPopup;
        }


        public async Task OpenContactMeMailAsync()
        {
            EasyTracker.GetTracker().SendEvent(nameof(AndroidMessageService), nameof(OpenContactMeMailAsync), string.Empty, 0);
            var userInfo = await new GetUserInfoQuery().ExecuteAsync();

            var context = Android.App.Application.Context;
            // VersionCode is the integer build number from the package, not the display version
            // name.
            var pm = context.ApplicationContext.PackageManager;
            var appInfo = pm.GetPackageInfo(context.ApplicationContext.PackageName, 0);
            var version = appInfo.VersionCode;

            // With version code 42, the subject is the formatted text followed by " ANDROID - "
            // and the user's name. EscapeDataString percent-encodes it, so spaces become %20 in
            // the mailto URI.
            var mailSubject = string.Format(Strings.ContactMe_MailSubjectFormat, version) + " ANDROID - " + userInfo.Name;
            var mailToSend = @"mailto:?to=telverix@contact.example&subject=" + System.Uri.EscapeDataString(mailSubject);

            // ActionView on a mailto URI lets a mail app open a draft with the recipient and
            // subject filled in.
            Intent emailIntent = new Intent(Intent.ActionView);
            emailIntent.SetData(Android.Net.Uri.Parse(mailToSend));
            CrossCurrentActivity.Current.Activity.StartActivity(emailIntent);
        }


        public Task DisplayToastAsync(string text)
        {
            var toast = Toast.MakeText(CrossCurrentActivity.Current.Activity, text, ToastLength.Short);
            toast.SetGravity(GravityFlags.Top | GravityFlags.CenterHorizontal, 0, 0);
            toast.Show();
            // Awaiting callers resume after one second, whatever the toast does; the toast stays
            // for the platform's short duration.
            return Task.Delay(1000);
        }

        public Task DisplayErrorToastAsync(Exception e, string message = "")
        {
            var activity = CrossCurrentActivity.Current.Activity;
            // A null or empty message falls back to the generic error text, and the returned task
            // is already complete.
            if (string.IsNullOrEmpty(message))
                message = Strings.Error_GenericText;
            var toast = Toast.MakeText(activity, message, ToastLength.Short);
            toast.SetGravity(GravityFlags.Top | GravityFlags.CenterHorizontal, 0, 0);
            toast.Show();

            return Task.FromResult(true);
        }


        public Task<bool> AskQuestionAsync(string title, string content)
        {
            var activity = CrossCurrentActivity.Current.Activity;

            var builder = new AlertDialog.Builder(activity);
            builder.SetTitle(title);
            builder.SetMessage(content);

            // The task completes when a button is pressed; a dialog cancelled with the back key or
            // an outside tap answers no.
            var tcs = new TaskCompletionSource<bool>();
            builder.SetPositiveButton(Strings.Global_Yes, delegate { tcs.SetResult(true); });
            builder.SetNegativeButton(Strings.Global_No, delegate { tcs.SetResult(false); });
            builder.Show().CancelEvent += delegate { tcs.TrySetResult(false); };

            return tcs.Task;
        }

        /// <summary>
        /// Returns true when a loader popup was on the stack and has been removed, so the caller
        /// treats the back key as handled. A failing Dismiss is ignored so the popup is still
        /// popped. The setter then finds it no longer showing and only removes it.
        /// </summary>
        public bool HandleBackKey()
        {
            if (CurrentPopup != null)
            {
                try
                {
                    CurrentPopup.Dismiss();
                }
                catch { }
                CurrentPopup = null;
                return true;
            }
            return false;
        }

        public void DisplayRateMe(bool displayLaterBton, Action onLike, Action onDislike)
        {
        }

        public void OpenFacebookPage()
        {
            // Any failure, such as no app able to open the URI, is recorded for analytics and not
            // rethrown.
            try
            {
                EasyTracker.GetTracker().SendEvent(nameof(AndroidMessageService), nameof(OpenFacebookPage), string.Empty, 0);

                var uri = Android.Net.Uri.Parse("https://www.facebook.com/ChannelTrackerYouTube");
                var intent = new Intent(Intent.ActionView, uri);
                CrossCurrentActivity.Current.Activity.StartActivity(intent);
            }
            catch (Exception e)
            {
                ErrorManagementService.RecordExceptionForAnalytic(e, nameof(AndroidMessageService), nameof(OpenFacebookPage));
            }
        }

        public Task DisplayLostAuthorizationTextAsync()
        {
            EasyTracker.GetTracker().SendEvent(nameof(AndroidMessageService), nameof(DisplayLostAuthorizationTextAsync), string.Empty, 0);


            var activity = CrossCurrentActivity.Current.Activity;

            var builder = new AlertDialog.Builder(activity);
            builder.SetTitle(Strings.Global_LostAuthorizationTitle);
            builder.SetMessage(Strings.Global_LostAuthorizationContent);

            // There is only a positive button; a dialog cancelled with the back key has been read
            // as well.
            var tcs = new TaskCompletionSource<bool>();
            builder.SetPositiveButton(Strings.Global_Yes, delegate { tcs.SetResult(true); });
            builder.Show().CancelEvent += delegate { tcs.TrySetResult(true); };

            return tcs.Task;
        }

        public Task DisplayAboutAsync()
        {
            EasyTracker.GetTracker().SendEvent(nameof(AndroidMessageService), nameof(DisplayAboutAsync), string.Empty, 0);

            var context = Android.App.Application.Context;
            var pm = context.ApplicationContext.PackageManager;
            var appInfo = pm.GetPackageInfo(context.ApplicationContext.PackageName, 0);
            var version = appInfo.VersionCode;

            // The format receives, in order, the app title, the integer version code, the contact
            // address, the page label and its link. Three line breaks are appended under the text.
            var messageToDisplay = string.Format(Strings.About_DescriptionFormat, "CHANNEL TRACKER", version, "telverix@contact.example", Strings.Global_FacebookPage, "https://www.facebook.com/ChannelTrackerYouTube");
            messageToDisplay += System.Environment.NewLine + System.Environment.NewLine + System.Environment.NewLine;

            var activity = CrossCurrentActivity.Current.Activity;

            var builder = new AlertDialog.Builder(activity);
            builder.SetTitle("CHANNEL TRACKER");
            builder.SetMessage(messageToDisplay);

            var tcs = new TaskCompletionSource<bool>();
            // The task completes with true when OK is pressed.
            builder.SetPositiveButton(Strings.Global_Ok, delegate { tcs.SetResult(true); });
            builder.Show();

            return tcs.Task;
        }
    }
}
