// Stand-in for Xamarin.Android's runtime: the Java.Lang/Java.IO wrappers, Android.Runtime, the resource files and the UI thread that the device runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Xml.Linq;

namespace Java.Lang
{
    public interface ICharSequence
    {
    }

    public class Object : Android.Runtime.IJavaObject
    {
        /// <summary>
        /// Handle is always IntPtr.Zero in this stub, unlike Xamarin.Android, where a live object's
        /// Handle is its JNI reference to the Java peer.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;

        internal virtual object Value => this;

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Does nothing in this stub, whereas in Xamarin.Android disposing releases the object's
        /// reference to its Java peer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Wraps the value in a JavaObject in this stub, where Xamarin.Android creates a
        /// Java.Lang.Integer; the long and bool conversions below likewise give a JavaObject
        /// instead of a Java.Lang.Long or Java.Lang.Boolean.
        /// </summary>
        public static implicit operator Object(int value) => new Android.Runtime.JavaObject(value);

        public static implicit operator Object(long value) => new Android.Runtime.JavaObject(value);

        public static implicit operator Object(bool value) => new Android.Runtime.JavaObject(value);

        public static implicit operator Object(string value) => value == null ? null : new String(value);

        public static explicit operator int(Object value) => Convert.ToInt32(value.Value);

        public static explicit operator long(Object value) => Convert.ToInt64(value.Value);

        public static explicit operator bool(Object value) => Convert.ToBoolean(value.Value);

        public static explicit operator string(Object value) => value?.ToString();
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value ?? "";
        }

        internal override object Value => _value;

