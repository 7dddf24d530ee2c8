/*
 * Shows a channel's details from the hosting ChannelActivity's view model: a description, three
 * counts with their labels, keyword tags drawn with colored backgrounds in one text view, and a
 * banner image. OnCreateView finds the views, subscribes to the view model's PropertyChanged and
 * fills everything once. Later ChannelInfo changes refill the text and reload the banner, and
 * OnDestroy unsubscribes.
 */
using System;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using TELVERIX.Droid.Helpers;
using Android.Widget;
using TELVERIX.ViewModels;
using TELVERIX.Helpers.IOC;
using TELVERIX.Services;
using Square.Picasso;
using Android.Graphics;
using Android.Support.V4.Content;
using TELVERIX.Droid.Controls;
using Android.Text.Style;
using Android.Text;
using System.Linq;
using Java.Lang;
using TELVERIX.Domain;

namespace TELVERIX.Droid.Views.Channel
{
	public class Channel_InfoFragment : Fragment
	{
		private TextView _infosOverview;
		private ImageView _infosImage;
		private LinearLayout _infosGenresContainer;
		private TextView _totalSeasonNumber;
		private TextView _totalSeasonNumberLabel;
		private TextView _totalAiredEpisodes;
		private TextView _totalAiredEpisodesLabel;
		private Color _genreForegroundColor;
		private TextView _totalEpisodeLeft;
		private TextView _totalEpisodeLeftLabel;

		/// <summary>
		/// Read from the activity on every access, so this fragment and the video list fragment
		/// work on the same view model.
		/// </summary>
		ChannelViewModel ViewModel => (Activity as ChannelActivity).ViewModel;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);

			_genreForegroundColor = new Color(ContextCompat.GetColor(Context, Resource.Color.video_secondary_text) );

			View view = inflater.Inflate(Resource.Layout.Channel_InfoFragment, null);

			_infosOverview = view.FindViewById<TextView>(Resource.Id.infos_overview);

			_infosGenresContainer = view.FindViewById<LinearLayout>(Resource.Id.infos_genres_container);

			_totalSeasonNumber = view.FindViewById<TextView>(Resource.Id.infos_total_season_number);
			_totalSeasonNumberLabel = view.FindViewById<TextView>(Resource.Id.infos_total_season_number_label);

			_totalAiredEpisodes = view.FindViewById<TextView>(Resource.Id.infos_total_aired_episodes);
			_totalAiredEpisodesLabel = view.FindViewById<TextView>(Resource.Id.infos_total_aired_episodes_label);

			_totalEpisodeLeft = view.FindViewById<TextView>(Resource.Id.infos_total_ep_left);
			_totalEpisodeLeftLabel = view.FindViewById<TextView>(Resource.Id.infos_total_ep_left_label);


			_infosImage = view.FindViewById<ImageView>(Resource.Id.infos_image);

			// Dropping any earlier handler first means that creating the view again for the same
			// fragment still leaves exactly one subscription.
			ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
			ViewModel.PropertyChanged += ViewModel_PropertyChanged;

			FillInfos();

			FillTopImage();

