// Stand-in for the Android API that the app calls: activities, dialogs, intents, views, text, locations, network and
// permissions, with only the members that the app's files use. What they show or do goes to the Device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Java.Lang;
using Java.Util;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
        }
    }

    public static class Resource
    {
        public static class Layout
        {
            public const int SimpleListItem1 = 17367043;
            public const int SimpleSpinnerDropDownItem = 17367049;
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
    }

    public class Activity : Context
    {
        internal readonly Dictionary<int, View> Views = new();
        internal readonly Menu Menu = new();
        public ActionBar ActionBar { get; } = new();
        public MenuInflater MenuInflater { get; } = new();

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnStart() { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnPause() { }
        protected internal virtual void OnStop() { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public void SetContentView(int layoutResID) => Device.Inflate(this, layoutResID);
        public T FindViewById<T>(int id) where T : View => Views.TryGetValue(id, out var v) ? (T)v : null;
        public void StartActivity(Type type) => Device.StartActivity(type);
        /// <summary>
        /// Only prints the intent, unlike Android, which launches the activity that handles it.
        /// </summary>
        public void StartActivity(Intent intent) => Device.Print("intent: " + intent);
        public void RunOnUiThread(Action action) => Device.Post(action);
        public void Finish() => Device.Finish(this);

        /// <summary>
        /// Finishes every activity on the device, unlike Android, which finishes only this one and
        /// those below it in its task with the same affinity.
        /// </summary>
        public void FinishAffinity()
        {
            foreach (var a in Device.Activities.ToList()) a.Finish();
        }
    }

    public class ActionBar
    {
        public ICharSequence TitleFormatted { get; set; }
        public ICharSequence SubtitleFormatted { get; set; }
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { }
        public void SetIcon(Drawable icon) { }
    }

    public class Application
    {
        public static Context Context { get; } = new();
    }

    public class AlertDialog
    {
        internal string Title, Message;
        internal readonly Dictionary<string, EventHandler<DialogClickEventArgs>> Buttons = new();

        /// <summary>
        /// Only records this as the one open dialog, so a later dialog replaces it, where Android
        /// shows each in its own window.
        /// </summary>
        public void Show() => Device.Dialog = this;

        public class Builder
        {
            readonly AlertDialog dialog = new();
            public Builder(Context context) { }
            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetCancelable(bool cancelable) => this;
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.Buttons[text] = handler; return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.Buttons[text] = handler; return this; }
            public AlertDialog Create() => dialog;
        }
    }

    public enum ProgressDialogStyle { Spinner, Horizontal }

    public class ProgressDialog
    {
        string message;
        public ProgressDialog(Context context) { }
        public bool Indeterminate { get; set; }
        public void SetProgressStyle(ProgressDialogStyle style) { }
        public void SetMessage(string message) => this.message = message;
        public void SetCancelable(bool flag) { }
        public void Show() => Device.Print("progress: " + message);
        public void Hide() => Device.Print("progress hidden");
    }
}

namespace Android.OS
{
    public class Bundle { }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;
        /// <summary>
        /// Ignores the pid and closes every activity, where Android kills the process with that
        /// pid.
        /// </summary>
        public static void KillProcess(int pid) => Device.Kill();
    }
}

namespace Android.Content
{
    public class Context
    {
        public const string LocationService = "location";
        public const string ConnectivityService = "connectivity";
        public Resources Resources { get; } = new();

        /// <summary>
        /// Any name but the location service gives a connectivity manager, where Android gives null
        /// for an unknown name.
        /// </summary>
        public object GetSystemService(string name) => name == LocationService ? new Locations.LocationManager() : new Net.ConnectivityManager();
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        readonly string action;
        readonly Net.Uri data;
        public Intent(string action) => this.action = action;
        public Intent(string action, Net.Uri uri) : this(action) => data = uri;
        public override string ToString() => data == null ? action : action + " " + data;
    }

    public class DialogClickEventArgs : EventArgs { }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.Content.Res
{
    public class Configuration
    {
        public Locale Locale { get; set; }
    }

    public class Resources
    {
        public DisplayMetrics DisplayMetrics { get; } = new();
        public void UpdateConfiguration(Configuration config, DisplayMetrics metrics) => Device.Print("locale: " + config.Locale);
    }
}

namespace Android.Util
{
    public class DisplayMetrics { }
}

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public class View
    {
        internal string Name;
        public ViewStates Visibility { get; set; }
        public event EventHandler Click;
        /// <summary>
        /// Returns true even with no handler, where Android returns true only when a click listener
        /// ran.
        /// </summary>
        public bool PerformClick() { Click?.Invoke(this, EventArgs.Empty); return true; }
        public bool ShowContextMenu() => false;
        internal virtual string Shown => "";
    }

    public interface IMenu { }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    internal class Menu : List<MenuItem>, IMenu { }

    internal class MenuItem : IMenuItem
    {
        public int ItemId { get; set; }
        public string Title;
    }

    public class MenuInflater
    {
        public void Inflate(int menuRes, IMenu menu) => Device.InflateMenu(menuRes, (Menu)menu);
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        public string Text { get; set; }
        internal override string Shown => Regex.Replace(Text ?? "", "\n+", " / ");
    }

    public class Button : TextView { }

    public class ArrayAdapter
    {
        internal readonly IList Items;
        public ArrayAdapter(Context context, int textViewResourceId, IList objects) => Items = objects;
        public void SetDropDownViewResource(int resource) { }
    }

    public class AdapterView : View
    {
        public ArrayAdapter Adapter { get; set; }

        public class ItemSelectedEventArgs : EventArgs
        {
            public int Position { get; init; }
        }
    }

    public class Spinner : AdapterView
    {
        int selected;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        internal override string Shown => Adapter.Items[selected].ToString();

        internal void Select(int position)
        {
            selected = position;
            // Fires on every call, even for the same position, and never on first display, unlike
            // Android.
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs { Position = position });
        }
    }

    public class ListView : AdapterView
    {
        internal override string Shown => string.Join("; ", Adapter.Items.Cast<object>());
    }

    public enum ToastLength { Short, Long }

    public class Toast
    {
        string text;
        // Like Android, a toast needs the main thread's looper.
        public static Toast MakeText(Context context, string text, ToastLength duration) =>
            Device.OnMainThread ? new() { text = text } : throw new InvalidOperationException("Can't toast on a thread that has not called Looper.prepare()");
        public void Show() => Device.Print("toast: " + text);
    }
}

namespace Android.Text
{
    public class SpannableString : ICharSequence
    {
        readonly string text;
        public SpannableString(string source) => text = source;
        public override string ToString() => text;
    }

    public static class Html
    {
        /// <summary>
        /// Only turns &lt;br&gt; into a line break and drops other tags; entities such as &amp;amp;
        /// stay as written, unlike Android.
        /// </summary>
        public static SpannableString FromHtml(string source) => new(Regex.Replace(source.Replace("<br>", "\n"), "<[^>]+>", ""));
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public static Color Transparent => default;
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable { }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { }
    }
}
