/*
 * Settings screen that places its tab pages in a view pager and links a tab strip to that pager.
 * The page list is built once in the constructor. It is handed to the pager adapter along with the
 * child fragment manager, so the pages are managed as children of this fragment.
 */
using System.Collections.Generic;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Views;
using JalleTro.Droid.Adapters;

namespace JalleTro.Droid.Fragments
{
    public class ConfigFragment : BaseFragment
    {
        private readonly List<TabFragment> _fragments;
        public ConfigFragment()
        {
            _fragments = new List<TabFragment>
            {
                new ConfigGeneralFragment()
            };
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.config_fragment, container, false);

            var viewPager = view.FindViewById<ViewPager>(Resource.Id.viewpager);
            viewPager.Adapter = new TabsFragmentPagerAdapter<TabFragment>(ChildFragmentManager, _fragments);
            viewPager.CurrentItem = 0;

            var tabLayout = view.FindViewById<TabLayout>(Resource.Id.tabLayout);
            // Tab titles come from the adapter bound just above, so the pager needs its adapter
            // before this call.
            tabLayout.SetupWithViewPager(viewPager);

            return view;
        }
    }
}
