/*
 * Creates AlertDialog builders for an activity or fragment whose cancel and dismiss both call that
 * owner's CloseSoftInput, so the keyboard is hidden whenever the dialog goes away.
 */
using Android.Content;
using JalleTro.Droid.Activities;
using JalleTro.Droid.Fragments;
using JalleTro.Droid.Listeners;
using Android.Support.V7.App;

namespace JalleTro.Droid.Widget
{
    public class CustomDialog
    {
        private readonly Context _context;
        
        private readonly DismissDelegateListener _dismissDelegateListener;
        
        public CustomDialog(BaseActivity baseActivity)
        {
            _context = baseActivity;
            _dismissDelegateListener = new DismissDelegateListener(baseActivity.CloseSoftInput);
        }
        
        public CustomDialog(BaseFragment baseFragment)
        {
            // Uses the fragment's host activity as context, so the fragment must be attached when
            // this runs.
            _context = baseFragment.Activity;
            _dismissDelegateListener = new DismissDelegateListener(baseFragment.CloseSoftInput);
        }

        public AlertDialog.Builder Build()
        {
            return new AlertDialog.Builder(_context)
                .SetOnCancelListener(_dismissDelegateListener)
                .SetOnDismissListener(_dismissDelegateListener);
        }
    }
}
