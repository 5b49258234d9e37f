/*
 * Routes both dialog cancel and dismiss to one callback; since a cancel is normally followed by a
 * dismiss, the callback can run twice.
 */
using System;
using Android.Content;
using Java.Lang;

namespace JalleTro.Droid.Listeners
{
    public class DismissDelegateListener : Java.Lang.Object, IDialogInterfaceOnDismissListener, IDialogInterfaceOnCancelListener
    {
        private Action _callback;

        public DismissDelegateListener(Action callback)
        {
            _callback = callback;
        }

        public void OnCancel(IDialogInterface dialog)
        {
            _callback?.Invoke();
        }

        public void OnDismiss(IDialogInterface dialog)
        {
            _callback?.Invoke();
        }

        protected override void Dispose(bool disposing)
        {
            // Dropping the callback on dispose releases the captured owner, and later events do
            // nothing.
            _callback = null;
            base.Dispose(disposing);
        }
    }
}
