/*
 * Supplies the video screen's pager with its pages and tab titles. Count comes from _max, which is
 * computed lazily as 1. GetItem builds a fresh Video_InfoFragment for position 0, and titles past
 * the end of the list come back empty.
 */
using System;
using System.Collections.Generic;
using Android.Support.V4.App;
using Android.Widget;
using TELVERIX.Domain;
using TELVERIX.ViewModels;

namespace TELVERIX.Droid.Views.VideoDisplay
{
    public class VideoViewPagerAdapter : FragmentStatePagerAdapter
    {
        private int? _max;
        public ChannelViewModel ViewModelToSet { get; set; }
        public VideoViewPagerAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }


        public VideoViewPagerAdapter(FragmentManager fm) : base(fm)
        {
        }
        /// <summary>
        /// Left empty, so fragment state saved by the base adapter is not restored; pages come from
        /// GetItem instead.
        /// </summary>
        public override void RestoreState(Android.OS.IParcelable state, Java.Lang.ClassLoader loader)
        {
        }

        internal void ComputeMax()
        {
            _max = 1;
        }

        public override int Count
        {
            get
            {
                if (!_max.HasValue)
                {
                    ComputeMax();
                }
                return _max.GetValueOrDefault();
            }
        }

        public override Android.Support.V4.App.Fragment GetItem(int position)
        {
            var fragments = new List<Func<Android.Support.V4.App.Fragment>> { () => new Video_InfoFragment(), };
            // Positions index the factory list; with Count at 1 the pager asks only for position
            // 0.
            return fragments[position]();
        }

        public override int GetItemPosition(Java.Lang.Object @object)
        {
            // Marks every page as changed, so NotifyDataSetChanged destroys and recreates them
            // all.
            return PositionNone;
        }

        // Returns the page title for the top indicator
        public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            var tabTitles = new List<Func<string>> { () => Strings.Video_InfoPanelTitle };
            if (position >= tabTitles.Count)
            {
                return new Java.Lang.String(string.Empty);
            }
            return new Java.Lang.String(tabTitles[position]());
        }
    }
}
