/*
 * A ProgressBar whose spinning indeterminate drawable is tinted with the theme's selected color.
 * The color is resolved once and cached in static fields until the theme's selection changes.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using TELVERIX.Droid.Helpers;

namespace TELVERIX.Droid.Controls
{
    public class LoadingControl : ProgressBar
    {
        private static Color? _normalColor;
        /// <summary>
        /// Holds the color resource id last resolved, not the color itself.
        /// </summary>
        private static int _lastSeenColor = ThemeHelper.SelectedColor;
        public LoadingControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Initialize();
        }
        public LoadingControl(Context context) : base(context)
        {
            Initialize();
        }
        public LoadingControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }
        public LoadingControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Initialize();
        }
        public LoadingControl(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Initialize();
        }
        private void Initialize()
        {
            // The first control always resolves the color; later ones reuse it unless
            // ThemeHelper.SelectedColor now names a different resource.
            if (!_normalColor.HasValue || _lastSeenColor != ThemeHelper.SelectedColor)
            {
                _normalColor = new Color(Android.Support.V4.Content.ContextCompat.GetColor(Context, ThemeHelper.SelectedColor));
                _lastSeenColor = ThemeHelper.SelectedColor;
            }
            // SrcIn keeps the drawable's shape and replaces its pixels with the color.
            this.IndeterminateDrawable.SetColorFilter(_normalColor.Value, PorterDuff.Mode.SrcIn);
        }
    }
}
