/*
 * Adapts three delegates to Android's ActionMode.ICallback, so a contextual action bar can be set
 * up inline: creation fills the menu, item clicks are forwarded, and destruction runs cleanup.
 */
using System;
using Android.Runtime;
using Android.Views;
using Java.Lang;

namespace JalleTro.Droid._Util
{
    public class CustomActionMode : Java.Lang.Object, ActionMode.ICallback
    {
        private Action<ActionMode, IMenu> _create;
        private Func<ActionMode, IMenuItem, bool> _clicked;
        private Action<ActionMode> _destroy;

        public CustomActionMode(Action<ActionMode, IMenu> create, Func<ActionMode, IMenuItem, bool> clicked, Action<ActionMode> destroy)
        {
            _create = create;
            _clicked = clicked;
            _destroy = destroy;
        }

        public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
        {
            return _clicked(mode, item);
        }

        public bool OnCreateActionMode(ActionMode mode, IMenu menu)
        {
            _create(mode, menu);
            // Returning true lets the action mode start; false would abort it.
            return true;
        }

        public void OnDestroyActionMode(ActionMode mode)
        {
            _destroy(mode);
        }

        public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
        {
            // False tells Android the menu was not changed, so it is not redrawn.
            return false;
        }
    }
}
