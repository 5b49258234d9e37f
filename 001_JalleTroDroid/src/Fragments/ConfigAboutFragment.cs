/*
 * Tab page that only inflates a fixed layout and supplies a tab title and position value to the
 * base tab class.
 */
using Android.OS;
using Android.Views;

namespace JalleTro.Droid.Fragments
{
    public class ConfigAboutFragment : TabFragment
    {
        public override string TabName => "Sobre";

        public override int Position => 2;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.config_about, container, false);
            return view;
        }
    }
}
