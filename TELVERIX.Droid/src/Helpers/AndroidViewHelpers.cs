/*
 * Applies the app's typeface and font scale to Android views, and binds menu items to list rows.
 * InitToolbar colours a toolbar, installs it as the activity's action bar, then restyles its text
 * children. ChangeFontInView restyles a whole view tree. MenuItemArrayAdapter fills recycled row
 * views with a label, a tinted icon, an optional background and a separator.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using TELVERIX.Droid.Controls;
using TELVERIX.Models;

namespace TELVERIX.Droid.Helpers
{
    static class AndroidViewHelpers
    {
        /// <summary>
        /// Text sizes are read in pixels and written back in pixels times FontSizeFactor. With a
        /// factor of 1.2, a 40px title becomes 48px, and a second call on the same toolbar scales
        /// it again. Only direct children are visited.
        /// </summary>
        internal static void InitToolbar(AppCompatActivity activity, Android.Support.V7.Widget.Toolbar toolbar)
        {
            var colorTheSelectedColor = new Color(ContextCompat.GetColor(activity, ThemeHelper.SelectedColor));
            toolbar.SetBackgroundColor(colorTheSelectedColor);

            // SupportActionBar is only set once SetSupportActionBar has run, so the up button is
            // enabled after it.
            activity.SetSupportActionBar(toolbar);
            activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            for (var i = 0; i < toolbar.ChildCount; i++)
                if(toolbar.GetChildAt(i) is TextView view){
                    view.SetTextSize(Android.Util.ComplexUnitType.Px, view.TextSize * RegularTypeFacedTextView.FontSizeFactor);
                    view.Typeface = RegularTypeFacedTextView.TypefaceToUse.Value;
                }
        }

        /// <summary>
        /// Walks the tree depth-first. Any TextView subclass, such as a Button or EditText, is
        /// restyled, and any other ViewGroup is descended into. As in InitToolbar, sizes compound
        /// if the same tree is processed twice.
        /// </summary>
        internal static void ChangeFontInView(ViewGroup target)
        {
            for (var i = 0; i < target.ChildCount; i++)
            {
                var child = target.GetChildAt(i);
                if (child is TextView view)
                {
                    view.Typeface = RegularTypeFacedTextView.TypefaceToUse.Value;
                    view.SetTextSize(Android.Util.ComplexUnitType.Px, view.TextSize * RegularTypeFacedTextView.FontSizeFactor);
                }
                else if (child is ViewGroup viewGroup)
                {
                    ChangeFontInView(viewGroup);
                }
            }
        }
    }


    public class MenuItemArrayAdapter : ArrayAdapter<MenuItem>
    {
        /// <summary>
        /// Resolved once, from the first adapter's context, and then shared by every instance.
        /// </summary>
        static Color? _NormalColor;
        /// <summary>
        /// The base gets layout resource 0 because GetView inflates MenuItemCell itself.
        /// </summary>
        public MenuItemArrayAdapter(Context context, IList<MenuItem> objects)
            : base(context, 0, objects)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var collectionElement = GetItem(position);

            // A recycled convertView keeps the previous row's state, so every property below is
            // set on each call, not only after inflation.
            if (convertView == null)
                convertView = LayoutInflater.From(Context).Inflate(Resource.Layout.MenuItemCell, parent, false);
            var labelView = convertView.FindViewById<TextView>(Resource.Id.menuItemDisplayNameTextView);
            var iconView = convertView.FindViewById<ImageView>(Resource.Id.menuItemIconImageView);

            labelView.Text = collectionElement.DisplayName;
            if(_NormalColor == null)
            {
                var colorResourceId = Resource.Color.foreground;
                _NormalColor = new Color(ContextCompat.GetColor(Context, colorResourceId));
            }
            iconView.SetColorFilter(_NormalColor.Value, PorterDuff.Mode.SrcIn);
            Square.Picasso.Picasso.With(Context).Load(collectionElement.Icon).Into(iconView);

            var backgroundVidelayedView = convertView.FindViewById<View>(Resource.Id.backgroundVidelayedView);
            // Reset to Gone first so a recycled row hides it again; only the two listed icons make
            // it visible.
            backgroundVidelayedView.Visibility = ViewStates.Gone;
            if(collectionElement.Icon == Resource.Drawable.badges_md || collectionElement.Icon == Resource.Drawable.visibility_off)
            {
                backgroundVidelayedView.Visibility = ViewStates.Visible;
            }

            var separatorView = convertView.FindViewById<View>(Resource.Id.menuItemSeperatorView);
            separatorView.Visibility = collectionElement.HilightItem ? ViewStates.Visible : ViewStates.Gone;


            return convertView;
        }
    }
}
