/*
 * Base for fragments placed in tabs; each reports the title and the index used to build its tab.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using JalleTro.Droid.Adapters;

namespace JalleTro.Droid.Fragments
{
    public abstract class TabFragment : BaseFragment
    {
        public abstract string TabName { get; }

        public abstract int Position { get; }
    }
}
