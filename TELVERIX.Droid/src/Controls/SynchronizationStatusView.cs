/*
 * A status strip that shows the current synchronization step with a spinner and stays hidden until
 * the synchronization service reports activity. It listens to three static events of
 * SynchronizationService: a start shows it, an end hides it, and each progress report goes to
 * SetSyncLabel. SetSyncLabel sets the text, picks the normal or error color and switches the bar
 * between spinning and full. Handlers are added in Initialize and again on each attach, and
 * removed on detach.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using TELVERIX.Droid.Helpers;
using TELVERIX.Services;

namespace TELVERIX.Droid.Controls
{
    public class SynchronizationStatusView:RelativeLayout
    {
        private TextView _synchronizationStatusViewLayoutTextView;
        private ProgressBar _synchronizationStatusViewLayoutProgressBar;
        /// <summary>
        /// Static, so the normal color is shared by all instances, while _errorColor belongs to
        /// each instance; a new instance therefore finds _errorColor null and resolves both again.
        /// </summary>
        private static Color? _normalColor;
        private Color? _errorColor;
        public SynchronizationStatusView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public SynchronizationStatusView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }
        private void Initialize()
        {
            // Starts hidden; the SetSyncLabel call at the end shows it again when a step is
            // already under way.
            Visibility = ViewStates.Gone;
            // These are static service events, so the handlers run for every instance created,
            // until the view leaves its window.
            SynchronizationService.SynchronisationStarted += OnSynchronisationStarted;
            SynchronizationService.SynchronisationEnded += OnSynchronisationEnded;
            SynchronizationService.SynchronisationProgressing += OnSynchronisationProgressing;
            Inflate(Context, Resource.Layout.SyncStatusControlLayout, this);
            _synchronizationStatusViewLayoutTextView = (TextView)FindViewById(Resource.Id.synchronizationStatusViewLayoutTextView);
            _synchronizationStatusViewLayoutProgressBar = (ProgressBar)FindViewById(Resource.Id.synchronizationStatusViewLayoutProgressBar1);
            if (!_normalColor.HasValue || !_errorColor.HasValue)
            {
                _normalColor = new Color(Android.Support.V4.Content.ContextCompat.GetColor(Context, Resource.Color.lightslategrey));
                _errorColor = new Color(Android.Support.V4.Content.ContextCompat.GetColor(Context, Resource.Color.errorTextColor));
            }
            // The error tint goes on the determinate progress drawable and the normal tint on the
            // spinner, so a failure shows as a full bar in the error color and every other step as
            // a spinner in the normal color.
            _synchronizationStatusViewLayoutProgressBar.ProgressDrawable.SetColorFilter(_errorColor.Value, PorterDuff.Mode.SrcIn);
            _synchronizationStatusViewLayoutProgressBar.IndeterminateDrawable.SetColorFilter(_normalColor.Value, PorterDuff.Mode.SrcIn);
            // Reads the service's current step so a view created mid-synchronization shows it
            // straight away.
            SetSyncLabel(SynchronizationService.Instance.CurrentSyncProgress);
        }
        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            // Back in a window after leaving one: removing first keeps one handler each.
            SynchronizationService.SynchronisationStarted -= OnSynchronisationStarted;
            SynchronizationService.SynchronisationEnded -= OnSynchronisationEnded;
            SynchronizationService.SynchronisationProgressing -= OnSynchronisationProgressing;
            SynchronizationService.SynchronisationStarted += OnSynchronisationStarted;
            SynchronizationService.SynchronisationEnded += OnSynchronisationEnded;
            SynchronizationService.SynchronisationProgressing += OnSynchronisationProgressing;
        }
        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            // The static events would otherwise keep this view and its activity alive.
            SynchronizationService.SynchronisationStarted -= OnSynchronisationStarted;
            SynchronizationService.SynchronisationEnded -= OnSynchronisationEnded;
            SynchronizationService.SynchronisationProgressing -= OnSynchronisationProgressing;
        }
        private void OnSynchronisationProgressing(object sender, SyncProgress e)
        {
            SetSyncLabel(e);
        }
        private void OnSynchronisationStarted(object sender, EventArgs e)
        {
            Visibility = ViewStates.Visible;
        }
        private void OnSynchronisationEnded(object sender, bool success)
        {
            // Hides the strip whatever the outcome; the label keeps its last text until the next
            // progress report.
            Visibility = ViewStates.Gone;
        }
        private void SetSyncLabel(SyncProgress e)
        {
            // None and any unlisted step keep this empty label with the normal color.
            string labelText = string.Empty;
            if (!_normalColor.HasValue || !_errorColor.HasValue)
            {
                _normalColor = new Color(Android.Support.V4.Content.ContextCompat.GetColor(Context, ThemeHelper.ForegroundColor));
                _errorColor = new Color(Android.Support.V4.Content.ContextCompat.GetColor(Context, Resource.Color.errorTextColor));
            }
            Color foreGroundColor = _normalColor.Value;
            // Only the two failure steps switch to the error color; every other step keeps the
            // normal one.
            switch (e)
            {
                case SyncProgress.Init:
                    labelText = Strings.SyncStatusDisplay_Init;
                    break;

                case SyncProgress.Subscriptions:
                    labelText = Strings.SyncStatusDisplay_Subscriptions;
                    break;

                case SyncProgress.ChannelInfo:
                    labelText = Strings.SyncStatusDisplay_ChannelInfo;
                    break;

                case SyncProgress.ChannelContent:
                    labelText = Strings.SyncStatusDisplay_ChannelContent;
                    break;

                case SyncProgress.SeenVideos:
                    labelText = Strings.SyncStatusDisplay_SeenVideos;
                    break;

                case SyncProgress.Extra:
                    labelText = Strings.SyncStatusDisplay_Extra;
                    break;

                case SyncProgress.FailureBecauseOfGoogle:
                    labelText = Strings.SyncStatusDisplay_FailureBecauseOfGoogle;
                    foreGroundColor = _errorColor.Value;
                    break;

                case SyncProgress.Failure:
                    labelText = Strings.SyncStatusDisplay_Failure;
                    foreGroundColor = _errorColor.Value;
                    break;

                case SyncProgress.None:
                    break;

                default:
                    break;
            }
            _synchronizationStatusViewLayoutTextView.Text = labelText;
            _synchronizationStatusViewLayoutTextView.SetTextColor(foreGroundColor);
            // The color chosen above decides the bar mode. Example: Failure gives the error color,
            // so the bar stops spinning and shows Progress 100 of Max 100; ChannelInfo keeps the
            // normal color and a spinner.
            if (foreGroundColor == _normalColor.Value)
            {
                _synchronizationStatusViewLayoutProgressBar.Indeterminate = true;
            }
            else
            {
                _synchronizationStatusViewLayoutProgressBar.Indeterminate = false;
                // Max is set before Progress so the value 100 is not clamped to an earlier,
                // smaller maximum.
                _synchronizationStatusViewLayoutProgressBar.Max = 100;
                _synchronizationStatusViewLayoutProgressBar.Progress = 100;
            }
            // This method only ever shows the strip. Hiding is left to the end event, and None
            // leaves visibility as it is.
            if (e != SyncProgress.None)
            {
                Visibility = ViewStates.Visible;
            }
        }
    }
}
