// Stand-in for the Android platform's views (Android.Views, Android.Util, Android.Graphics,
// Android.Text): views keep their state (text, visibility, children, listeners) and layouts are
// inflated from the app's layout XML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;

namespace Android.Util
{
    public interface IAttributeSet
    {
        string GetAttributeValue(string namespaceUri, string name);
    }

    public enum ComplexUnitType
    {
        Px = 0
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public static Color ParseColor(string colorString) => new Color(Android.ResourceTable.ParseColor(colorString));

        public static implicit operator int(Color color) => color._argb;

        public static bool operator ==(Color left, Color right) => left._argb == right._argb;

        public static bool operator !=(Color left, Color right) => left._argb != right._argb;

        public override bool Equals(object obj) => obj is Color other && other._argb == _argb;

        public override int GetHashCode() => _argb;

        public override string ToString() => "#" + unchecked((uint)_argb).ToString("x8");
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode
        {
            SrcIn
        }
    }

    public sealed class Typeface : Java.Lang.Object
    {
        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            if (!File.Exists(AssetManager.PathOf(path)))
                throw new FileNotFoundException("Font asset not found " + path);
            return new Typeface();
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        /// <summary>
        /// Empty body: the filter is dropped, whereas on Android the drawable is drawn tinted with
        /// the color.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
        }
    }
}

namespace Android.Text
{
    public enum SpanTypes
    {
        ExclusiveExclusive = 33
    }

    public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
    {
        private readonly string _text;

        public SpannableString(string source)
        {
            _text = source;
        }

        /// <summary>
        /// Only the range is checked and no span is kept, unlike Android, which stores the span so
        /// the text is drawn styled.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            if (start < 0 || end > _text.Length || start > end)
                throw new IndexOutOfRangeException($"setSpan ({start} ... {end}) ends beyond length {_text.Length}");
        }

        public override string ToString() => _text;
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text)
        {
            Text = text;
        }

        public IEnumerable<char> Text { get; }
    }
}

