// Stand-in for the Android platform's application model (Android.App, Android.Content, Android.OS,
// Android.Net): contexts, the application, activities and intents, run by Host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android
{
    /// <summary>
    /// The platform's own resource ids.
    /// </summary>
    public static class Resource
    {
        public static class Id
        {
            public const int Home = 0x0102002c;
            public const int Text1 = 0x01020014;
        }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public interface IParcelable
    {
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        KeyboardHidden = 0x20,
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public class PackageInfo : Java.Lang.Object
    {
        public int VersionCode { get; internal set; }
    }

    /// <summary>
    /// Answers from the app's AndroidManifest.xml.
    /// </summary>
    public class PackageManager : Java.Lang.Object
    {
        internal static XElement Manifest => XDocument.Load(Path.Combine(Android.Host.AppDirectory, "AndroidManifest.xml")).Root;

        /// <summary>
        /// Both arguments are ignored in this stub: it reads the app's own manifest whatever
        /// package is named, where Android throws NameNotFoundException for a package that is not
        /// installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            XNamespace android = Android.Host.AndroidNamespace;
            return new PackageInfo { VersionCode = int.Parse(Manifest.Attribute(android + "versionCode").Value) };
        }
    }
}

namespace Android.Content.Res
{
    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// Fixed at 1080 by 1920 pixels in this stub, unlike Android, which reports the size of the
        /// device's actual display.
        /// </summary>
        public int WidthPixels => 1080;
        public int HeightPixels => 1920;
    }

    public class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }

    /// <summary>
    /// The app's assets, shipped beside it in Assets/.
    /// </summary>
    public class AssetManager : Java.Lang.Object
    {
        internal static AssetManager Instance { get; } = new AssetManager();

        internal static string PathOf(string fileName) => Path.Combine(Android.Host.AppDirectory, "Assets", fileName);

        public Stream Open(string fileName) => File.OpenRead(PathOf(fileName));
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string text) => new Uri(text);

        public override string ToString() => _text;
    }

    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1
    }

    public class NetworkInfo : Java.Lang.Object
    {
        /// <summary>
        /// Always Wi-Fi in this stub, and ActiveNetworkInfo is never null, whereas Android reports
        /// the type of the active network and gives null when there is none.
        /// </summary>
        public ConnectivityType Type => ConnectivityType.Wifi;
    }

    /// <summary>
    /// The phone is on Wi-Fi.
    /// </summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo { get; } = new NetworkInfo();
    }
}

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual AssetManager Assets => AssetManager.Instance;
        public virtual PackageManager PackageManager { get; } = new PackageManager();
        public virtual string PackageName => PackageManager.Manifest.Attribute("package").Value;
        public virtual Java.IO.File FilesDir => new Java.IO.File(Android.Host.DataDir);

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            // Only the connectivity service exists in this stub, and each call gives a new
            // manager; any other name gives null, where Android returns the system service of that
            // name.
            return name == "connectivity" ? new Android.Net.ConnectivityManager() : null;
        }

        public virtual void StartActivity(Intent intent) => Android.Host.StartActivity(intent);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper()
        {
        }

        public ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        private readonly Dictionary<string, string> _extras = new Dictionary<string, string>();

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        internal Type ComponentType { get; }
        public string Action { get; }
        public Android.Net.Uri Data { get; private set; }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => _extras.TryGetValue(name, out var value) ? value : null;
    }

    public class DialogClickEventArgs : EventArgs
    {
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Application : ContextWrapper
    {
        private readonly List<IActivityLifecycleCallbacks> _callbacks = new List<IActivityLifecycleCallbacks>();

        public Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public static Context Context { get; internal set; }
        public static SynchronizationContext SynchronizationContext { get; internal set; }

        public virtual void OnCreate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => _callbacks.Add(callback);

        internal static void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            // Only activity creation and resumption are ever reported in this stub; Android also
            // reports started, paused, stopped, state-saved and destroyed activities to these
            // callbacks.
            foreach (var callback in ((Application)Context)._callbacks.ToList())
                call(callback);
        }

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityResumed(Activity activity);
        }
    }

    /// <summary>
    /// A screen. Host creates it, then calls OnCreate and OnResume; OnPause when another covers it,
    /// OnDestroy when it finishes.
    /// </summary>
    public class Activity : ContextWrapper
    {
        private Window _window;

        public Intent Intent { get; set; }
        public LayoutInflater LayoutInflater => new LayoutInflater(this);
        internal bool IsResumed { get; private set; }
        internal IMenu OptionsMenu { get; private set; }
        public Window Window => _window ?? (_window = new Window(new Android.Widget.FrameLayout(this)));
        internal ViewGroup DecorView => (ViewGroup)Window.DecorView;

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
            Application.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
        }

        protected internal virtual void OnResume()
        {
            Application.Dispatch(c => c.OnActivityResumed(this));
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnDestroy()
        {
        }

        protected internal virtual void OnRestoreInstanceState(Bundle savedInstanceState)
        {
        }

        protected virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnBackPressed() => Finish();

        /// <summary>
        /// Does nothing and always answers true in this stub, whereas Android applies the feature
        /// and throws if it is requested after content has been added.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId) => true;

        public void SetContentView(int layoutResId)
        {
            DecorView.RemoveAllViews();
            LayoutInflater.Inflate(layoutResId, DecorView, true);
        }

        public T FindViewById<T>(int id) where T : View => DecorView.FindViewById<T>(id);

        public View FindViewById(int id) => DecorView.FindViewById(id);

        public void Finish() => Android.Host.Finish(this);

        internal void PerformCreate() => OnCreate(null);

        internal virtual void PerformResume()
        {
            IsResumed = true;
            OnResume();
            // Its window shows once it has resumed.
            DecorView.DispatchAttached(true);
            if (OptionsMenu == null)
            {
                OptionsMenu = new Menu();
                OnCreateOptionsMenu(OptionsMenu);
            }
        }

        internal void PerformPause()
        {
            IsResumed = false;
            OnPause();
        }

        internal virtual void PerformDestroy()
        {
            OnDestroy();
            DecorView.DispatchAttached(false);
        }
    }
}
