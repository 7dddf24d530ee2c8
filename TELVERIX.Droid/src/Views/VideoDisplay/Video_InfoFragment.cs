/*
 * Shows the title, description and address of the current video, read from the VideoViewModel
 * owned by the hosting VideoActivity. It subscribes to the model's PropertyChanged when its view
 * is created and unsubscribes in OnDestroy. A change to IsLoadingInfo toggles a loader, and a
 * change to Video refills the text views.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using TELVERIX.Domain;
using TELVERIX.ViewModels;
using ComponentModel = System.ComponentModel;

namespace TELVERIX.Droid.Views.VideoDisplay
{
    public class Video_InfoFragment : Android.Support.V4.App.Fragment
    {
        private VideoViewModel _viewModel;
        private View _mainLoader;
        private TextView _overview;
        private TextView _title;
        private TextView _url;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View view = inflater.Inflate(Resource.Layout.Video_info, null);
            // The cast requires the fragment to be hosted by VideoActivity.
            _viewModel = ((VideoActivity)Activity).ViewModel;
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
            _mainLoader = view.FindViewById(Resource.Id.mainLoaderLayout);
            // Only _mainLoader is needed here, so this runs before the text views are looked up.
            ComputeLoaderVisibility();

            _overview = view.FindViewById<TextView>(Resource.Id.overview);
            _title = view.FindViewById<TextView>(Resource.Id.title);
            _url = view.FindViewById<TextView>(Resource.Id.url);

            // Fills the texts at once if the model already has a video; otherwise they wait for
            // the Video change.
            LoadInfo();
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Takes the model from the activity again when the field is empty on resume.
            if (_viewModel == null)
            {
                _viewModel = ((VideoActivity)Activity).ViewModel;
            }
        }

        private void ComputeLoaderVisibility()
        {
            _mainLoader.Visibility = _viewModel.IsLoadingInfo ? ViewStates.Visible : ViewStates.Gone;
        }

        public override void OnDestroy()
        {
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }
            base.OnDestroy();
        }

        private void ViewModel_PropertyChanged(object sender, ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property names are ignored.
            switch (e.PropertyName)
            {
                case "IsLoadingInfo":
                    ComputeLoaderVisibility();
                    return;
                case "Video":
                    LoadInfo();
                    break;
            }
        }

        private void LoadInfo()
        {
            if (_viewModel.Video == null)
            {
                return;
            }
            _overview.Text = _viewModel.Video.Description;
            _title.Text = _viewModel.Video.Title;
            _url.Text = _viewModel.Video.Url;
        }
    }
}
