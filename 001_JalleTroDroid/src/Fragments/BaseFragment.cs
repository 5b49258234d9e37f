/*
 * Base fragment that adds a helper to hide the on-screen keyboard for the host activity's focused
 * view.
 */
using Android.Content;
using Android.Support.V4.App;
using Android.Views.InputMethods;

namespace JalleTro.Droid.Fragments
{
    public class BaseFragment : Fragment
    {
        internal const int AddCode = 1;
        internal void CloseSoftInput()
        {
            var imm = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
            // Without a focused view there is no window token, so nothing is hidden.
            if (imm != null && Activity.CurrentFocus != null)
                imm.HideSoftInputFromWindow(Activity.CurrentFocus.WindowToken, 0);
        }
    }
}
