// Stand-in for the Android platform (no Android runtime exists here): the part of the phone's
// system that runs an app — its main-thread loop, its resources (the layouts, colours and ids
// the app's build generated), its activity stack, dialogs and popups. The phone program
// (stubs/Device) drives it through these internals.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

namespace Android
{
    /// <summary>
    /// The main thread: one loop that runs, in order, everything posted to it.
    /// </summary>
    internal sealed class MainLooper : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback, object)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();

        public Thread Thread { get; private set; }

        public override void Post(SendOrPostCallback d, object state) => _queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread)
            {
                d(state);
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try { d(state); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }, null);
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Throw(error);
        }

        public override SynchronizationContext CreateCopy() => this;

        public void Run()
        {
            Thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
            foreach (var (callback, state) in _queue.GetConsumingEnumerable())
            {
                // An exception from a posted callback goes to OnCrash here and the loop carries on
                // with the next item, whereas on Android an uncaught main-thread exception ends
                // the app's process.
                try { callback(state); }
                catch (Exception e) { Host.Crash(e); }
            }
        }
    }

    internal static class Host
    {
        internal const string AndroidNamespace = "http://schemas.android.com/apk/res/android";

        public static string DataDir { get; set; }
        public static string AppDirectory => AppContext.BaseDirectory;
        public static MainLooper Looper { get; private set; }
        public static Assembly AppAssembly { get; private set; }

        /// <summary>
        /// What the phone shows outside the app's views: toasts, dialogs, outside intents.
        /// </summary>
        public static Action<string> Report { get; set; } = line => { };
        public static Action<Exception> OnCrash { get; set; } = e => Report("FATAL EXCEPTION: " + e);

        public static readonly List<Activity> Activities = new List<Activity>();
        public static readonly List<AlertDialog> Dialogs = new List<AlertDialog>();
        public static readonly List<PopupWindow> PopupWindows = new List<PopupWindow>();
        public static readonly List<PopupMenu> PopupMenus = new List<PopupMenu>();

        public static Activity Top => Activities.LastOrDefault();

        public static void Crash(Exception e) => OnCrash(e);

        /// <summary>
        /// Loads the app: its data folder, its assembly's resources, then its [Application] class.
        /// Runs on the main loop, which the caller runs afterwards.
        /// </summary>
        public static void Boot(Assembly appAssembly, string dataDir)
        {
            AppAssembly = appAssembly;
            DataDir = dataDir;
            Directory.CreateDirectory(dataDir);
            Looper = new MainLooper();
            Application.SynchronizationContext = Looper;
            ResourceTable.Load(appAssembly);
            Looper.Post(_ =>
            {
                // Single throws unless exactly one class carries [Application]; on Android an app
                // that declares no application class runs with the plain Application class.
                var applicationType = appAssembly.GetTypes().Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
                var application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                Application.Context = application;
                application.OnCreate();
            }, null);
        }

        public static Type LauncherActivity => AppAssembly.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

        public static void StartActivity(Intent intent)
        {
            // An intent with no component class is only reported as a line here, where Android
            // resolves it to a matching activity and throws ActivityNotFoundException when none
            // matches.
            if (intent.ComponentType == null)
            {
                Report("intent: " + intent.Action + " " + intent.Data);
                return;
            }
            Looper.Post(_ => Launch(intent), null);
        }

        private static void Launch(Intent intent)
        {
            var previous = Top;
            var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
            activity.Intent = intent;
            // Only pause, create and resume are run here; Android also starts the new activity and
            // stops the one it covers, which this stub has no callbacks for.
            previous?.PerformPause();
            Activities.Add(activity);
            activity.PerformCreate();
            activity.PerformResume();
            if (previous != null && previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                Finish(previous);
        }

        public static void Finish(Activity activity)
        {
            Looper.Post(_ =>
            {
                if (!Activities.Contains(activity))
                    return;
                var wasTop = activity == Top;
                if (wasTop)
                    activity.PerformPause();
                Activities.Remove(activity);
                Dialogs.RemoveAll(d => d.Context == activity);
                activity.PerformDestroy();
                if (wasTop)
                    Top?.PerformResume();
                if (Activities.Count == 0)
                    Report("app closed");
            }, null);
        }
    }

    /// <summary>
    /// The app's resources: the ids of its generated Resource class, and the files it ships.
    /// </summary>
    internal static class ResourceTable
    {
        private static readonly Dictionary<(string Kind, int Id), string> _Names = new Dictionary<(string, int), string>();
        private static readonly Dictionary<(string Kind, string Name), int> _Ids = new Dictionary<(string, string), int>();
        private static readonly Dictionary<string, int> _Colors = new Dictionary<string, int>();
        private static readonly Dictionary<string, Type> _ViewTypes = new Dictionary<string, Type>();

        public static void Load(Assembly appAssembly)
        {
            Add("id", "home", Resource.Id.Home);
            Add("id", "text1", Resource.Id.Text1);
            var designer = appAssembly.GetCustomAttribute<ResourceDesignerAttribute>();
            foreach (var kind in appAssembly.GetType(designer.FullName).GetNestedTypes())
                foreach (var field in kind.GetFields().Where(f => f.IsLiteral && f.FieldType == typeof(int)))
                    Add(kind.Name.ToLowerInvariant(), field.Name, (int)field.GetRawConstantValue());
            var colors = Path.Combine(Host.AppDirectory, "Resources", "values", "colors.xml");
            foreach (var color in XDocument.Load(colors).Root.Elements("color"))
                _Colors[color.Attribute("name").Value] = ParseColor(color.Value.Trim());
        }

        private static void Add(string kind, string name, int id)
        {
            _Names[(kind, id)] = name;
            _Ids[(kind, name)] = id;
        }

        public static string Name(string kind, int id) => _Names.TryGetValue((kind, id), out var name) ? name : null;

        /// <summary>
        /// Resolves a reference such as @+id/title or @android:id/text1.
        /// </summary>
        public static int Id(string reference)
        {
            var parts = reference.TrimStart('@', '+').Split('/');
            var kind = parts[0].Replace("android:", "");
            if (_Ids.TryGetValue((kind, parts[1]), out var id))
                return id;
            throw new InvalidOperationException("Unknown resource " + reference);
        }

        public static int Color(int id)
        {
            var name = Name("color", id) ?? throw new Android.Content.Res.Resources.NotFoundException("color 0x" + id.ToString("x"));
            return _Colors[name];
        }

        public static int ParseColor(string text)
        {
            var hex = text.TrimStart('#');
            var value = Convert.ToUInt32(hex, 16);
            // Android resources also accept #RGB and #ARGB, expanding each digit; this stub reads
            // those as a plain number with no alpha added.
            if (hex.Length == 6)
                value |= 0xFF000000;
            return unchecked((int)value);
        }

        public static XElement Layout(int id)
        {
            var name = Name("layout", id) ?? throw new Android.Content.Res.Resources.NotFoundException("layout 0x" + id.ToString("x"));
            return XDocument.Load(Path.Combine(Host.AppDirectory, "Resources", "layout", name + ".xml")).Root;
        }

        /// <summary>
        /// The view class a layout tag names: a full class name such as
        /// android.support.v7.widget.RecyclerView, or a plain widget name such as TextView.
        /// </summary>
        public static Type ViewType(string tag)
        {
            lock (_ViewTypes)
            {
                if (_ViewTypes.TryGetValue(tag, out var type))
                    return type;
                var names = tag.Contains('.') ? new[] { tag } : new[] { "Android.Widget." + tag, "Android.Views." + tag, "Android.Webkit." + tag };
                type = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(a => a.GetTypes())
                    .FirstOrDefault(t => names.Any(n => string.Equals(t.FullName, n, StringComparison.OrdinalIgnoreCase)))
                    ?? throw new InvalidOperationException("Error inflating class " + tag);
                _ViewTypes[tag] = type;
                return type;
            }
        }
    }
}