namespace Android.Text.Style
{
    public class BackgroundColorSpan : Java.Lang.Object
    {
        /// <summary>
        /// The color is ignored here; Android's span keeps it and paints it behind the spanned
        /// text.
        /// </summary>
        public BackgroundColorSpan(int color)
        {
        }
    }
}

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum GravityFlags
    {
        CenterHorizontal = 1,
        Center = 17,
        Top = 48,
        Start = 8388611
    }

    public enum WindowFeatures
    {
        NoTitle = 1
    }

    /// <summary>
    /// An activity's window: its decor view holds the activity's content.
    /// </summary>
    public class Window : Java.Lang.Object
    {
        internal Window(View decorView)
        {
            DecorView = decorView;
        }

        public View DecorView { get; }
    }

    /// <summary>
    /// Thrown, as on a phone, when a popup is shown over a view that is in no shown window.
    /// </summary>
    public class WindowManagerBadTokenException : Exception
    {
        public WindowManagerBadTokenException(string message) : base(message)
        {
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    public interface IMenu
    {
        IMenuItem Add(string title);
        IMenuItem Add(int groupId, int itemId, int order, string title);
    }

    internal class MenuItem : Java.Lang.Object, IMenuItem
    {
        public MenuItem(int itemId, string title)
        {
            ItemId = itemId;
            Title = title;
        }

        public int ItemId { get; }
        public string Title { get; }
    }

    internal class Menu : Java.Lang.Object, IMenu
    {
        public List<MenuItem> Items { get; } = new List<MenuItem>();

        public IMenuItem Add(string title) => Add(0, 0, 0, title);

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem(itemId, title);
            Items.Add(item);
            return item;
        }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
            var id = attrs?.GetAttributeValue(Android.Host.AndroidNamespace, "id");
            if (id != null)
                Id = Android.ResourceTable.Id(id);
            var visibility = attrs?.GetAttributeValue(Android.Host.AndroidNamespace, "visibility");
            if (visibility != null)
                Visibility = (ViewStates)Enum.Parse(typeof(ViewStates), visibility, true);
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs)
        {
        }

        /// <summary>
        /// Leaves Context null and reads no attributes, unlike Xamarin.Android, where this
        /// constructor wraps an existing Java view.
        /// </summary>
        public View(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public ViewGroup Parent { get; internal set; }
        public bool Clickable { get; set; }
        public bool Selected { get; set; }
        public float Alpha { get; set; } = 1;
        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public bool IsAttachedToWindow { get; private set; }

        public event EventHandler Click;

        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }

        /// <summary>
        /// The view, and its children, come into a shown window or leave it.
        /// </summary>
        internal virtual void DispatchAttached(bool attached)
        {
            if (IsAttachedToWindow == attached)
                return;
            IsAttachedToWindow = attached;
            if (attached)
                OnAttachedToWindow();
            else
                OnDetachedFromWindow();
        }

        public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public View FindViewById(int id) => FindViewTraversal(id);

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        public virtual bool PerformClick()
        {
            if (Click == null)
                return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        internal bool HasClickListener => Click != null;

        /// <summary>
        /// Empty body: nothing is painted or stored, whereas on Android this and SetMinimumHeight,
        /// SetMinimumWidth, SetPadding and Invalidate below change the view's layout or drawing.
        /// </summary>
        public void SetBackgroundColor(Color color)
        {
        }

        public void SetMinimumHeight(int minHeight)
        {
        }

        public void SetMinimumWidth(int minWidth)
        {
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        public void Invalidate()
        {
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs)
        {
        }

        public ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int ChildCount => _children.Count;

        /// <summary>
        /// The children the screen shows, in order.
        /// </summary>
        internal virtual IEnumerable<View> VisibleChildren => _children;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public void AddView(View child) => AddView(child, -1);

        public void AddView(View child, LayoutParams @params)
        {
            child.LayoutParameters = @params;
            AddView(child);
        }

        /// <summary>
        /// A child added to a group that is already in a window is not marked attached here, unlike
        /// Android, which calls its OnAttachedToWindow at once; only DispatchAttached changes
        /// IsAttachedToWindow.
        /// </summary>
        public void AddView(View child, int index)
        {
            if (child.Parent != null)
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.Parent = this;
            _children.Insert(index < 0 ? _children.Count : index, child);
        }

        /// <summary>
        /// Removing does not detach the view either, while Android calls its OnDetachedFromWindow
        /// when the group was attached.
        /// </summary>
        public void RemoveView(View view)
        {
            if (_children.Remove(view))
                view.Parent = null;
        }

        internal override void DispatchAttached(bool attached)
        {
            base.DispatchAttached(attached);
            foreach (var child in _children.ToList())
                child.DispatchAttached(attached);
        }

        public void RemoveAllViews()
        {
            foreach (var child in _children.ToList())
                RemoveView(child);
        }

        internal override View FindViewTraversal(int id)
        {
            return base.FindViewTraversal(id) ?? _children.Select(c => c.FindViewTraversal(id)).FirstOrDefault(v => v != null);
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    /// <summary>
    /// Builds views from the app's layout XML: each tag names a view class, built with its
    /// (Context, IAttributeSet) constructor, children added in order.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private readonly Context _context;

        internal LayoutInflater(Context context)
        {
            _context = context;
        }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Create(Android.ResourceTable.Layout(resource));
            if (root == null || !attachToRoot)
                return view;
            root.AddView(view);
            return root;
        }

        private View Create(XElement element)
        {
            var attrs = new XmlAttributeSet(element);
            var view = (View)Activator.CreateInstance(Android.ResourceTable.ViewType(element.Name.LocalName), _context, attrs);
            view.LayoutParameters = new ViewGroup.LayoutParams(Dimension(attrs, "layout_width"), Dimension(attrs, "layout_height"));
            if (view is ViewGroup group)
                foreach (var child in element.Elements())
                    group.AddView(Create(child));
            return view;
        }

        private static int Dimension(IAttributeSet attrs, string name)
        {
            var value = attrs.GetAttributeValue(Android.Host.AndroidNamespace, name);
            if (value == null || value == "wrap_content")
                return ViewGroup.LayoutParams.WrapContent;
            if (value == "match_parent" || value == "fill_parent")
                return ViewGroup.LayoutParams.MatchParent;
            // Units are dropped: "16dp" keeps "16" and gives 16, and "1.5dp" gives 1, whereas
            // Android scales dp and sp by the screen density to get pixels.
            return (int)float.Parse(new string(value.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray()), System.Globalization.CultureInfo.InvariantCulture);
        }

        private sealed class XmlAttributeSet : IAttributeSet
        {
            private readonly XElement _element;

            public XmlAttributeSet(XElement element)
            {
                _element = element;
            }

            public string GetAttributeValue(string namespaceUri, string name) => _element.Attribute(XName.Get(name, namespaceUri))?.Value;
        }
    }
}
