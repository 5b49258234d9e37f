using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Views.InputMethods;

namespace JalleTro.Droid.Activities
{
    /// <summary>
    /// Base for the app's screens: each names its layout, shown when the screen is created, and
    /// shares the helper that hides the soft keyboard.
    /// </summary>
    public abstract class BaseActivity : AppCompatActivity
    {
        internal abstract int LayoutId { get; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(LayoutId);
        }

        internal void CloseSoftInput()
        {
            var imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
            // Hiding needs a window token, so nothing happens when no view has focus.
            if (imm != null && CurrentFocus != null)
                imm.HideSoftInputFromWindow(CurrentFocus.WindowToken, 0);
        }
    }
}
