// Stand-in for an Android device; no Android runs on this machine. It launches the MainLauncher activity of the app's
// assembly and runs the activity lifecycle on a main-thread loop that it drains after each start or user action, inflates
// the app's layout and menu files, keeps the app's files in a data folder of its own, holds the state that the app reads
// (online, GPS, network provider, granted permissions) and prints what the screen shows.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.Views;
using Android.Widget;

namespace Android
{
    public static class Device
    {
        public static bool Online = true, GpsOn = true, NetworkProvider = true;
        public static readonly HashSet<string> Granted = new() { Manifest.Permission.AccessFineLocation, Manifest.Permission.AccessCoarseLocation };
        public static TextWriter Out = Console.Out;
        public static readonly List<Activity> Activities = new();
        internal static readonly List<ILocationListener> Listeners = new();
        internal static AlertDialog Dialog;
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        static readonly MainLoop loop = new();
        static Assembly app;

        // The app's files live in DATA; MyDocuments is DATA/Documents.
        public static void Use(string dataFolder)
        {
            Directory.CreateDirectory(Path.Combine(dataFolder, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Path.GetFullPath(dataFolder));
        }

        public static void Launch(Assembly appAssembly)
        {
            app = appAssembly;
            Activities.Clear();
            Listeners.Clear();
            Dialog = null;
            Step(() => Start(app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)));
        }

        // One user action: tap ID, select ID N, menu ID, dialog BUTTON, fix LAT LON, gps on|off.
        public static void Do(string line)
        {
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Print("> " + line);
            Step(() =>
            {
                switch (w[0])
                {
                    case "tap": Shown(w[1]).PerformClick(); break;
                    case "select": ((Spinner)Shown(w[1])).Select(int.Parse(w[2])); break;
                    case "menu": Top.OnOptionsItemSelected(Top.Menu.Single(i => i.ItemId == Id(w[1]))); break;
                    case "dialog":
                        var dialog = Dialog;
                        Dialog = null;
                        dialog.Buttons[w[1]](dialog, new DialogClickEventArgs());
                        break;
                    case "fix":
                        var fix = new Location { Latitude = double.Parse(w[1], CultureInfo.InvariantCulture), Longitude = double.Parse(w[2], CultureInfo.InvariantCulture) };
                        Print($"location fix to {Listeners.Count} listener(s)");
                        foreach (var listener in Listeners.ToList()) listener.OnLocationChanged(fix);
                        break;
                    case "gps": GpsOn = w[1] == "on"; break;
                    default: throw new ArgumentException("unknown action: " + w[0]);
                }
            });
        }

        public static Activity Top => Activities.LastOrDefault();

        static View Shown(string name)
        {
            var v = Top.Views[Id(name)];
            return v.Visibility == ViewStates.Gone ? throw new InvalidOperationException(name + " is hidden") : v;
        }

        internal static void Print(string line)
        {
            lock (Out) Out.WriteLine(line);
        }

        static void Step(Action action)
        {
            var before = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(loop);
            try
            {
                loop.Post(_ => action(), null);
                loop.Drain();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(before);
            }
            Screen();
        }

        static void Screen()
        {
            var a = Top;
            if (a == null)
            {
                Print("(no activity: the app is closed)");
                return;
            }
            Print($"[{a.GetType().Name}] {a.ActionBar.TitleFormatted} {a.ActionBar.SubtitleFormatted}");
            foreach (var v in a.Views.Values)
                Print($"  {v.Name}: {(v.Visibility == ViewStates.Gone ? "(hidden)" : v.Shown)}");
            if (a.Menu.Count > 0) Print("  menu: " + string.Join(", ", a.Menu.Select(i => i.Title)));
            if (Dialog != null) Print($"  dialog: {Dialog.Title} / {Dialog.Message} [{string.Join("] [", Dialog.Buttons.Keys)}]");
        }

        internal static bool OnMainThread => SynchronizationContext.Current == loop;

        internal static void Post(Action action) => loop.Post(_ => action(), null);

        // Android starts an activity once the current callback has returned.
        internal static void StartActivity(Type type) => Post(() => Start(type));

        static void Start(Type type)
        {
            var a = (Activity)Activator.CreateInstance(type);
            Print("start " + type.Name);
            // Only the covered activity is paused; unlike Android, it never gets OnStop.
            Top?.OnPause();
            Activities.Add(a);
            a.OnCreate(null);
            if (!Activities.Contains(a)) return;
            a.OnStart();
            a.OnResume();
            a.OnCreateOptionsMenu(a.Menu);
        }

        internal static void Finish(Activity a)
        {
            // Removes the activity without calling OnPause or OnStop on it, and the activity now
            // on top is not resumed, unlike Android.
            if (Activities.Remove(a)) Print("finish " + a.GetType().Name);
        }

        internal static void Kill()
        {
            Print("process killed");
            Activities.Clear();
        }

        internal static void Inflate(Activity a, int layout)
        {
            foreach (var e in Resource("layout", layout).Descendants())
            {
                var id = (string)e.Attribute(android + "id");
                if (id == null || !id.StartsWith("@+id/")) continue;
                // Only elements with an @+id/ id become views, and a tag that names no
                // Android.Widget class here throws; Android inflates every element, with or
                // without an id.
                var v = (View)Activator.CreateInstance(typeof(View).Assembly.GetType("Android.Widget." + e.Name.LocalName));
                v.Name = id.Substring(5);
                // The text attribute is taken as written, so a @string/ reference shows literally,
                // where Android resolves it.
                if (v is TextView t) t.Text = (string)e.Attribute(android + "text");
                a.Views[Id(v.Name)] = v;
            }
        }

        internal static void InflateMenu(int menu, Menu into)
        {
            foreach (var e in Resource("menu", menu).Descendants("item"))
                into.Add(new MenuItem { ItemId = Id(((string)e.Attribute(android + "id")).Substring(5)), Title = (string)e.Attribute(android + "title") });
        }

        static Type ResourceClass(string kind) => app.GetTypes().Single(t => t.FullName.EndsWith(".Resource+" + kind));

        static int Id(string name) => (int)ResourceClass("Id").GetField(name).GetValue(null);

        static XDocument Resource(string kind, int value)
        {
            var name = ResourceClass(char.ToUpper(kind[0]) + kind.Substring(1)).GetFields().Single(f => (int)f.GetValue(null) == value).Name;
            return XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", kind, name + ".xml"));
        }

        // The main thread: runs what is posted to it until no async void work is left.
        class MainLoop : SynchronizationContext
        {
            readonly BlockingCollection<(SendOrPostCallback, object)> queue = new();
            int operations;

            public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));
            public override void OperationStarted() => Interlocked.Increment(ref operations);
            public override void OperationCompleted() => Interlocked.Decrement(ref operations);

            public void Drain()
            {
                while (queue.Count > 0 || Volatile.Read(ref operations) > 0)
                    if (queue.TryTake(out var work, 20)) work.Item1(work.Item2);
            }
        }
    }
}
