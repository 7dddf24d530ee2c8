/*
 * A TextView that applies one bold typeface loaded from the app's assets and scales its text size
 * by a factor taken from the user's font-size setting. The typeface and factor are built lazily on
 * first use and shared by every instance. RecreateTypeFace swaps in a new Lazy so the next view
 * built rereads the setting, while views already on screen keep their size.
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
    public class BoldTypeFacedTextView:TextView
    {
        /// <summary>
        /// Shared by all instances, and only current after TypefaceToUse.Value has run
        /// InitTypeFace.
        /// </summary>
        internal static float FontSizeFactor = 1;
        /// <summary>
        /// Multiplied into TextScaleX by each new view; at 1 it leaves the horizontal scale
        /// unchanged.
        /// </summary>
        internal static float FontSizeScaleXFactor = 1;
        internal static void RecreateTypeFace()
        {
            // Nothing runs here; InitTypeFace and the factor reset wait until the next view reads
            // Value.
            TypefaceToUse = new Lazy<Typeface>(InitTypeFace);
        }
        internal static Lazy<Typeface> TypefaceToUse = new Lazy<Typeface>(InitTypeFace);
        private static Typeface InitTypeFace()
        {
            // Multiplies FontSizeFactor by the chosen size. Starting from 1, Big gives 1.1, so
            // 20 px text becomes 22 px. A size not listed leaves it at 1.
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
            return Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/Lato-Bold.ttf");
        }
        public BoldTypeFacedTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            SetTypeface();
        }
        public BoldTypeFacedTextView(Context context) : base(context)
        {
            SetTypeface();
        }
        public BoldTypeFacedTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            SetTypeface();
        }
        public BoldTypeFacedTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            SetTypeface();
        }
        public BoldTypeFacedTextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            SetTypeface();
        }
        private void SetTypeface()
        {
            // Reading Value first runs InitTypeFace when needed, so the factor used two lines
            // below is the current one.
            Typeface typeFace = TypefaceToUse.Value;
            // Null check: the typeface is only replaced when one was loaded.
            if (typeFace is object)
            {
                Typeface = typeFace;
            }
            // TextSize is already in pixels, so scaling it in Px units applies the factor once: 14
            // px with Bigger becomes 17.5 px.
            SetTextSize(ComplexUnitType.Px, this.TextSize * FontSizeFactor);
            TextScaleX = TextScaleX * FontSizeScaleXFactor;
        }
    }
}
