/*
 * A TextView that applies one regular-weight typeface from the app's assets and multiplies its
 * text size by a factor from the user's font-size setting. Typeface and factor are computed
 * together by a static Lazy when the first view needs them. RecreateTypeFace installs a new Lazy
 * so the next view constructed picks up a changed setting; views already built are not resized.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using TELVERIX.Models;
using TELVERIX.Services;

namespace TELVERIX.Droid.Controls
{
    public class RegularTypeFacedTextView:TextView
    {
        /// <summary>
        /// One value for all instances, and only up to date after InitTypeFace has run through
        /// TypefaceToUse.Value.
        /// </summary>
        internal static float FontSizeFactor = 1;
        /// <summary>
        /// Multiplied into each new view's TextScaleX; at 1 nothing changes.
        /// </summary>
        internal static float FontSizeScaleXFactor = 1;
        internal static void RecreateTypeFace()
        {
            // The old factor stays in place until a view next reads Value and InitTypeFace reruns.
            TypefaceToUse = new Lazy<Typeface>(InitTypeFace);
        }
        internal static Lazy<Typeface> TypefaceToUse = new Lazy<Typeface>(InitTypeFace);
        private static Typeface InitTypeFace()
        {
            // Scales FontSizeFactor by the chosen size. From 1, ExtraSmall gives 0.75, so 16 px text
            // becomes 12 px. Other sizes keep 1.
            // It starts again from 1 each time, so a rebuild does not compound the old factor.
            FontSizeFactor = 1;
            switch (LocalSettingsService.UI_FontSize)
            {
                case TelverixFontSize.ExtraSmall:
                    FontSizeFactor *= 0.75f;
                    break;
                case TelverixFontSize.Small:
                    FontSizeFactor *= 0.9f;
                    break;
                case TelverixFontSize.Big:
                    FontSizeFactor *= 1.1f;
                    break;
                case TelverixFontSize.Bigger:
                    FontSizeFactor *= 1.25f;
                    break;
            }
            return Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/Lato-Regular.ttf");
        }
        public RegularTypeFacedTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference,transfer)
        {
            SetTypeface();
        }
        public RegularTypeFacedTextView(Context context) : base(context)
        {
            SetTypeface();
        }
        public RegularTypeFacedTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            SetTypeface();
        }
        public RegularTypeFacedTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            SetTypeface();
        }
        public RegularTypeFacedTextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            SetTypeface();
        }
        private void SetTypeface()
        {
            // Reading Value here triggers InitTypeFace when needed, so FontSizeFactor is set
            // before it is used below.
            Typeface typeFace = TypefaceToUse.Value;
            // Null check: the view's typeface is replaced only when one was loaded.
            if (typeFace is object)
            {
                Typeface = typeFace;
            }
            // Pixels in and pixels out, so the factor is applied exactly once: 18 px with Big
            // becomes 19.8 px.
            SetTextSize(ComplexUnitType.Px, this.TextSize * FontSizeFactor);
            TextScaleX = TextScaleX * FontSizeScaleXFactor;
        }
    }
}
