/*
 * Maps theme roles to Android resource ids: a foreground and a selected colour, the placeholder
 * drawables and the more-actions icon. Each property returns an id, not a resolved colour or
 * drawable.
 */
namespace TELVERIX.Droid.Helpers
{
    public static class ThemeHelper
    {
        public static int ForegroundColor { get => Resource.Color.foreground; }
        public static int BackgroundPlaceHolder { get => Resource.Drawable.back_placeholder; }
        public static int SelectedColor { get => Resource.Color.theme_blue; }
        public static int MoreActionDrawable { get => Resource.Drawable.more_vert; }
        public static int WidePlaceholder { get => Resource.Drawable.placeholder_3x2; }
        public static int SquarePlaceholder { get => Resource.Drawable.square_placeholder; }
        public static int BannerPlaceholder { get => Resource.Drawable.banner_placeholder; }

    }
}
