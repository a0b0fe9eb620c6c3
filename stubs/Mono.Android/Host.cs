// Stand-in for the Android system that runs the app (no Android SDK, workload or device can be had here):
// the activity back stack, the UI thread, resources read from the app's XML, permissions, network state,
// position, toasts, snackbars and dialogs. The device program (stubs/Device) drives it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;

namespace Android.Runtime
{
    /// <summary>The Android system as the app sees it.</summary>
    public static class Host
    {
        public static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static BlockingCollection<Action> _queue;
        static Thread _ui;
        static long _posted, _done;

        public static Assembly App { get; private set; }
        public static string ResourceDir { get; private set; }
        public static HashSet<string> DeclaredPermissions { get; private set; }
        public static HashSet<string> Granted { get; } = new HashSet<string>();
        public static HashSet<string> Denied { get; } = new HashSet<string>();
        public static bool NetworkConnected { get; set; } = true;
        public static double Latitude { get; set; }
        public static double Longitude { get; set; }
        public static List<Activity> BackStack { get; } = new List<Activity>();
        public static Activity Current => BackStack.LastOrDefault();
        public static List<string> Toasts { get; } = new List<string>();
        public static Snackbar Snackbar { get; set; }
        public static Dialog Dialog { get; set; }
        public static string[] PermissionRequest { get; private set; }
        public static string Crash { get; set; }
        static Activity _requester;
        static int _requestCode;

