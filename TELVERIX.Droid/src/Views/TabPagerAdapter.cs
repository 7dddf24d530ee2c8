using System;
using Android.Support.V4.App;

namespace TELVERIX.Droid.Views
{
    /// <summary>
    /// Pager adapter for a screen's tabs: one fragment a tab, under its title.
    /// </summary>
    public class TabPagerAdapter : FragmentStatePagerAdapter
    {
        private readonly (string Title, Func<Fragment> Create)[] _tabs;

        public TabPagerAdapter(FragmentManager fm, params (string Title, Func<Fragment> Create)[] tabs) : base(fm)
        {
            _tabs = tabs;
        }

        public override int Count => _tabs.Length;

        public override Fragment GetItem(int position) => _tabs[position].Create();

        public override Java.Lang.ICharSequence GetPageTitleFormatted(int position) => new Java.Lang.String(_tabs[position].Title);
    }
}