			return view;
		}

		private void FillTopImage()
		{
			try
			{
				string finalImage = ViewModel?.ChannelInfo?.BannerMobileHdImageUrl;

				// With no banner URL only the placeholder is loaded; otherwise the placeholder
				// shows while the real image loads at high priority, and Fit scales it to the
				// ImageView bounds.
				if (string.IsNullOrEmpty(finalImage))
				{
					Picasso.With(Activity).Load(ThemeHelper.BannerPlaceholder).Fit().Into(_infosImage);
				}
				else
				{
					Picasso.With(Activity).Load(finalImage).Priority(Picasso.Priority.High).Placeholder(ThemeHelper.BannerPlaceholder).Fit().Into(_infosImage);
				}
			}
			catch (System.Exception ex)
			{
				// Load failures are reported to analytics and not rethrown, so OnCreateView still
				// returns its view.
				ErrorManagementService.RecordExceptionForAnalytic(ex, "ShowDetails_1_Infos", "FillTopImage");
			}
		}

		private void FillInfos()
		{
			ChannelInfo infos = ViewModel?.ChannelInfo;

			// Without ChannelInfo the views keep their inflated content until a later ChannelInfo
			// change fills them.
			if (infos == null)
				return;

			if (string.IsNullOrEmpty(infos.Description))
			{
				_infosOverview.Text = Strings.Global_NoDescriptionAvailable;
			}
			else
			{
				_infosOverview.Text = infos.Description;
			}

			_totalSeasonNumber.Text = TELVERIX.Helpers.Helpers.StringFormatHelper.DisplayIntegerPadded(infos.VideoCount);
			// Labels are lowercased and end with a period, while the list header shows the same
			// labels unchanged.
			_totalSeasonNumberLabel.Text = ViewModel.TotalVideoCountLabel.ToLowerInvariant() + ".";

			_totalAiredEpisodes.Text = TELVERIX.Helpers.Helpers.StringFormatHelper.DisplayIntegerPadded(infos.SubscriberCount);
			_totalAiredEpisodesLabel.Text = ViewModel.SubscriberCountLabel.ToLowerInvariant() + ".";

			_totalEpisodeLeft.Text = TELVERIX.Helpers.Helpers.StringFormatHelper.DisplayIntegerPadded(infos.ViewCount);
			_totalEpisodeLeftLabel.Text = ViewModel.TotalViewCountLabel.ToLowerInvariant() + ".";

			// Cleared first because each call adds one new text view; without this, every refill
			// would stack another row of tags.
			_infosGenresContainer.RemoveAllViews();

			string[] keywords = infos.KeywordsAsEnumerable;

			// Zero or one keyword is replaced by the title alone, so the tag area then shows the
			// channel title.
			if (keywords.Length <= 1)
				keywords = new[] { infos.Title };

			// The theme color resource is written out as a hex string and parsed back into a color
			// int for the tag backgrounds.
			int keywordBackgroundColor = Android.Graphics.Color.ParseColor("#" + Integer.ToHexString(ContextCompat.GetColor(Context, ThemeHelper.SelectedColor)));

			// Each tag is padded with spaces so that the spans below can cover one space on each
			// side; for keywords "a" and "bc" the text is " a    bc  ", and the loop colors
			// indexes 0 to 2 and 5 to 8.
			string spannableText = " " + string.Join(" ", keywords.Select(g => "  " + g + " ")).TrimStart() + " ";

			var spannable = new SpannableString (spannableText);

			int searchFrom = 0;
			for (int i = 0; i < keywords.Length; i++)
			{
				string keyword = keywords[i];

				// The span starts one character before the match and ends one after it, so for
				// "a" at index 2 it covers indexes 1 to 3. The match is searched past the previous
				// tag, so a keyword that also occurs inside an earlier one gets its own place.
				int pos1 = spannableText.IndexOf(keyword, searchFrom) - 1;
				int pos2 = pos1 + keyword.Length + 2;
				searchFrom = pos2;

				spannable.SetSpan(
					new BackgroundColorSpan(keywordBackgroundColor),
					pos1,
					pos2,
					SpanTypes.ExclusiveExclusive);
			}

			// All tags sit in one multi-line text view, so they wrap like words rather than as
			// separate child views.
			LightTypeFacedTextView keywordsTextView = new LightTypeFacedTextView(Context)
			{
				TextFormatted = spannable,
				TextSize = 14,
				LayoutParameters = new LinearLayout.LayoutParams(
					ViewGroup.LayoutParams.WrapContent,
					ViewGroup.LayoutParams.WrapContent)
			};

			keywordsTextView.SetLineSpacing(4f, 1f);
			keywordsTextView.SetSingleLine(false);

			keywordsTextView.SetPadding(-2, 0, 0, 0);

			keywordsTextView.SetTextColor(_genreForegroundColor);
			_infosGenresContainer.AddView(keywordsTextView);
		}

		override

		public void OnDestroy()
		{
			if (ViewModel != null)
			{
				ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
			}

			base.OnDestroy();
		}

		private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(ViewModel.ChannelInfo):
					FillInfos();
					// Only a ChannelInfo change does anything: it refills the text and reloads the
					// banner; IsLoadingInfo is received and ignored.
					FillTopImage();

					break;
				case nameof(ViewModel.IsLoadingInfo):
					break;
			}
		}
	}
}
