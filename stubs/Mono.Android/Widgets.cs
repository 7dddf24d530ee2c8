// Stand-in for the Android platform's widgets (Android.Widget, Android.Webkit): each keeps its state
// (text, checked, image, rows, loaded address) so the phone program can show and use it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        private string _text = string.Empty;

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _text = attrs?.GetAttributeValue(Android.Host.AndroidNamespace, "text") ?? string.Empty;
            Hint = attrs?.GetAttributeValue(Android.Host.AndroidNamespace, "hint");
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs)
        {
        }

        public TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public string Text
        {
            get => _text;
            set
            {
                _text = value ?? string.Empty;
                TextChanged?.Invoke(this, new TextChangedEventArgs(_text));
            }
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            // Returns plain text, so any spans are lost, unlike Android, which returns the spanned
            // text that was set.
            get => new Java.Lang.String(_text);
            set => Text = value?.ToString();
        }

        public string Hint { get; set; }
        public float TextSize { get; set; } = 14;
        public Typeface Typeface { get; set; }
        public float TextScaleX { get; set; } = 1;
        public event EventHandler<TextChangedEventArgs> TextChanged;

        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;

        /// <summary>
        /// Empty body, unlike Android, where this and SetMaxLines, SetSingleLine and SetLineSpacing
        /// change how the text is drawn.
        /// </summary>
        public void SetTextColor(Color color)
        {
        }

        public void SetMaxLines(int maxLines)
        {
        }

        public void SetSingleLine(bool singleLine)
        {
        }

        public void SetLineSpacing(float add, float mult)
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class CompoundButton : Button
    {
        private bool _checked;

        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _checked = attrs?.GetAttributeValue(Android.Host.AndroidNamespace, "checked") == "true";
        }

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value)
                    return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>
        /// A tap toggles the check first, as on the device.
        /// </summary>
        public override bool PerformClick()
        {
            Checked = !Checked;
            base.PerformClick();
            // Gives true even when no Click listener ran, whereas Android's CompoundButton returns
            // whether a listener handled the click.
            return true;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var src = attrs?.GetAttributeValue(Android.Host.AndroidNamespace, "src");
            Source = src?.Substring(src.IndexOf('/') + 1);
        }

        /// <summary>
        /// What the image shows: a drawable's name or an image address.
        /// </summary>
        internal string Source { get; set; }

        public void SetImageResource(int resId) => Source = Android.ResourceTable.Name("drawable", resId);

        public void SetImageURI(Android.Net.Uri uri) => Source = uri.ToString();

        /// <summary>
        /// Empty body: the image is not tinted, as it is on Android.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
        }

        public void SetMaxHeight(int maxHeight)
        {
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }

        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        public FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        public ProgressBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Drawable IndeterminateDrawable { get; } = new Drawable();
        public Drawable ProgressDrawable { get; } = new Drawable();
        public bool Indeterminate { get; set; } = true;
        public int Max { get; set; } = 100;
        public int Progress { get; set; }
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        internal event Action Changed;

        public abstract int Count { get; }

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public class ArrayAdapter<T> : BaseAdapter
    {
        private readonly IList<T> _objects;

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
        {
            Context = context;
            _objects = objects;
        }

        public Context Context { get; }

        public override int Count => _objects.Count;

        public T GetItem(int position) => _objects[position];

        /// <summary>
        /// The layout in textViewResourceId and the convertView are ignored: each call builds a new
        /// TextView, whereas Android inflates that layout or reuses convertView.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent) => new TextView(Context) { Text = GetItem(position)?.ToString() };
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        internal void PerformItemClick(View row)
        {
            for (var position = 0; position < ChildCount; position++)
                if (GetChildAt(position) == row)
                    ItemClick?.Invoke(this, new ItemClickEventArgs(position));
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }
    }

    /// <summary>
    /// Builds every row of its adapter, and builds them again when the adapter changes.
    /// </summary>
    public class ListView : AdapterView
    {
        private BaseAdapter _adapter;

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public BaseAdapter Adapter
        {
            get => _adapter;
            set
            {
                // Setting null throws NullReferenceException two lines below, while Android
                // accepts a null adapter and shows no rows.
                if (_adapter != null)
                    _adapter.Changed -= BuildRows;
                _adapter = value;
                _adapter.Changed += BuildRows;
                BuildRows();
            }
        }

        /// <summary>
        /// Every row is built at once, whereas Android builds only the rows on screen and builds
        /// more as the list scrolls.
        /// </summary>
        private void BuildRows()
        {
            var rows = Enumerable.Range(0, ChildCount).Select(GetChildAt).ToList();
            RemoveAllViews();
            for (var position = 0; position < _adapter.Count; position++)
                AddView(_adapter.GetView(position, position < rows.Count ? rows[position] : null, this));
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private readonly string _text;

        private Toast(string text)
        {
            _text = text;
        }

        /// <summary>
        /// Context and duration are ignored; Show only reports the text to the host instead of
        /// showing it on screen for that time.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset)
        {
        }

        public void Show() => Android.Host.Report("toast: " + _text);
    }

    public class PopupWindow : Java.Lang.Object
    {
        /// <summary>
        /// Width and height are ignored here; Android sizes the popup window with them.
        /// </summary>
        public PopupWindow(View contentView, int width, int height, bool focusable)
        {
            ContentView = contentView;
            Focusable = focusable;
        }

        public View ContentView { get; }
        public bool Touchable { get; set; }
        public bool Focusable { get; set; }
        public bool OutsideTouchable { get; set; }
        public bool IsShowing => Android.Host.PopupWindows.Contains(this);

        public void ShowAtLocation(View parent, GravityFlags gravity, int x, int y)
        {
            if (!parent.IsAttachedToWindow)
                throw new WindowManagerBadTokenException("Unable to add window -- token null is not valid; is your activity running?");
            Android.Host.PopupWindows.Add(this);
        }

        public void Dismiss() => Android.Host.PopupWindows.Remove(this);
    }

    public class PopupMenu : Java.Lang.Object
    {
        public PopupMenu(Context context, View anchor)
        {
            Menu = new Menu();
        }

        public IMenu Menu { get; }

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public event EventHandler<DismissEventArgs> DismissEvent;

        public void Show() => Android.Host.PopupMenus.Add(this);

        public void Dismiss()
        {
            if (Android.Host.PopupMenus.Remove(this))
                DismissEvent?.Invoke(this, new DismissEventArgs());
        }

        internal void Select(IMenuItem item)
        {
            MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(item));
            Dismiss();
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(IMenuItem item)
            {
                Item = item;
            }

            public IMenuItem Item { get; }
        }

        public class DismissEventArgs : EventArgs
        {
        }
    }
}

namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        /// <summary>
        /// Both settings are only stored; no script runs and no file is read, since no page goes
        /// into a browser engine.
        /// </summary>
        public bool JavaScriptEnabled { get; set; }
        public bool AllowFileAccess { get; set; }

        public void SetAppCacheEnabled(bool flag)
        {
        }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnShowCustomView(View view, ICustomViewCallback callback)
        {
        }

        public virtual void OnHideCustomView()
        {
        }

        public interface ICustomViewCallback
        {
            void OnCustomViewHidden();
        }
    }

    /// <summary>
    /// Loads pages over HTTP; each redirect is offered to the WebViewClient before it is followed.
    /// No page is rendered: the view keeps the address it shows.
    /// </summary>
    public class WebView : View
    {
        private static readonly HttpClient _Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        private WebViewClient _client;

        public WebView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        /// <summary>
        /// The address shown: the page loaded, or the frame a loaded document shows.
        /// </summary>
        internal string Url { get; private set; }

        public void SetWebViewClient(WebViewClient client) => _client = client;

        /// <summary>
        /// The client is dropped, so its OnShowCustomView and OnHideCustomView are never called,
        /// unlike Android.
        /// </summary>
        public void SetWebChromeClient(WebChromeClient client)
        {
        }

        public void LoadData(string data, string mimeType, string encoding)
        {
            var frame = Regex.Match(data, "src=\"([^\"]*)\"");
            Url = frame.Success ? frame.Groups[1].Value : "data:" + mimeType;
        }

        public async void LoadUrl(string url)
        {
            try
            {
                while (true)
                {
                    using (var response = await _Http.GetAsync(url))
                    {
                        // An error status throws from EnsureSuccessStatusCode and the catch below
                        // puts the message into Url, whereas Android's WebView still loads that
                        // response.
                        if ((int)response.StatusCode / 100 != 3)
                        {
                            response.EnsureSuccessStatusCode();
                            Url = url;
                            return;
                        }
                        url = new Uri(new Uri(url), response.Headers.Location.OriginalString).OriginalString;
                        if (_client?.ShouldOverrideUrlLoading(this, url) == true)
                            return;
                    }
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is UriFormatException)
            {
                Url = url + " (" + e.Message + ")";
            }
        }

        /// <summary>
        /// Empty body: no history is saved or restored, unlike Android, which keeps the
        /// back-forward list in the bundle.
        /// </summary>
        public void SaveState(Bundle outState)
        {
        }

        public void RestoreState(Bundle inState)
        {
        }

        public void OnPause()
        {
        }

        public void OnResume()
        {
        }
    }
}
