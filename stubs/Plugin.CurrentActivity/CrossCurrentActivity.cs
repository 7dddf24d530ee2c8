// Stand-in for the Plugin.CurrentActivity package (not served here): the activity on top, kept
// current by the application's activity lifecycle callbacks.
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public static class CrossCurrentActivity
    {
        public static CurrentActivityImplementation Current { get; } = new CurrentActivityImplementation();
    }

    public class CurrentActivityImplementation : Java.Lang.Object, Application.IActivityLifecycleCallbacks
    {
        public Activity Activity { get; set; }

        public void Init(Application application) => application.RegisterActivityLifecycleCallbacks(this);

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState) => Activity = activity;

        public void OnActivityResumed(Activity activity) => Activity = activity;
    }
}
