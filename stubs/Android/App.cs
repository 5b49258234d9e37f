// Stand-in for Mono.Android's Android.App: activities with their lifecycle, results and menus, the Application, dialogs and the manifest attributes.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidStub;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    public class Application : Context
    {
        public Application()
        {
        }

        protected Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public static Context Context { get; internal set; }

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : Context
    {
        private IMenu _menu;
        private bool _menuDirty = true;

        public Activity()
        {
            Content = new FrameLayout(this) { Id = Resource.Id.Content };
        }

        /// <summary>
        /// 0 destroyed, 2 created, 3 started, 4 resumed (fragments follow the same scale).
        /// </summary>
        internal int State { get; private set; }

        internal FrameLayout Content { get; }

        internal View Focused { get; set; }

        internal ActionMode ActionMode { get; set; }

        internal Activity Caller { get; set; }

        internal Support.V4.App.Fragment CallerFragment { get; set; }

        internal int RequestCode { get; set; } = -1;

        internal Result ResultCode { get; private set; }

        internal Intent ResultData { get; private set; }

        public virtual Intent Intent { get; set; }

        public Application Application => (Application)Android.App.Application.Context;

        public string Title { get; set; }

        public Window Window { get; } = new Window();

        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        public MenuInflater MenuInflater => new MenuInflater(this);

        public View CurrentFocus => Focused;

        public ComponentName ComponentName => new ComponentName(PackageName, GetType().FullName);

        internal bool IsFinishing { get; private set; }

        public virtual void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null));

        public virtual void SetContentView(View view)
        {
            Content.RemoveAllViews();
            Content.AddView(view);
        }

        public View FindViewById(int id) => Content.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => Content.FindViewById<T>(id);

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnBackPressed() => Finish();

        public void InvalidateOptionsMenu()
        {
            _menuDirty = true;
            Looper.Main.Post(() =>
            {
                if (State > 0)
                    _ = OptionsMenu;
            });
        }

        public void RunOnUiThread(Action action)
        {
            if (Looper.Main.IsCurrent)
                action();
            else
                Looper.Main.Post(action);
        }

        public virtual void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            Looper.Main.Post(() => Device.Current.Destroy(this));
        }

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public override void StartActivity(Intent intent) => Device.Current.StartActivity(intent, this, null, -1);

        public void StartActivityForResult(Intent intent, int requestCode) => Device.Current.StartActivity(intent, this, null, requestCode);

        public ActionMode StartActionMode(ActionMode.ICallback callback)
        {
            ActionMode?.Finish();
            var mode = new ActionMode(this, callback);
            if (!callback.OnCreateActionMode(mode, mode.Menu))
                return null;
            callback.OnPrepareActionMode(mode, mode.Menu);
            return ActionMode = mode;
        }

        protected internal void DeliverResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        /// <summary>
        /// The options menu, built again after InvalidateOptionsMenu.
        /// </summary>
        internal IMenu OptionsMenu
        {
            get
            {
                if (_menuDirty)
                {
                    _menuDirty = false;
                    var menu = new Menu();
                    if (OnCreateOptionsMenu(menu))
                        CreateFragmentMenus(menu);
                    else
                        menu.Items.Clear();
                    _menu = menu;
                }
                return _menu;
            }
        }

        internal bool SelectMenuItem(IMenuItem item) => OnOptionsItemSelected(item) || FragmentItemSelected(item);

        internal virtual void CreateFragmentMenus(IMenu menu)
        {
        }

        internal virtual bool FragmentItemSelected(IMenuItem item) => false;

        /// <summary>
        /// Moves the fragments of this activity to the given state.
        /// </summary>
        internal virtual void Dispatch(int state)
        {
        }

        /// <summary>
        /// Creates, resumes, pauses or destroys the activity, its fragments following (and pausing first).
        /// </summary>
        internal void MoveTo(int target)
        {
            // Reaching state 3 calls no OnStart and leaving it calls no OnStop, unlike Android.
            // OnCreate always gets a null bundle here, whereas Android passes the saved state when
            // it recreates an activity.
            while (State < target)
            {
                if (State == 0)
                    OnCreate(null);
                State = State == 0 ? 2 : State + 1;
                if (State == 4)
                    OnResume();
                Dispatch(State);
                if (State == 4)
                    InvalidateOptionsMenu();
            }
            while (State > target)
            {
                State = State == 2 ? 0 : State - 1;
                Dispatch(State);
                if (State == 3)
                    OnPause();
                if (State == 0)
                    OnDestroy();
            }
        }
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private bool _created;
        private View _content;
        private IDialogInterfaceOnCancelListener _cancelListener;
        private IDialogInterfaceOnDismissListener _dismissListener;

        public Dialog(Context context)
        {
            Context = context;
            Root = new LinearLayout(context);
        }

        public Context Context { get; }

        public bool IsShowing { get; private set; }

        internal bool Cancelable { get; private set; } = true;

        internal string Title { get; set; }

        /// <summary>
        /// The dialog's views: the message and the content view. The buttons are kept apart.
        /// </summary>
        internal LinearLayout Root { get; }

        internal System.Collections.Generic.Dictionary<int, Button> Buttons { get; } = new System.Collections.Generic.Dictionary<int, Button>();

        internal Action Dismissed { get; set; }

        internal void SetCancelable(bool flag) => Cancelable = flag;

        internal void SetContentView(View view)
        {
            if (_content != null)
                Root.RemoveView(_content);
            _content = view;
            Root.AddView(view);
        }

        internal void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => _cancelListener = listener;

        internal void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => _dismissListener = listener;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual void Show()
        {
            if (!_created)
            {
                _created = true;
                OnCreate(null);
            }
            if (IsShowing)
                return;
            IsShowing = true;
            Device.Current.Show(this, Context);
        }

        public virtual void Dismiss()
        {
            if (!IsShowing)
                return;
            IsShowing = false;
            Device.Current.Hide(this);
            _dismissListener?.OnDismiss(this);
            Dismissed?.Invoke();
        }

        public virtual void Cancel()
        {
            if (!IsShowing)
                return;
            _cancelListener?.OnCancel(this);
            Dismiss();
        }

        /// <summary>
        /// A button that runs onClick and then dismisses the dialog, unless the app replaces its Click.
        /// </summary>
        internal Button AddButton(int which, string text, Action onClick)
        {
            var button = new Button(Context) { Text = text };
            button.DefaultClick = () =>
            {
                onClick?.Invoke();
                Dismiss();
            };
            return Buttons[which] = button;
        }
    }

    public class DatePickerDialog : Dialog
    {
        private readonly IOnDateSetListener _listener;

        /// <summary>
        /// Months count from 0, as on Android.
        /// </summary>
        public DatePickerDialog(Context context, int themeResId, IOnDateSetListener listener, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            // themeResId is ignored in this stub, while Android applies that theme to the dialog.
            _listener = listener;
            DatePicker = new DatePicker(context) { DateTime = new DateTime(year, monthOfYear + 1, dayOfMonth) };
            SetContentView(DatePicker);
            AddButton((int)DialogButtonType.Positive, ResourceFiles.String(Resource.String.Ok), () => _listener?.OnDateSet(DatePicker, DatePicker.DateTime.Year, DatePicker.DateTime.Month - 1, DatePicker.DateTime.Day));
            AddButton((int)DialogButtonType.Negative, ResourceFiles.String(Resource.String.No), Cancel);
        }

        public DatePicker DatePicker { get; }

        public interface IOnDateSetListener
        {
            void OnDateSet(DatePicker view, int year, int month, int dayOfMonth);
        }
    }

    public class SearchableInfo : Java.Lang.Object
    {
    }

    public class SearchManager : Java.Lang.Object
    {
        /// <summary>
        /// No activity declares searchable metadata on the device.
        /// </summary>
        public SearchableInfo GetSearchableInfo(ComponentName componentName) => null;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public bool MainLauncher { get; set; }

        public SoftInput WindowSoftInputMode { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }
}