        /// <summary>Starts the app in the given assembly: its manifest, resources and MainLauncher activity.</summary>
        public static void Start(Assembly app, string baseDir)
        {
            Stop();
            App = app;
            ResourceDir = Path.Combine(baseDir, "Resources");
            var manifest = XDocument.Load(Path.Combine(baseDir, "Properties", "AndroidManifest.xml"));
            DeclaredPermissions = manifest.Descendants("uses-permission").Select(p => (string)p.Attribute(AndroidNs + "name")).ToHashSet();
            Granted.Clear();
            Denied.Clear();
            BackStack.Clear();
            Toasts.Clear();
            Snackbar = null;
            Dialog = null;
            PermissionRequest = null;
            Crash = null;
            NetworkConnected = true;
            _queue = new BlockingCollection<Action>();
            var queue = _queue;
            _ui = new Thread(() =>
            {
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        // The exception is recorded in Crash and the loop goes on with the next
                        // action. On Android, an uncaught exception on the main thread ends the
                        // app's process.
                        Crash = e.GetType().Name + ": " + e.Message;
                        Console.Error.WriteLine(e);
                    }
                    finally
                    {
                        Interlocked.Increment(ref _done);
                    }
                }
            }) { IsBackground = true, Name = "main" };
            _ui.Start();
            var launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Post(() => Launch(new Intent(null, launcher), null));
        }

        /// <summary>Ends the running app's UI thread.</summary>
        public static void Stop()
        {
            _queue?.CompleteAdding();
        }

        public static bool OnUiThread => Thread.CurrentThread == _ui;

        public static void Post(Action action)
        {
            var queue = _queue;
            if (queue.IsAddingCompleted)
                return;
            Interlocked.Increment(ref _posted);
            queue.Add(action);
        }

        /// <summary>Runs the function on the UI thread and waits for its result.</summary>
        public static T Call<T>(Func<T> function)
        {
            if (OnUiThread)
                return function();
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        result = function();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                throw error;
            return result;
        }

        /// <summary>Waits until the UI thread has had nothing to do for a while.</summary>
        public static void Settle(int quietMs = 400, int maxMs = 20000)
        {
            var start = DateTime.Now;
            while ((DateTime.Now - start).TotalMilliseconds < maxMs)
            {
                var posted = Interlocked.Read(ref _posted);
                Thread.Sleep(quietMs);
                if (posted == Interlocked.Read(ref _posted) && Interlocked.Read(ref _done) == posted)
                    return;
            }
        }

        internal static void Launch(Intent intent, Bundle savedInstanceState)
        {
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            BackStack.Add(activity);
            activity.Create(savedInstanceState);
        }

        /// <summary>The back key: the current activity ends and the one below it resumes.</summary>
        public static void Back()
        {
            if (Dialog != null)
            {
                // Here back only drops the dialog. On Android, back cancels a cancelable dialog,
                // so its cancel and dismiss listeners run.
                Dialog = null;
                return;
            }
            Finish(Current);
        }

        internal static void Finish(Activity activity)
        {
            bool wasCurrent = activity == Current;
            BackStack.Remove(activity);
            if (wasCurrent)
            {
                Snackbar = null;
                Current?.Resume();
            }
        }

        /// <summary>A turn of the device: the activity saves its state and is created again with it.</summary>
        public static void Rotate()
        {
            var old = Current;
            var state = new Bundle();
            old.SaveInstanceState(state);
            // The old activity is only taken off the stack. It is never paused, stopped or
            // destroyed here, as Android would do before creating the new instance.
            BackStack.Remove(old);
            Snackbar = null;
            Launch(old.Intent, state);
        }

        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            _requester = activity;
            _requestCode = requestCode;
            PermissionRequest = permissions;
        }

        /// <summary>The person's answer to the open permission request; only declared permissions can be granted.</summary>
        public static List<string> AnswerPermissions(bool allow)
        {
            var refused = new List<string>();
            var results = new List<Android.Content.PM.Permission>();
            foreach (var permission in PermissionRequest)
            {
                bool granted = allow && DeclaredPermissions.Contains(permission);
                if (allow && !granted)
                    refused.Add(permission);
                if (granted)
                    Granted.Add(permission);
                else
                    Denied.Add(permission);
                results.Add(granted ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied);
            }
            var permissions = PermissionRequest;
            PermissionRequest = null;
            _requester.OnRequestPermissionsResult(_requestCode, permissions, results.ToArray());
            if (_requester == Current)
                _requester.Resume();
            return refused;
        }

        static Type ResourceClass(string kind)
        {
            var resource = App.GetTypes().First(t => t.Name == "Resource" && t.DeclaringType == null);
            return resource.GetNestedType(kind);
        }

        /// <summary>The name of a resource id of a kind (Id, Layout, Menu, Animation, String), or null.</summary>
        public static string ResourceName(string kind, int id)
        {
            return ResourceClass(kind).GetFields().FirstOrDefault(f => (int)f.GetValue(null) == id)?.Name;
        }

        /// <summary>The id that an XML reference such as @+id/x or @string/ok names; a missing one fails.</summary>
        public static int ResourceId(string reference)
        {
            var parts = reference.TrimStart('@', '+').Split('/');
            string kind = parts[0] == "id" ? "Id" : parts[0] == "string" ? "String" : parts[0];
            var field = ResourceClass(kind)?.GetField(parts[1]);
            if (field == null)
                throw new Resources.NotFoundException("Resource." + kind + "." + parts[1] + " does not exist");
            return (int)field.GetValue(null);
        }

        /// <summary>Loads the XML of a resource: res/anim, res/layout or res/menu.</summary>
        public static XElement Load(string kind, string folder, int id)
        {
            var name = ResourceName(kind, id);
            var path = Path.Combine(ResourceDir, folder, name + ".xml");
            if (name == null || !File.Exists(path))
                throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x") + " (" + kind + ") not found");
            return XDocument.Load(path).Root;
        }

        /// <summary>A string resource from res/values/strings.xml.</summary>
        public static string GetString(int id)
        {
            var name = ResourceName("String", id);
            // Only res/values/strings.xml is read, so no language or configuration folder ever
            // applies, unlike Android, which picks a values folder by the device's settings.
            var strings = XDocument.Load(Path.Combine(ResourceDir, "values", "strings.xml")).Root;
            var value = strings.Elements("string").FirstOrDefault(s => (string)s.Attribute("name") == name);
            if (value == null)
                throw new Resources.NotFoundException("String resource ID #0x" + id.ToString("x") + " not found");
            return value.Value;
        }

        /// <summary>Resolves an attribute value: a @string reference gives its text.</summary>
        public static string Text(string value)
        {
            return value != null && value.StartsWith("@string/") ? GetString(ResourceId(value)) : value;
        }
    }

    /// <summary>Stand-in for Android.Content.Res.Resources' error.</summary>
    public static class Resources
    {
        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}
