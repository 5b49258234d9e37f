// Stand-in for Mono.Android's Android, Android.Content, Android.OS, Android.Net and Android.Provider types that the app calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.PM;
using Android.Views.InputMethods;
using AndroidStub;

namespace Android
{
    public static class Resource
    {
        public static class Layout
        {
            public const int SimpleListItem1 = 17367043;
            public const int SimpleSpinnerItem = 17367048;
            public const int SimpleSpinnerDropDownItem = 17367049;
        }

        public static class String
        {
            public const int No = 17039369;
            public const int Ok = 17039370;
        }

        public static class Id
        {
            public const int Text1 = 16908308;
            public const int Content = 16908290;
            public const int Home = 16908332;
        }
    }

    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string ConnectivityService = "connectivity";
        public const string SearchService = "search";

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual string PackageName => ResourceFiles.Manifest("package");

        public virtual PackageManager PackageManager => new PackageManager();

        public virtual Res.Resources Resources => new Res.Resources();

        public virtual ContentResolver ContentResolver => new ContentResolver();

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case InputMethodService:
                    return new InputMethodManager();
                case ConnectivityService:
                    return new Net.ConnectivityManager();
                case SearchService:
                    return new App.SearchManager();
                default:
                    return null;
            }
        }

        /// <summary>
        /// The device grants every permission.
        /// </summary>
        public virtual Permission CheckSelfPermission(string permission) => Permission.Granted;

        public virtual void StartActivity(Intent intent) => Device.Current.StartActivity(intent, null, null, -1);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => Device.Current.RegisterReceiver(receiver, this, filter);

        public void UnregisterReceiver(BroadcastReceiver receiver) => Device.Current.UnregisterReceiver(receiver);
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action)
        {
            Action = action;
        }

        internal string Action { get; }
    }

    public class ContentResolver : Java.Lang.Object
    {
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public string PackageName { get; }

        public string ClassName { get; }
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        ClearTop = 0x4000000,
        GrantReadUriPermission = 0x1
    }

    public class Intent : Java.Lang.Object, OS.IParcelable
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            // packageContext is ignored and only the activity type is kept, whereas Android builds
            // the target component from the context's package and the class.
            ActivityType = type;
        }

        internal Type ActivityType { get; }

        public string Action { get; set; }

        public ActivityFlags Flags { get; set; }

        internal string MimeType { get; private set; }

        public OS.Bundle Extras { get; } = new OS.Bundle();

        public Intent PutExtra(string name, int value) => Put(name, value);

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, OS.IParcelable value) => Put(name, value);

        private Intent Put(string name, object value)
        {
            Extras.Values[name] = value;
            return this;
        }

        public int GetIntExtra(string name, int defaultValue) => Extras.Values.TryGetValue(name, out var v) && v is int i ? i : defaultValue;

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent SetType(string type)
        {
            MimeType = type;
            return this;
        }

        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        /// <summary>
        /// The text differs from Android's Intent.toString form. Device writes it into Messages for
        /// an intent that starts none of the app's activities.
        /// </summary>
        public override string ToString()
        {
            var extras = string.Join(", ", Extras.Values.Select(x => x.Key + "=" + x.Value));
            return $"{Action ?? ActivityType?.Name} {MimeType} {{{extras}}}".Replace("  ", " ");
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public interface IDialogInterface
    {
        void Cancel();

        void Dismiss();
    }

    public interface IDialogInterfaceOnCancelListener
    {
        void OnCancel(IDialogInterface dialog);
    }

    public interface IDialogInterfaceOnDismissListener
    {
        void OnDismiss(IDialogInterface dialog);
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        KeyboardHidden = 32,
        Orientation = 128,
        ScreenSize = 1024
    }

    [Flags]
    public enum PackageInfoFlags
    {
        None = 0
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// Any package name gives this app's own manifest versionName, and the flags are ignored.
        /// Android throws NameNotFoundException for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo { VersionName = ResourceFiles.Manifest("versionName") };
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public string GetString(int id) => ResourceFiles.String(id);
    }

    public class ColorStateList : Java.Lang.Object
    {
    }
}

namespace Android.OS
{
    public interface IBinder
    {
    }

    internal sealed class Binder : Java.Lang.Object, IBinder
    {
    }

    public interface IParcelable
    {
    }

    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void PutString(string key, string value) => Values[key] = value;

        public string GetString(string key) => Values.TryGetValue(key, out var v) ? v as string : null;
    }

    public enum BuildVersionCodes
    {
        M = 23
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always reports API level 28, while Android reports the device's own level.
            /// </summary>
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)28;
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        /// <summary>
        /// The phone's shared storage is HOME/sdcard, created with its Download folder.
        /// </summary>
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                var path = System.IO.Path.Combine(System.Environment.GetEnvironmentVariable("HOME") ?? ".", "sdcard");
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(path, DirectoryDownloads));
                return new Java.IO.File(path);
            }
        }
    }
}

namespace Android.Net
{
    /// <summary>
    /// The phone's network, which the device turns off and on.
    /// </summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";

        /// <summary>
        /// Never null in this stub. It gives an object whose IsConnected follows Device.Connected,
        /// while Android gives null when no network is active.
        /// </summary>
        public NetworkInfo ActiveNetworkInfo => new NetworkInfo();
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => Device.Current.Connected;
    }

    public class Uri : Java.Lang.Object, OS.IParcelable
    {
        private readonly string _value;

        internal Uri(string value)
        {
            _value = value;
        }

        public override string ToString() => _value;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// Only android_id has a value here, the Device's random AndroidId. Every other name
            /// gives null, unlike Android, which returns the stored setting.
            /// </summary>
            public static string GetString(Content.ContentResolver resolver, string name) => name == AndroidId ? Device.Current.AndroidId : null;
        }
    }
}