        public override string ToString() => _value;
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public override string ToString() => Path;
    }
}

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    /// <summary>
    /// Wraps a .NET object handed to Java code, as ArrayAdapter does with its items.
    /// </summary>
    public sealed class JavaObject : Java.Lang.Object
    {
        public JavaObject(object instance)
        {
            Instance = instance;
        }

        public object Instance { get; }

        internal override object Value => Instance;

        public override string ToString() => Instance?.ToString();
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace AndroidStub
{
    /// <summary>
    /// The one UI thread: a queue of (possibly delayed) work, and the SynchronizationContext that
    /// brings await continuations back to it.
    /// </summary>
    public sealed class Looper : SynchronizationContext
    {
        public static readonly Looper Main = new Looper();

        private readonly object _gate = new object();
        private readonly List<(long Due, long Seq, Action Work)> _queue = new List<(long, long, Action)>();
        private readonly Thread _thread;
        private long _seq;
        private bool _busy;
        private int _operations;

        internal Action<Exception> Error;

        private Looper()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == _thread;

        /// <summary>
        /// True while work is queued or running, or an async void method started here has not ended.
        /// </summary>
        internal bool Pending
        {
            get
            {
                lock (_gate)
                    return _busy || _queue.Count > 0 || Volatile.Read(ref _operations) > 0;
            }
        }

        public void Post(Action work, long delayMillis = 0)
        {
            lock (_gate)
            {
                _queue.Add((System.Environment.TickCount64 + Math.Max(0, delayMillis), _seq++, work));
                Monitor.PulseAll(_gate);
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted() => Interlocked.Increment(ref _operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

        /// <summary>
        /// Runs the work on the UI thread, waits for it and rethrows what it threw.
        /// </summary>
        public T Invoke<T>(Func<T> work)
        {
            if (IsCurrent)
                return work();

            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        result = work();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        public void Invoke(Action work) => Invoke<object>(() => { work(); return null; });

        private void Loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action work;
                lock (_gate)
                {
                    _busy = false;
                    while (true)
                    {
                        if (_queue.Count == 0)
                        {
                            Monitor.Wait(_gate);
                            continue;
                        }
                        var next = _queue.OrderBy(x => x.Due).ThenBy(x => x.Seq).First();
                        var wait = next.Due - System.Environment.TickCount64;
                        if (wait > 0)
                        {
                            Monitor.Wait(_gate, (int)Math.Min(wait, int.MaxValue));
                            continue;
                        }
                        _queue.Remove(next);
                        work = next.Work;
                        _busy = true;
                        break;
                    }
                }
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    // An exception thrown by queued work goes to Error, or is dropped when Error
                    // is null, and the loop goes on to the next item; on Android an uncaught
                    // exception on the main thread ends the app.
                    Error?.Invoke(e);
                }
            }
        }
    }

    /// <summary>
    /// The app's compiled resources as the build copies them under Resources/: R.txt, the XML
    /// files and the manifest, plus the few framework resources the app names.
    /// </summary>
    internal static class ResourceFiles
    {
        private static readonly object Gate = new object();
        private static Dictionary<int, (string Type, string Name)> _names;
        private static Dictionary<string, int> _ids;
        private static Dictionary<string, string> _strings;
        private static Dictionary<string, string> _colors;
        private static XElement _manifest;

        internal static string Dir => Path.Combine(AppContext.BaseDirectory, "Resources");

        private static void Load()
        {
            lock (Gate)
            {
                if (_names != null)
                    return;

                var names = new Dictionary<int, (string, string)>
                {
                    [Android.Resource.Layout.SimpleListItem1] = ("layout", "simple_list_item_1"),
                    [Android.Resource.Layout.SimpleSpinnerItem] = ("layout", "simple_spinner_item"),
                    [Android.Resource.Layout.SimpleSpinnerDropDownItem] = ("layout", "simple_spinner_dropdown_item"),
                    [Android.Resource.String.Ok] = ("string", "android:ok"),
                    [Android.Resource.String.No] = ("string", "android:no"),
                    [Android.Resource.Id.Home] = ("id", "home"),
                    [Android.Resource.Id.Text1] = ("id", "android:text1"),
                    [Android.Resource.Id.Content] = ("id", "android:content")
                };
                var rtxt = Path.Combine(Dir, "R.txt");
                if (File.Exists(rtxt))
                {
                    foreach (var line in File.ReadAllLines(rtxt))
                    {
                        var p = line.Split(' ');
                        if (p.Length == 4 && p[0] == "int")
                            names[Convert.ToInt32(p[3], 16)] = (p[1], p[2]);
                    }
                }
                _ids = names.GroupBy(x => x.Value.Item1 + "/" + x.Value.Item2).ToDictionary(x => x.Key, x => x.First().Key);

                // These framework strings get fixed text here whatever the locale, whereas Android
                // gives them in the device's language.
                _strings = new Dictionary<string, string> { ["android:ok"] = "OK", ["android:no"] = "Cancelar" };
                _colors = new Dictionary<string, string>();
                var values = Path.Combine(Dir, "values");
                if (Directory.Exists(values))
                {
                    foreach (var file in Directory.GetFiles(values, "*.xml"))
                    {
                        foreach (var e in XDocument.Load(file).Root.Elements())
                        {
                            var name = (string)e.Attribute("name");
                            if (e.Name.LocalName == "string")
                                _strings[name] = e.Value.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");
                            else if (e.Name.LocalName == "color")
                                _colors[name] = e.Value.Trim();
                        }
                    }
                }
                var manifest = Path.Combine(Dir, "AndroidManifest.xml");
                _manifest = File.Exists(manifest) ? XDocument.Load(manifest).Root : new XElement("manifest");
                _names = names;
            }
        }

        internal static string Name(int id)
        {
            Load();
            return _names.TryGetValue(id, out var n) ? n.Name : null;
        }

        internal static string Type(int id)
        {
            Load();
            return _names.TryGetValue(id, out var n) ? n.Type : null;
        }

        /// <summary>
        /// The id of a resource name, matched exactly first and then ignoring case; 0 when unknown.
        /// </summary>
        internal static int Id(string type, string name)
        {
            Load();
            if (_ids.TryGetValue(type + "/" + name, out var id))
                return id;
            return _ids.FirstOrDefault(x => string.Equals(x.Key, type + "/" + name, StringComparison.OrdinalIgnoreCase)).Value;
        }

        internal static string String(int id)
        {
            Load();
            if (Type(id) == "string" && _strings.TryGetValue(Name(id), out var s))
                return s;
            throw new InvalidOperationException($"String resource 0x{id:x8} not found");
        }

        internal static int Color(int id)
        {
            Load();
            if (Type(id) != "color" || !_colors.TryGetValue(Name(id), out var value))
                throw new InvalidOperationException($"Color resource 0x{id:x8} not found");
            if (value.StartsWith("@color/"))
                return Color(Id("color", value.Substring(7)));
            var hex = value.TrimStart('#');
            return (int)Convert.ToUInt32(hex.Length == 6 ? "ff" + hex : hex, 16);
        }

        /// <summary>
        /// The XML file of a layout, menu or other file resource.
        /// </summary>
        internal static XElement Xml(int id)
        {
            var type = Type(id) ?? throw new InvalidOperationException($"Resource 0x{id:x8} not found");
            var path = Path.Combine(Dir, type, Name(id) + ".xml");
            if (!File.Exists(path))
                throw new InvalidOperationException($"Resource file {type}/{Name(id)}.xml not found");
            return XDocument.Load(path).Root;
        }

        /// <summary>
        /// An attribute value with a string reference resolved: "@string/x" gives the text.
        /// </summary>
        internal static string Text(string value)
        {
            if (value == null || !value.StartsWith("@"))
                return value;
            var name = value.Substring(value.IndexOf('/') + 1);
            if (value.StartsWith("@android:string/"))
                name = "android:" + name;
            return String(Id("string", name));
        }

        /// <summary>
        /// The id an attribute value names, such as "@+id/x", "@id/x", "@layout/x" or "@android:id/text1".
        /// </summary>
        internal static int Ref(string value)
        {
            if (value == null || !value.StartsWith("@"))
                return 0;
            var slash = value.IndexOf('/');
            var type = value.Substring(1, slash - 1).TrimStart('+');
            var name = value.Substring(slash + 1);
            if (type.StartsWith("android:"))
            {
                type = type.Substring(8);
                name = name == "home" ? name : "android:" + name;
            }
            return Id(type, name);
        }

        internal static string Manifest(string attribute)
        {
            Load();
            var a = _manifest.Attributes().FirstOrDefault(x => x.Name.LocalName == attribute);
            return a?.Value;
        }
    }
}
