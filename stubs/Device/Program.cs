// Stand-in for the phone: starts the app on the Android stand-in, then reads one command a line from standard input and acts on the screen.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace AndroidStub
{
    public static class Program
    {
        private const string Usage = "IDs: resource id names, ID#N for the N-th on screen, a class name (EditText) for a view without id; commands: screen, tap ID, type ID TEXT, pick ID N, item ID N, long ID N, menu ID, nav ID, button positive|negative|neutral, date DD/MM/YYYY, network on|off, back, wait, quit";

        /// <summary>
        /// The argument is the phone's data folder: HOME, so the database (HOME/Documents) and the
        /// shared storage (HOME/sdcard) live there.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: dotnet run --project stubs/Device -- DATA_DIR < commands.txt");
                Console.Error.WriteLine(Usage);
                return 2;
            }
            var home = Path.GetFullPath(args[0]);
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);

            var app = Assembly.Load("JalleTro.Droid").GetTypes().FirstOrDefault(x => x.IsSubclassOf(typeof(Android.App.Application)) && !x.IsAbstract)
                ?? typeof(Android.App.Application);
            var device = new Device(app);
            Run(() => device.Launch());

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#"))
                    continue;
                Console.WriteLine("> " + line.Trim());
                string Arg(int i) => words.Length > i ? words[i] : throw new ArgumentException(Usage);
                switch (words[0])
                {
                    case "quit":
                        return 0;
                    case "screen":
                        Run(() => Console.Write(device.Screen()));
                        break;
                    case "tap":
                        Run(() => device.Tap(Arg(1)));
                        break;
                    case "type":
                        Run(() => device.Type(Arg(1), words.Length > 2 ? words[2] : ""));
                        break;
                    case "pick":
                        Run(() => device.Pick(Arg(1), int.Parse(Arg(2))));
                        break;
                    case "item":
                        Run(() => device.Item(Arg(1), int.Parse(Arg(2))));
                        break;
                    case "long":
                        Run(() => device.Long(Arg(1), int.Parse(Arg(2))));
                        break;
                    case "menu":
                        Run(() => device.Menu(Arg(1)));
                        break;
                    case "nav":
                        Run(() => device.Nav(Arg(1)));
                        break;
                    case "button":
                        Run(() => device.Button(Arg(1)));
                        break;
                    case "date":
                        Run(() => device.Date(Arg(1)));
                        break;
                    case "network":
                        Run(() => device.Network(Arg(1) == "on" || (Arg(1) == "off" ? false : throw new ArgumentException(Usage))));
                        break;
                    case "back":
                        Run(() => device.Back());
                        break;
                    case "wait":
                        Run(() => device.Wait());
                        break;
                    default:
                        Console.WriteLine("error: " + Usage);
                        break;
                }
            }
            return 0;
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                var message = e.Message;
                for (var inner = e.InnerException; inner != null; inner = inner.InnerException)
                    message += $" ({inner.GetType().Name}: {inner.Message})";
                Console.WriteLine("error: " + message);
            }
        }
    }
}
