/*
 * Hosts the navigation drawer and swaps one fragment at a time into content_frame. Drawer taps go
 * through DisplayView, which turns a menu id into a new fragment, with Home for any other id.
 * Logout is a handshake: Sair raises _saindo and shows a SyncFragment told to log out, and
 * SyncCompleted, called back through SyncFragment.OnSyncCompleted, acts only while _saindo is
 * raised. Syncs opened from the drawer report back too, but leave the session alone.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Views;
using JalleTro.Droid._Util;
using JalleTro.Droid.Fragments;
using Fragment = Android.Support.V4.App.Fragment;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace JalleTro.Droid.Activities
{
    /// <summary>
    /// The screen after login: a drawer leads to Home, the stays, the sync and the settings, each
    /// shown as a fragment in one container. Logging out runs a sync first (SyncFragment with
    /// SYNCACTION=LOGOUT) and ends the session only when that sync had no error.
    /// </summary>
    [Activity(Label = "Auditoria Concorrente", WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MainActivity : BaseActivity, SyncFragment.OnSyncCompleted
    {
        private DrawerLayout _drawerLayout;
        /// <summary>
        /// Raised by Sair and lowered by the first SyncCompleted that follows.
        /// </summary>
        private bool _saindo;

        public NavigationView NavigationView { get; private set; }

        internal override int LayoutId
        {
            get
            {
                return Resource.Layout.activity_main;
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            _drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            // The toggle listens to the drawer, and SyncState matches the toolbar icon to the
            // drawer's current state.
            var toggle = new CustomActionBarDrawerToggle(this, _drawerLayout, toolbar);
            _drawerLayout.AddDrawerListener(toggle);
            toggle.SyncState();

            NavigationView = FindViewById<NavigationView>(Resource.Id.nav_view);
            NavigationView.InflateMenu(Resource.Menu.drawer_menu);
            NavigationView.NavigationItemSelected += (sender, e) =>
            {
                DisplayView(e.MenuItem.ItemId);
                NavigationView.SetCheckedItem(e.MenuItem.ItemId);
                _drawerLayout.CloseDrawers();
            };

            // The screen opens on Home, with that item checked in the drawer.
            DisplayView(Resource.Id.nav_home);
            NavigationView.SetCheckedItem(Resource.Id.nav_home);
        }

        public void DisplayView(int navItemId)
        {
            Fragment fragment;
            switch (navItemId)
            {
                case Resource.Id.nav_iniciar_auditoria:
                    fragment = new InternacoesFragment();
                    break;
                case Resource.Id.nav_sincronizacao:
                    fragment = new SyncFragment();
                    break;
                case Resource.Id.nav_configuracoes:
                    fragment = new ConfigFragment();
                    break;
                // Any other id, nav_home included, shows Home.
                default:
                    fragment = new HomeFragment();
                    break;
            }
            ShowFragment(fragment);
        }

        public void Sair()
        {
            // The Arguments bundle is created before the action is put in it.
            var fragment = new SyncFragment { Arguments = new Bundle() };
            fragment.Arguments.PutString("SYNCACTION", "LOGOUT");
            _saindo = true;
            ShowFragment(fragment);
            // The sync item is checked by hand, since this path does not go through the drawer
            // handler.
            NavigationView.SetCheckedItem(Resource.Id.nav_sincronizacao);
        }

        public void SyncCompleted(bool hasError)
        {
            if (!_saindo)
                return;
            _saindo = false;

            // With an error the local data may not have reached the server, so the user stays
            // logged in to sync again.
            if (hasError)
            {
                Snackbar.Make(_drawerLayout, "A sincronização teve erros; a sessão continua aberta.", Snackbar.LengthLong).Show();
                return;
            }

            // Only the in-memory session is cleared; the last-login values stay in the Parameter
            // table, so an offline login is still possible afterwards.
            App.Instance.UsuarioId = 0;
            App.Instance.Token = null;
            App.Instance.Roles = new List<string>();
            StartActivity(typeof(LoginActivity));
            Finish();
        }

        private void ShowFragment(Fragment fragment)
        {
            // Each call replaces the fragment in content_frame with a newly created one.
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.content_frame, fragment).Commit();
        }
    }
}
