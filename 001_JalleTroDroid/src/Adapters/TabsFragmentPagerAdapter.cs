/*
 * Serves TabFragment pages to a view pager, picking each page and its title by the fragments' own
 * Position values rather than by their order in the list.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using Java.Lang;
using JalleTro.Droid.Fragments;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalleTro.Droid.Adapters
{
    public class TabsFragmentPagerAdapter<T> : FragmentPagerAdapter where T : TabFragment
    {
        private readonly List<T> _fragments;

        public TabsFragmentPagerAdapter(Android.Support.V4.App.FragmentManager manager, List<T> fragments) : base(manager)
        {
            _fragments = fragments;
        }


        public override int Count
        {
            get
            {
                return _fragments.Count;
            }
        }

        public override Android.Support.V4.App.Fragment GetItem(int position)
        {
            return FindByPosition(position);
        }

        public override ICharSequence GetPageTitleFormatted(int position)
        {
            return new Java.Lang.String(FindByPosition(position).TabName);
        }

        private TabFragment FindByPosition(int position)
        {
            // If the smallest Position is below 1, the pager position is used as is; otherwise
            // positions are read as one-based. With Positions 1, 2 and 3, pager page 0 maps to
            // Position 1.
            var ajuste = _fragments.Min(x => x.Position) < 1 ? 0 : 1;

            return _fragments.First(x => x.Position == position + ajuste);
        }
    }
}
