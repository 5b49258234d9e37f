/*
 * Links a DrawerLayout to the toolbar's navigation button and, once the drawer has fully opened or
 * closed, makes the activity rebuild its options menu.
 */
using Android.App;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;

namespace JalleTro.Droid._Util
{
    public class CustomActionBarDrawerToggle : ActionBarDrawerToggle
    {
        private readonly Activity _activity;
        
        public CustomActionBarDrawerToggle(Activity activity,
            DrawerLayout layout,
            Toolbar toolbar) : base(activity, layout, toolbar, 0, 0)
        {
            _activity = activity;
        }
        
        public override void OnDrawerClosed(View drawerView)
        {
            base.OnDrawerClosed(drawerView);
            // Invalidating makes Android prepare the activity's menu again, so menu items can
            // depend on whether the drawer is open.
            _activity.InvalidateOptionsMenu();
        }
        
        public override void OnDrawerOpened(View drawerView)
        {
            base.OnDrawerOpened(drawerView);
            _activity.InvalidateOptionsMenu();
        }
    }
}
