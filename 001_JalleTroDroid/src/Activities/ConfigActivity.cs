using Android.App;
using Android.OS;
using JalleTro.Droid.Fragments;

namespace JalleTro.Droid.Activities
{
    /// <summary>
    /// Hosts the settings while nobody is logged in, opened from the login screen.
    /// </summary>
    [Activity(Label = "Configurações")]
    public class ConfigActivity : BaseActivity
    {
        internal override int LayoutId
        {
            get
            {
                return Resource.Layout.activity_config;
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.content_frame, new ConfigFragment()).Commit();
        }
    }
}
