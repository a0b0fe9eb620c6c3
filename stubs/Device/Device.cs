// Stand-in for an Android device: starts the app's MainLauncher activity through the Android stand-in
// (stubs/Mono.Android), takes a person's commands one a line and prints the screen once the UI settles.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Device
{
    /// <summary>The device: commands in, screens out.</summary>
    public class Device
    {
        public const string Commands = "type ID TEXT | tap ID | item ID N | menu ID | pick YYYY-MM-DD | allow | deny | action | network on|off | rotate | back";
        readonly TextWriter _out;

        public Device(TextWriter output)
        {
            _out = output;
        }

        /// <summary>How long a command waits for its view to be on screen.</summary>
        public int WaitMs { get; set; } = 15000;

        /// <summary>How long the UI must be idle to count as settled.</summary>
        public int QuietMs { get; set; } = 400;

        /// <summary>Starts the app; the device's position is the DEVICE_POSITION setting (latitude,longitude).</summary>
        public void Start()
        {
            // Without DEVICE_POSITION this device reports the same fixed position on every run,
            // whereas a real Android device reports the fix that its location services give.
            var position = (Environment.GetEnvironmentVariable("DEVICE_POSITION") ?? "-0.5143,35.2698").Split(',');
            Host.Start(Assembly.Load("zendavex.droid"), AppContext.BaseDirectory);
            Host.Latitude = double.Parse(position[0], CultureInfo.InvariantCulture);
            Host.Longitude = double.Parse(position[1], CultureInfo.InvariantCulture);
        }

        /// <summary>Runs one command line, lets the UI settle and prints the screen, which it returns.</summary>
        public string Run(string line)
        {
            var error = Execute(line.Trim());
            Host.Settle(QuietMs);
            var screen = (error != null ? "device: " + error + Environment.NewLine : "") + Screen();
            _out.Write(screen);
            return screen;
        }

        string Execute(string line)
        {
            var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return null;
            string argument = parts.Length > 1 ? parts[1] : null;
            switch (parts[0])
            {
                case "type":
                    // Here text can be typed into any TextView found by id, even one that is not
                    // editable, and it replaces the whole text at once; on a real Android device
                    // the keyboard only enters text into a focused editable field.
                    return OnView(argument, view => view is TextView, view => ((TextView)view).Text = parts.Length > 2 ? parts[2] : "");
                case "tap":
                    // The click goes straight to the view with that id, whatever may cover it,
                    // while a real touch goes to the topmost view at that point.
                    return OnView(argument, view => view.Enabled, view => view.PerformClick());
                case "item":
                    if (parts.Length < 3 || !int.TryParse(parts[2], out int row))
                        return "usage: item ID N";
                    return OnView(argument, view => view is AdapterView list && list.Adapter != null && row < list.Adapter.Count, view =>
                    {
                        if (view is Spinner spinner)
                            spinner.SetSelection(row);
                        else
                            ((ListView)view).PerformItemClick(row);
                    });
                case "menu":
                    return When(() => Host.Current?.Menu != null && MenuItem(argument) != null, "no menu item " + argument,
                        () => Host.Current.OnOptionsItemSelected(MenuItem(argument)));
                case "pick":
                    if (!DateTime.TryParseExact(argument, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                        return "usage: pick YYYY-MM-DD";
                    string past = null;
                    return When(() => Host.Dialog is DatePickerDialog, "no date picker open", () =>
                    {
                        var dialog = (DatePickerDialog)Host.Dialog;
                        // Only the picker's latest date is checked, so a date before its earliest
                        // date is still passed to the listener, although an Android DatePicker
                        // keeps the user within both bounds.
                        if (new DateTimeOffset(date).ToUnixTimeMilliseconds() > dialog.DatePicker.MaxDate)
                        {
                            past = argument + " is past the picker's latest date";
                            return;
                        }
                        dialog.Dismiss();
                        dialog.Listener.OnDateSet(dialog.DatePicker, date.Year, date.Month - 1, date.Day);
                    }) ?? past;
                case "allow":
                case "deny":
                    string refused = null;
                    return When(() => Host.PermissionRequest != null, "no permission request open", () =>
                    {
                        var notDeclared = Host.AnswerPermissions(parts[0] == "allow");
                        if (notDeclared.Count > 0)
                            refused = "not declared in the manifest, refused: " + string.Join(", ", notDeclared);
                    }) ?? refused;
                case "action":
                    return When(() => Host.Snackbar?.Action != null, "no snackbar action", () =>
                    {
                        var snackbar = Host.Snackbar;
                        Host.Snackbar = null;
                        snackbar.Action(snackbar.View);
                    });
                case "network":
                    if (argument != "on" && argument != "off")
                        return "usage: network on|off";
                    Host.NetworkConnected = argument == "on";
                    return null;
                case "rotate":
                    return When(() => Host.Current != null, "no activity", Host.Rotate);
                case "back":
                    return When(() => Host.Current != null, "no activity", Host.Back);
                default:
                    return "unknown command '" + parts[0] + "'; commands: " + Commands;
            }
        }

        static IMenuItem MenuItem(string name)
        {
            var menu = Host.Current.Menu;
            return Enumerable.Range(0, menu.Size()).Select(menu.GetItem).FirstOrDefault(i => Host.ResourceName("Id", i.ItemId) == name);
        }

        /// <summary>Waits until the view of that id is on screen and ready, then acts on it on the UI thread.</summary>
        string OnView(string name, Func<View, bool> ready, Action<View> action)
        {
            if (name == null)
                return "which view?";
            View Find()
            {
                var view = Visible(Host.Current?.ContentView).FirstOrDefault(v => v.Id != -1 && Host.ResourceName("Id", v.Id) == name);
                return view != null && ready(view) ? view : null;
            }
            return When(() => Find() != null, "no view '" + name + "' on screen", () => action(Find()));
        }

        /// <summary>Waits until the condition holds on the UI thread, then acts there.</summary>
        string When(Func<bool> condition, string missing, Action action)
        {
            var start = DateTime.Now;
            while (true)
            {
                if (Host.Call(condition))
                    break;
                if ((DateTime.Now - start).TotalMilliseconds > WaitMs)
                    return missing;
                Thread.Sleep(50);
            }
            Host.Call(() =>
            {
                action();
                return 0;
            });
            return null;
        }

        /// <summary>The views that are on screen: visible, with visible parents.</summary>
        static IEnumerable<View> Visible(View view)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
                yield break;
            yield return view;
            if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    foreach (var child in Visible(group.GetChildAt(i)))
                        yield return child;
        }

        /// <summary>What the screen shows now.</summary>
        public string Screen()
        {
            return Host.Call(() =>
            {
                var screen = new StringBuilder();
                var activity = Host.Current;
                if (activity == null)
                    screen.AppendLine("=== (app closed)");
                else
                {
                    var title = (activity as Android.Support.V7.App.AppCompatActivity)?.SupportActionBar?.Title;
                    screen.AppendLine("=== " + activity.GetType().Name + (title != null ? " \"" + title + "\"" : ""));
                    Describe(activity.ContentView, "  ", screen);
                    if (activity.Menu != null && activity.Menu.Size() > 0)
                        screen.AppendLine("  menu: " + string.Join(", ", Enumerable.Range(0, activity.Menu.Size()).Select(activity.Menu.GetItem)
                            .Select(i => Host.ResourceName("Id", i.ItemId) + " \"" + i.Title + "\"")));
                }
                lock (Host.Toasts)
                {
                    foreach (var toast in Host.Toasts)
                        screen.AppendLine("  toast: \"" + toast + "\"");
                    Host.Toasts.Clear();
                }
                if (Host.Snackbar != null)
                    screen.AppendLine("  snackbar: \"" + Host.Snackbar.Text + "\"" + (Host.Snackbar.ActionText != null ? " [action: " + Host.Snackbar.ActionText + "]" : ""));
                if (Host.Dialog is DatePickerDialog picker)
                    screen.AppendLine("  dialog: date picker, latest " + DateTimeOffset.FromUnixTimeMilliseconds(picker.DatePicker.MaxDate).LocalDateTime.ToString("yyyy-MM-dd"));
                if (Host.PermissionRequest != null)
                    screen.AppendLine("  permission request: " + string.Join(", ", Host.PermissionRequest) + " (allow / deny)");
                if (Host.Crash != null)
                    screen.AppendLine("  app crashed: " + Host.Crash);
                return screen.ToString();
            });
        }

        static void Describe(View view, string indent, StringBuilder screen)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
                return;
            string name = view.Id != -1 ? Host.ResourceName("Id", view.Id) : null;
            string state = view switch
            {
                CheckBox box => (box.Checked ? "[x] " : "[ ] ") + box.Text,
                Android.Support.V7.Widget.Toolbar toolbar => "\"" + toolbar.Title + "\"",
                Spinner spinner => spinner.Adapter == null ? "(empty)" : "\"" + spinner.SelectedItem + "\" of " + string.Join(" | ", Enumerable.Range(0, spinner.Adapter.Count).Select(spinner.Adapter.GetItem)),
                TextView text => "\"" + text.Text + "\"" + (text.Text == "" && text.Hint != null ? " (" + text.Hint + ")" : ""),
                _ => null
            };
            if (name != null || (state != null && state != "\"\""))
            {
                screen.AppendLine(indent + (name != null ? name + " [" + view.GetType().Name + "]" + (state != null ? " " : "") : "") + state + (view.Enabled ? "" : " (disabled)"));
            }
            if (view is ListView list && list.Adapter != null)
            {
                for (int i = 0; i < list.Adapter.Count; i++)
                {
                    screen.AppendLine(indent + "  row " + i + ":");
                    Describe(list.Adapter.GetView(i, null, list), indent + "    ", screen);
                }
            }
            else if (view is ViewGroup group && !(view is AdapterView))
            {
                for (int i = 0; i < group.ChildCount; i++)
                    Describe(group.GetChildAt(i), name != null ? indent + "  " : indent, screen);
            }
        }
    }
}
