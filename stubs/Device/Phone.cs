// The phone: a stand-in for the Android device that runs TELVERIX (no Android device or emulator
// exists here). It does the host's part and no more: sets the app's data folder and settings,
// starts the app's [Application] class and its launcher activity on the platform stand-in's main
// loop, and takes a user's commands: it shows the screen, taps, checks, types, picks menu items,
// goes back. Toasts, dialogs and outside intents are printed as they happen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android;
using Android.App;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Plugin.Settings;

namespace Device
{
    public static class Phone
    {
        /// <summary>
        /// Sets the data folder (the app's files, and HOME, where settings and the seen-videos
        /// store are kept), writes the KEY=VALUE settings, and loads the app. Run() then runs it.
        /// </summary>
        public static void Boot(string dataDir, IEnumerable<string> settings)
        {
            Environment.SetEnvironmentVariable("HOME", dataDir);
            foreach (var setting in settings)
            {
                var separator = setting.IndexOf('=');
                CrossSettings.Current.AddOrUpdateValue(setting.Substring(0, separator), setting.Substring(separator + 1));
            }
            Host.Boot(typeof(TELVERIX.Droid.Setup).Assembly, dataDir);
        }

        public static void Launch() => Host.StartActivity(new Intent(Application.Context, Host.LauncherActivity));

        public static void Run() => Host.Looper.Run();

        public static void OnMainThread(Action action) => Host.Looper.Send(_ => action(), null);

        /// <summary>
        /// Runs one command on the main thread and returns what it prints.
        /// </summary>
        public static string Execute(string command)
        {
            var words = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return string.Empty;
            if (words[0] == "wait")
            {
                Thread.Sleep(int.Parse(words[1]));
                return string.Empty;
            }
            string output = null;
            OnMainThread(() => output = Run(words, command.Trim()));
            return output;
        }

        private static string Run(string[] words, string command)
        {
            switch (words[0])
            {
                case "screen":
                    return Screen();
                case "tap":
                    Tap(Find(words));
                    return string.Empty;
                case "check":
                    if (!(Find(words) is CompoundButton checkBox))
                        return "error: not a check box: " + words[1];
                    checkBox.PerformClick();
                    return string.Empty;
                case "type":
                    ((TextView)Find(words)).Text = words.Length > 2 ? words[2] : string.Empty;
                    return string.Empty;
                case "menu":
                    return Menu(command.Substring(4).Trim());
                case "back":
                    Back();
                    return string.Empty;
                case "start":
                    var intent = new Intent(Application.Context, Host.AppAssembly.GetTypes().Single(t => t.Name == words[1]));
                    if (words.Length > 2)
                        intent.PutExtra(TELVERIX.Droid.AndroidNavigationService.ExtraKey, words[2]);
                    Host.StartActivity(intent);
                    return string.Empty;
                default:
                    return "error: unknown command " + words[0];
            }
        }

        private static IEnumerable<(View View, int Depth)> Visible(View view, int depth)
        {
            if (view.Visibility != ViewStates.Visible)
                yield break;
            yield return (view, depth);
            if (view is ViewGroup group)
                foreach (var child in group.VisibleChildren.SelectMany(c => Visible(c, depth + 1)))
                    yield return child;
        }

        private static IEnumerable<(View View, int Depth)> VisibleViews()
        {
            var top = Host.Top;
            var views = top == null ? Enumerable.Empty<(View, int)>() : Visible(top.DecorView, 0);
            return views.Concat(Host.PopupWindows.SelectMany(p => Visible(p.ContentView, 1)));
        }

        private static string Describe(View view)
        {
            var line = view.GetType().Name;
            var id = ResourceTable.Name("id", view.Id);
            if (id != null)
                line += " #" + id;
            if (view is TextView text)
                line += text.Text.Length > 0 ? " \"" + text.Text.Replace("\n", "\\n") + "\"" : text.Hint != null ? " hint=\"" + text.Hint + "\"" : "";
            if (view is CompoundButton checkBox)
                line += checkBox.Checked ? " [x]" : " [ ]";
            if (view is ImageView image && image.Source != null)
                line += " image=" + image.Source;
            if (view is WebView web && web.Url != null)
                line += " url=" + web.Url;
            if (view is RecyclerView list && list.ScrollPosition > 0)
                line += " scrolled to " + list.ScrollPosition;
            return view.Selected ? line + " (selected)" : line;
        }

        private static string Screen()
        {
            var top = Host.Top;
            if (top == null)
                return "(no activity)";
            var lines = new List<string> { "[" + top.GetType().Name + "]" };
            lines.AddRange(VisibleViews().Select(v => new string(' ', 2 * v.Depth) + Describe(v.View)));
            if (top.OptionsMenu is Menu options)
                lines.AddRange(options.Items.Select(i => "menu \"" + i.Title + "\""));
            lines.AddRange(Host.PopupMenus.SelectMany(p => ((Menu)p.Menu).Items.Select(i => "popup menu \"" + i.Title + "\"")));
            lines.AddRange(Host.Dialogs.Select(d => d.Describe()));
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// The N-th (from 1) visible view with the id named in the command.
        /// </summary>
        private static View Find(string[] words)
        {
            var index = words.Length > 2 && int.TryParse(words[2], out var n) ? n : 1;
            var matches = VisibleViews().Where(v => ResourceTable.Name("id", v.View.Id) == words[1]).ToList();
            if (index < 1 || index > matches.Count)
                throw new CommandException("no visible view #" + words[1] + (index > 1 ? " number " + index : ""));
            return matches[index - 1].View;
        }

        /// <summary>
        /// A tap goes to the view, else to the nearest parent that takes it: a clickable view, or
        /// the list the view is a row of.
        /// </summary>
        private static void Tap(View view)
        {
            for (var target = view; target != null; target = target.Parent)
            {
                if (target.HasClickListener || target.Clickable || target is CompoundButton)
                {
                    target.PerformClick();
                    return;
                }
                if (target.Parent is AdapterView list)
                {
                    list.PerformItemClick(target);
                    return;
                }
            }
        }

        private static string Menu(string title)
        {
            var dialog = Host.Dialogs.LastOrDefault();
            if (dialog != null)
            {
                if (dialog.Buttons.All(b => b.Text != title))
                    throw new CommandException("the dialog has no button " + title);
                dialog.Click(title);
                return string.Empty;
            }
            var popup = Host.PopupMenus.LastOrDefault();
            var items = popup != null ? ((Menu)popup.Menu).Items : ((Menu)Host.Top?.OptionsMenu)?.Items ?? new List<Android.Views.MenuItem>();
            var item = items.FirstOrDefault(i => i.Title == title) ?? throw new CommandException("no menu item " + title);
            if (popup != null)
                popup.Select(item);
            else
                Host.Top.OnOptionsItemSelected(item);
            return string.Empty;
        }

        private static void Back()
        {
            if (Host.Dialogs.Count > 0)
                Host.Dialogs.Last().Cancel();
            else if (Host.PopupMenus.Count > 0)
                Host.PopupMenus.Last().Dismiss();
            else
                Host.Top?.OnBackPressed();
        }
    }

    /// <summary>
    /// A command the phone cannot carry out, such as a tap on a view that is not shown.
    /// </summary>
    public class CommandException : Exception
    {
        public CommandException(string message) : base(message)
        {
        }
    }
}
