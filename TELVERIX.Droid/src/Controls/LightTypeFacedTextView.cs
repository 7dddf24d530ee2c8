/*
 * A TextView that applies one light typeface from the app's assets and scales its text size by a
 * factor derived from the user's font-size setting. Typeface and factor come from a shared Lazy
 * that is evaluated by the first view constructed. RecreateTypeFace replaces that Lazy so the
 * setting is read again by the next view, while existing views keep the size they were given.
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
    public class LightTypeFacedTextView : TextView
    {
        /// <summary>
        /// Static and shared; it only reflects the setting once TypefaceToUse.Value has run
        /// InitTypeFace.
        /// </summary>
        internal static float FontSizeFactor = 1;
        /// <summary>
        /// Applied to TextScaleX by each new view; at 1 the horizontal scale stays unchanged.
        /// </summary>
        internal static float FontSizeScaleXFactor = 1;
        internal static void RecreateTypeFace()
        {
            // Evaluation is deferred: the setting is reread only when a later view asks for Value.
            TypefaceToUse = new Lazy<Typeface>(InitTypeFace);
        }
        internal static Lazy<Typeface> TypefaceToUse = new Lazy<Typeface>(InitTypeFace);
        private static Typeface InitTypeFace()
        {
            // FontSizeFactor is multiplied by the chosen size. From 1, Bigger gives 1.25, so 16
            // px text becomes 20 px. Unlisted sizes leave it at 1.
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
            return Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/Lato-Light.ttf");
        }
        public LightTypeFacedTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            SetTypeface();
        }
        public LightTypeFacedTextView(Context context) : base(context)
        {
            SetTypeface();
        }
        public LightTypeFacedTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            SetTypeface();
        }
        public LightTypeFacedTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            SetTypeface();
        }
        public LightTypeFacedTextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            SetTypeface();
        }
        private void SetTypeface()
        {
            // Value is read before the size line so a pending InitTypeFace updates FontSizeFactor
            // first.
            Typeface typeFace = TypefaceToUse.Value;
            // Null check: the typeface is set only when loading returned one.
            if (typeFace is object)
            {
                Typeface = typeFace;
            }
            // TextSize returns pixels and is set back in pixels, so 20 px with Small becomes 18
            // px.
            SetTextSize(ComplexUnitType.Px, this.TextSize * FontSizeFactor);
            TextScaleX = TextScaleX * FontSizeScaleXFactor;
        }
    }
}
