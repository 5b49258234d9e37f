// Stand-in for the phone: runs the app's Application and activities on the one UI thread and acts on the screen the way a user does.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text.Method;
using Android.Views;
using Android.Widget;

namespace AndroidStub
{
    /// <summary>
    /// The device: its actions take resource id names, run on the UI thread and return once the
    /// app is idle again (no UI work queued, no async void method of the UI thread pending, no
    /// thread-pool work running, no timer started since the action pending for up to 1 s).
    /// </summary>
    public class Device
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);

        /// <summary>
        /// How long Wait lets timers started since the last action run (Task.Delay, debounces).
        /// </summary>
        private static readonly TimeSpan TimerWait = TimeSpan.FromSeconds(1);

        private readonly List<Activity> _stack = new List<Activity>();
        private readonly List<(object Window, Activity Owner)> _windows = new List<(object, Activity)>();
        private readonly List<string> _messages = new List<string>();
        private readonly int _otherBusyWorkers;
        private int _shownMessages;
        private long _timers;
        private readonly List<(BroadcastReceiver Receiver, Context Context, string Action)> _receivers = new List<(BroadcastReceiver, Context, string)>();
        private Exception _crash;

        internal static Device Current { get; private set; }

        /// <summary>
        /// Creates the app's Application (pt-BR culture, as the phone) and runs its OnCreate.
        /// </summary>
        public Device(Type applicationType)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("pt-BR");
            _otherBusyWorkers = Enumerable.Range(0, 3).Select(x => BusyWorkers()).Min() - (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0);
            Current = this;
            _timers = Timer.ActiveCount;
            Looper.Main.Error = Crash;
            Act(() =>
            {
                var ctor = applicationType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(IntPtr), typeof(JniHandleOwnership) }, null);
                var app = (Application)(ctor != null ? ctor.Invoke(new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }) : Activator.CreateInstance(applicationType, true));
                Application.Context = app;
                app.OnCreate();
            });
        }

        public Activity Top
        {
            get
            {
                lock (_stack)
                    return _stack.LastOrDefault();
            }
        }

        /// <summary>
        /// Every Snackbar and Toast text shown, one a line.
        /// </summary>
        public string Messages
        {
            get
            {
                lock (_messages)
                    return string.Join("\n", _messages);
            }
        }

        internal bool Connected { get; private set; } = true;

        /// <summary>
        /// A new random value of 16 hex digits is made for each Device, while on Android the value
        /// stays the same across launches of the app.
        /// </summary>
        internal string AndroidId { get; } = Guid.NewGuid().ToString("N").Substring(0, 16);

        /// <summary>
        /// Starts the activity marked [Activity(MainLauncher = true)].
        /// </summary>
        public void Launch()
        {
            // The launcher is found by reflection over the loaded assemblies that reference this
            // stub's assembly, not from a manifest as on Android. The first type found with
            // MainLauncher wins.
            var launcher = AppDomain.CurrentDomain.GetAssemblies()
                .Where(x => !x.IsDynamic && x.GetReferencedAssemblies().Any(r => r.Name == typeof(Activity).Assembly.GetName().Name))
                .SelectMany(x => x.GetTypes())
                .FirstOrDefault(x => x.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("No activity has [Activity(MainLauncher = true)]");
            Start(new Intent(Application.Context, launcher));
        }

        public void Start(Intent intent) => Act(() => StartActivity(intent, null, null, -1));

        public void Start<TActivity>(Action<Intent> extras = null) where TActivity : Activity
        {
            var intent = new Intent(Application.Context, typeof(TActivity));
            extras?.Invoke(intent);
            Start(intent);
        }

        public T Find<T>(string id) where T : View => Read(() =>
        {
            var activity = Top;
            if (activity == null)
                return null;
            var rid = IdOf(id);
            var view = WindowsOf(activity).OfType<Dialog>().Reverse().Select(x => Shown(x.Root, id)).FirstOrDefault(x => x != null)
                ?? Shown(activity.Content, id) ?? ActionView(activity, rid) ?? activity.FindViewById(rid);
            return (T)view;
        });

        public void Tap(string id) => Act(() =>
        {
            var view = Touchable(id);
            if (!view.Enabled)
                throw new InvalidOperationException($"'{id}' is disabled");
            view.PerformClick();
        });

        public void Type(string id, string text) => Act(() =>
        {
            var view = Touchable(id);
            if (!view.Enabled || !view.Focusable)
                throw new InvalidOperationException($"'{id}' does not take typing");
            view.RequestFocus();
            if (view is Android.Widget.SearchView search)
                search.SetQuery(text, false);
            else if (view is EditText edit)
            {
                // Typing clears the field's error, as Android's key events do.
                edit.Error = null;
                edit.Text = text;
            }
            else
                throw new InvalidOperationException($"'{id}' is not a text field");
        });

        public void Pick(string id, int n) => Act(() =>
        {
            var spinner = Touchable(id) as Spinner ?? throw new InvalidOperationException($"'{id}' is not a spinner");
            if (!spinner.Enabled)
                throw new InvalidOperationException($"'{id}' is disabled");
            if (n < 0 || n >= spinner.Count)
                throw new ArgumentOutOfRangeException(nameof(n), $"'{id}' has {spinner.Count} rows");
            spinner.SetSelection(n);
        });

        public void Item(string id, int n) => Act(() => Row(id, n, false));

        public void Long(string id, int n) => Act(() => Row(id, n, true));

        /// <summary>
        /// Chooses an options menu item ("home" is the up arrow); an item with an action view
        /// (search) opens it, and its view then takes typing under the item's id.
        /// </summary>
        public void Menu(string id) => Act(() =>
        {
            var activity = ActivityWindow();
            var itemId = IdOf(id);
            var mode = activity.ActionMode;
            if (mode?.Menu.FindItem(itemId) is IMenuItem modeItem)
            {
                mode.Callback.OnActionItemClicked(mode, modeItem);
                return;
            }
            var item = itemId == Android.Resource.Id.Home ? new MenuItem(itemId) : (MenuItem)activity.OptionsMenu.FindItem(itemId);
            if (item == null || !item.IsVisible)
                throw new InvalidOperationException($"No menu item '{id}'");
            if (item.ActionView == null)
                activity.SelectMenuItem(item);
        });

        /// <summary>
        /// Opens the navigation drawer and chooses the item.
        /// </summary>
        public void Nav(string id) => Act(() =>
        {
            var activity = ActivityWindow();
            var navigation = All(activity.Content).OfType<NavigationView>().FirstOrDefault() ?? throw new InvalidOperationException("No navigation drawer on screen");
            var item = navigation.Menu.FindItem(IdOf(id)) ?? throw new InvalidOperationException($"No drawer item '{id}'");
            All(activity.Content).OfType<DrawerLayout>().FirstOrDefault()?.OpenDrawer();
            navigation.Select(item);
        });

        public void Button(string which) => Act(() =>
        {
            var key = which == "positive" ? -1 : which == "negative" ? -2 : which == "neutral" ? -3 : throw new ArgumentException("positive, negative or neutral", nameof(which));
            var dialog = WindowsOf(RequireTop()).OfType<Dialog>().LastOrDefault() ?? throw new InvalidOperationException("No dialog open");
            if (!dialog.Buttons.TryGetValue(key, out var button) || button.Visibility != ViewStates.Visible)
                throw new InvalidOperationException($"The dialog has no {which} button");
            if (!button.Enabled)
                throw new InvalidOperationException($"The {which} button is disabled");
            button.PerformClick();
        });

        /// <summary>
        /// Sets the open date picker to the date (dd/MM/yyyy) and confirms it.
        /// </summary>
        public void Date(string date) => Act(() =>
        {
            var picker = WindowsOf(RequireTop()).OfType<Dialog>().LastOrDefault() as DatePickerDialog ?? throw new InvalidOperationException("No date picker open");
            picker.DatePicker.DateTime = DateTime.ParseExact(date, "dd/MM/yyyy", CultureInfo.InvariantCulture);
            picker.Buttons[(int)DialogButtonType.Positive].PerformClick();
        });

        /// <summary>
        /// Turns the phone's network on or off and sends the connectivity broadcast.
        /// </summary>
        public void Network(bool on) => Act(() =>
        {
            // Each matching receiver gets the broadcast at once, inside this action, with a fresh
            // Intent of the action, whereas Android queues broadcasts for later delivery.
            Connected = on;
            foreach (var registered in _receivers.Where(x => x.Action == Android.Net.ConnectivityManager.ConnectivityAction).ToList())
                registered.Receiver.OnReceive(registered.Context, new Intent(registered.Action));
        });

        public void Back() => Act(() =>
        {
            var activity = RequireTop();
            var window = WindowsOf(activity).LastOrDefault();
            if (window is Dialog dialog)
            {
                if (dialog.Cancelable)
                    dialog.Cancel();
                return;
            }
            if (window is ListPopupWindow popup)
            {
                popup.Dismiss();
                return;
            }
            if (activity.ActionMode != null)
            {
                activity.ActionMode.Finish();
                return;
            }
            var drawer = All(activity.Content).OfType<DrawerLayout>().FirstOrDefault(x => x.IsOpen);
            if (drawer != null)
                drawer.CloseDrawers();
            else
                activity.OnBackPressed();
        });

        /// <summary>
        /// Runs the UI work until the app is idle; rethrows a crash of the UI thread.
        /// </summary>
        public void Wait()
        {
            if (Looper.Main.IsCurrent)
                throw new InvalidOperationException("Wait() cannot run on the UI thread");
            var clock = Stopwatch.StartNew();
            var quiet = 0;
            while (quiet < 8)
            {
                Thread.Sleep(quiet == 0 ? 1 : 10);
                var idle = !Looper.Main.Pending && ThreadPool.PendingWorkItemCount == 0
                    && BusyWorkers() <= _otherBusyWorkers + (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0)
                    && (Timer.ActiveCount <= _timers || clock.Elapsed > TimerWait);
                quiet = idle ? quiet + 1 : 0;
                if (clock.Elapsed > Timeout)
                    throw new TimeoutException($"The app was still busy after {Timeout.TotalSeconds} s");
            }
            _timers = Timer.ActiveCount;
            ThrowCrash();
        }

        /// <summary>
        /// The top activity's views on screen (id name, type, text, state), its menu, the open
        /// dialogs and popups, and the Snackbar/Toast texts shown since the last call.
        /// </summary>
        public string Screen() => Read(() =>
        {
            var sb = new StringBuilder();
            var activity = Top;
            if (activity == null)
            {
                sb.AppendLine("(no activity)");
            }
            else
            {
                var title = (activity as AppCompatActivity)?.SupportActionBar?.Title ?? activity.Title;
                var blocked = (activity.Window.Flags & WindowManagerFlags.NotTouchable) != 0;
                sb.AppendLine($"== {activity.GetType().Name}{(title != null ? $" \"{title}\"" : "")}{(blocked ? " (not touchable)" : "")}");
                var menu = (Menu)activity.OptionsMenu;
                if (menu.Items.Any(x => x.IsVisible))
                    sb.AppendLine("menu: " + string.Join(" | ", menu.Items.Where(x => x.IsVisible).Select(x => $"{ResourceFiles.Name(x.ItemId)} \"{x.Title}\"")));
                if (activity.ActionMode is ActionMode mode)
                    sb.AppendLine($"action mode \"{mode.Title}\": " + string.Join(" | ", ((Menu)mode.Menu).Items.Select(x => $"{ResourceFiles.Name(x.ItemId)} \"{x.Title}\"")));
                foreach (var view in activity.Content.Children)
                    Print(sb, view, 1, null);
                foreach (var window in WindowsOf(activity))
                {
                    if (window is Dialog dialog)
                    {
                        var date = dialog is DatePickerDialog picker ? $" date {picker.DatePicker.DateTime:dd/MM/yyyy}" : "";
                        sb.AppendLine($"-- dialog{(dialog.Title != null ? $" \"{dialog.Title}\"" : "")}{date}");
                        Print(sb, dialog.Root, 1, null);
                        foreach (var button in dialog.Buttons.OrderByDescending(x => x.Key).Where(x => x.Value.Visibility == ViewStates.Visible))
                            sb.AppendLine($"  [{(button.Key == -1 ? "positive" : button.Key == -2 ? "negative" : "neutral")}] \"{button.Value.Text}\"{(button.Value.Enabled ? "" : " disabled")}");
                    }
                    else if (window is ListPopupWindow popup)
                    {
                        sb.AppendLine($"-- popup under {ResourceFiles.Name(popup.AnchorView?.Id ?? 0)}");
                        for (var i = 0; i < (popup.Adapter?.Count ?? 0); i++)
                            sb.AppendLine($"  [{i}] {popup.Adapter.GetItem(i)}");
                    }
                }
            }
            lock (_messages)
            {
                foreach (var message in _messages.Skip(_shownMessages))
                    sb.AppendLine("-- " + message);
                _shownMessages = _messages.Count;
            }
            return sb.ToString();
        });

        internal void Message(string text)
        {
            lock (_messages)
                _messages.Add(text);
        }

        /// <summary>
        /// Starts an activity from an intent on the UI loop, as Android does. An intent for no
        /// activity of the app (a share) is only noted.
        /// </summary>
        internal void StartActivity(Intent intent, Activity caller, Fragment fragment, int requestCode)
        {
            if (intent.ActivityType == null)
            {
                Message("Intent: " + intent);
                return;
            }
            Looper.Main.Post(() =>
            {
                var previous = Top;
                var activity = (Activity)Activator.CreateInstance(intent.ActivityType, true);
                activity.Intent = intent;
                activity.Caller = caller;
                activity.CallerFragment = fragment;
                activity.RequestCode = requestCode;
                activity.Title = intent.ActivityType.GetCustomAttribute<ActivityAttribute>()?.Label;
                previous?.MoveTo(3);
                lock (_stack)
                    _stack.Add(activity);
                // If creating or resuming throws, the new activity is removed, the one below
                // resumes and the exception goes on to the loop. On Android, an uncaught exception
                // ends the app's process instead.
                try
                {
                    activity.MoveTo(4);
                }
                catch
                {
                    Remove(activity);
                    previous?.MoveTo(4);
                    throw;
                }
                previous?.MoveTo(2);
            });
        }

        /// <summary>
        /// Ends a finishing activity: its result goes to the activity or fragment that asked for
        /// it, and the activity below comes back.
        /// </summary>
        internal void Destroy(Activity activity)
        {
            bool wasTop;
            lock (_stack)
            {
                if (!_stack.Contains(activity))
                    return;
                wasTop = _stack.LastOrDefault() == activity;
            }
            activity.MoveTo(3);
            Remove(activity);
            if (activity.RequestCode >= 0 && activity.Caller?.State > 0)
            {
                if (activity.CallerFragment != null)
                {
                    if (activity.CallerFragment.IsAdded)
                        activity.CallerFragment.OnActivityResult(activity.RequestCode, (int)activity.ResultCode, activity.ResultData);
                }
                else
                {
                    activity.Caller.DeliverResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
                }
            }
            if (wasTop)
                Top?.MoveTo(4);
            activity.MoveTo(0);
        }

        /// <summary>
        /// The connectivity broadcast is sticky: a receiver registered for it gets the current
        /// state at once, on the UI loop, as Android does.
        /// </summary>
        internal Intent RegisterReceiver(BroadcastReceiver receiver, Context context, IntentFilter filter)
        {
            _receivers.Add((receiver, context, filter.Action));
            if (filter.Action != Android.Net.ConnectivityManager.ConnectivityAction)
                return null;
            var sticky = new Intent(filter.Action);
            Looper.Main.Post(() =>
            {
                if (_receivers.Any(x => x.Receiver == receiver))
                    receiver.OnReceive(context, sticky);
            });
            return sticky;
        }

        internal void UnregisterReceiver(BroadcastReceiver receiver) => _receivers.RemoveAll(x => x.Receiver == receiver);

        internal void Show(object window, Context context)
        {
            lock (_windows)
                _windows.Add((window, context as Activity ?? Top));
        }

        internal void Hide(object window)
        {
            lock (_windows)
                _windows.RemoveAll(x => x.Window == window);
        }

        private void Remove(Activity activity)
        {
            lock (_stack)
                _stack.Remove(activity);
            lock (_windows)
                _windows.RemoveAll(x => x.Owner == activity);
        }

        private void Crash(Exception e)
        {
            lock (_messages)
            {
                _crash ??= e;
                _messages.Add($"Crash: {e.GetType().Name}: {e.Message}");
            }
        }

        private void ThrowCrash()
        {
            Exception crash;
            lock (_messages)
            {
                crash = _crash;
                _crash = null;
            }
            if (crash != null)
                throw new InvalidOperationException("The app crashed: " + crash.Message, crash);
        }

        private void Act(Action action)
        {
            ThrowCrash();
            _timers = Math.Min(_timers, Timer.ActiveCount);
            try
            {
                Looper.Main.Invoke(action);
            }
            finally
            {
                Wait();
            }
        }

        private T Read<T>(Func<T> read)
        {
            ThrowCrash();
            return Looper.Main.Invoke(read);
        }

        private static int BusyWorkers()
        {
            ThreadPool.GetMaxThreads(out var max, out _);
            ThreadPool.GetAvailableThreads(out var available, out _);
            return max - available;
        }

        private List<object> WindowsOf(Activity activity)
        {
            lock (_windows)
                return _windows.Where(x => x.Owner == activity).Select(x => x.Window).ToList();
        }

        private Activity RequireTop() => Top ?? throw new InvalidOperationException("No activity on screen");

        /// <summary>
        /// The top activity, when no dialog covers it and it takes touches.
        /// </summary>
        private Activity ActivityWindow()
        {
            var activity = RequireTop();
            if (WindowsOf(activity).OfType<Dialog>().Any())
                throw new InvalidOperationException("A dialog is open");
            if ((activity.Window.Flags & WindowManagerFlags.NotTouchable) != 0)
                throw new InvalidOperationException("The screen takes no touches now (NotTouchable)");
            return activity;
        }

        private static int IdOf(string name)
        {
            var id = name == "home" ? Android.Resource.Id.Home : ResourceFiles.Id("id", name.Split('#')[0]);
            return id != 0 ? id : -1;
        }

        /// <summary>
        /// "ID#N" names the N-th (from 0) view on screen with that id, as in a form's repeated fields;
        /// a view made in code without an id is named by its class (e.g. "EditText").
        /// </summary>
        private static int Nth(string name) => name.Contains('#') ? int.Parse(name.Split('#')[1]) : 0;

        /// <summary>
        /// A view the user can reach: in the topmost dialog when one is open, otherwise on the activity.
        /// </summary>
        private View Touchable(string name)
        {
            var activity = RequireTop();
            var id = IdOf(name);
            var dialog = WindowsOf(activity).OfType<Dialog>().LastOrDefault();
            if (dialog != null)
                return Shown(dialog.Root, name) ?? throw new InvalidOperationException($"No view '{name}' in the open dialog");
            activity = ActivityWindow();
            return Shown(activity.Content, name) ?? ActionView(activity, id) ?? throw new InvalidOperationException($"No view '{name}' on screen");
        }

        private void Row(string id, int n, bool longPress)
        {
            var view = Touchable(id);
            var popup = WindowsOf(Top).OfType<ListPopupWindow>().LastOrDefault(x => x.AnchorView == view);
            var count = popup != null ? popup.Adapter?.Count ?? 0 : view is AdapterView a ? a.Count : view is TabLayout t ? t.Tabs.Count
                : view is ViewGroup g ? g.ChildCount : 0;
            if (n < 0 || n >= count)
                throw new ArgumentOutOfRangeException(nameof(n), $"'{id}' has {count} rows");
            switch (popup ?? (object)view)
            {
                case ListPopupWindow p:
                    p.PerformItemClick(n);
                    break;
                case Spinner spinner:
                    spinner.SetSelection(n);
                    break;
                case AdapterView list when !longPress:
                    list.PerformItemClick(n);
                    break;
                case RecyclerView recycler:
                    if (longPress)
                        recycler.GetChildAt(n).PerformLongClick();
                    else
                        recycler.GetChildAt(n).PerformClick();
                    break;
                case TabLayout tabs:
                    tabs.Select(n);
                    break;
                case ViewPager pager:
                    pager.CurrentItem = n;
                    break;
                default:
                    throw new InvalidOperationException($"'{id}' has no rows to {(longPress ? "long-press" : "tap")}");
            }
        }

        private static View ActionView(Activity activity, int id) => activity.OptionsMenu.FindItem(id)?.ActionView;

        private static View Shown(View view, string name) => AllShown(view, IdOf(name), name.Split('#')[0]).ElementAtOrDefault(Nth(name));

        private static IEnumerable<View> AllShown(View view, int id, string type)
        {
            if (view.Visibility != ViewStates.Visible)
                yield break;
            if (view.Id == id && (id != -1 || view.GetType().Name == type))
                yield return view;
            if (view is ViewGroup group)
            {
                foreach (var child in group.Children.Where(group.Shows).ToList())
                    foreach (var found in AllShown(child, id, type))
                        yield return found;
            }
        }

        private static IEnumerable<View> All(View view)
        {
            yield return view;
            if (view is ViewGroup group)
                foreach (var child in group.Children.ToList())
                    foreach (var v in All(child))
                        yield return v;
        }

        private static void Print(StringBuilder sb, View view, int depth, string row)
        {
            if (view.Visibility != ViewStates.Visible)
                return;
            var line = Describe(view);
            if (row != null)
                line = row + " " + (line ?? view.GetType().Name);
            if (line != null)
            {
                sb.Append(' ', depth * 2).AppendLine(line);
                depth++;
            }
            if (view is ViewGroup group && !(view is Android.Widget.SearchView) && !(view is Spinner))
            {
                var rows = view is RecyclerView || view is ListView;
                for (var i = 0; i < group.ChildCount; i++)
                {
                    if (group.Shows(group.GetChildAt(i)))
                        Print(sb, group.GetChildAt(i), depth, rows ? $"[{i}]" : null);
                }
            }
        }

        /// <summary>
        /// One line for a view: id name, type, text and state; null for a layout with none of them.
        /// </summary>
        private static string Describe(View view)
        {
            var name = view.Id != -1 && ResourceFiles.Type(view.Id) == "id" ? ResourceFiles.Name(view.Id) : null;
            string text = null, hint = null;
            switch (view)
            {
                case Android.Widget.SearchView search:
                    text = search.Query;
                    hint = search.QueryHint;
                    break;
                case Spinner spinner:
                    text = spinner.SelectedItem?.ToString();
                    break;
                case TextView textView:
                    text = textView.TransformationMethod is PasswordTransformationMethod ? new string('*', textView.Text.Length) : textView.Text;
                    hint = textView.Hint;
                    break;
            }
            var state = new List<string>();
            if (string.IsNullOrEmpty(text) && hint != null)
                state.Add($"hint \"{hint}\"");
            if (!view.Enabled)
                state.Add("disabled");
            if (view is EditText && !view.Focusable)
                state.Add("read-only");
            if (view is TextView withError && withError.Error != null)
                state.Add($"error \"{withError.Error}\"");
            if (view is CompoundButton box)
                state.Add(box.Checked ? "checked" : "unchecked");
            if (view is ProgressBar progress && progress.Progress > 0)
                state.Add($"progress {progress.Progress}/{progress.Max}");
            if (view is AdapterView adapterView)
                state.Add($"{adapterView.Count} rows");
            if (view is RecyclerView recycler)
                state.Add($"{recycler.ChildCount} rows");
            if (view is TabLayout tabs)
                state.Add("tabs " + string.Join(" | ", tabs.Tabs.Select((x, i) => (i == tabs.Selected ? "*" : "") + x)));
            if (name == null && string.IsNullOrEmpty(text) && state.Count == 0)
                return null;
            return string.Join(" ", new[] { name, view.GetType().Name, string.IsNullOrEmpty(text) ? null : $"\"{text}\"" }.Concat(state).Where(x => x != null));
        }
    }
}
