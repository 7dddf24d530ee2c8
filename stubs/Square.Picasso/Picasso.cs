// Stand-in for the Square.Picasso image loader (not served here): nothing is downloaded; the
// ImageView records the address or drawable it was asked to show.
using Android.Content;
using Android.Widget;

namespace Square.Picasso
{
    public class Picasso : Java.Lang.Object
    {
        private static readonly Picasso _Instance = new Picasso();

        public enum Priority
        {
            Low,
            Normal,
            High
        }

        public static Picasso With(Context context) => _Instance;

        public RequestCreator Load(string path) => new RequestCreator(image => image.SetImageURI(Android.Net.Uri.Parse(path)));

        public RequestCreator Load(int resourceId) => new RequestCreator(image => image.SetImageResource(resourceId));
    }

    public class RequestCreator : Java.Lang.Object
    {
        private readonly System.Action<ImageView> _show;

        internal RequestCreator(System.Action<ImageView> show)
        {
            _show = show;
        }

        public RequestCreator Fit() => this;

        public RequestCreator Priority(Picasso.Priority priority) => this;

        public RequestCreator Placeholder(int placeholderResId) => this;

        public RequestCreator Tag(object tag) => this;

        public void Into(ImageView target) => _show(target);
    }
}
