// Stand-in for Xamarin.Android's Android.App, Android.Support.V7.App, Android.Support.V4.App,
// Android.Support.V4.Content and Snackbar: activities and their life cycle, dialogs and permissions.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
    }

    /// <summary>Stand-in for Android.App.Activity, created and driven by the Host.</summary>
    public class Activity : Context
    {
        public Intent Intent { get; internal set; }
        public View ContentView { get; private set; }
        public Menu Menu { get; private set; }
        /// <summary>
        /// Unlike Android, where the application context is the single Application object and not
        /// the activity, this stub returns the activity itself.
        /// </summary>
        public Context ApplicationContext => this;
        public MenuInflater MenuInflater => new MenuInflater(this);
        /// <summary>
        /// Each read builds a new FragmentManager, whereas Android gives an activity one manager
        /// that lasts.
        /// </summary>
        public FragmentManager FragmentManager => new FragmentManager(this);

        internal void Create(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
            if (savedInstanceState != null)
                OnRestoreInstanceState(savedInstanceState);
            Menu = new Menu();
            OnCreateOptionsMenu(Menu);
            Resume();
        }

        internal void Resume() => OnResume();

        internal void SaveInstanceState(Bundle outState) => OnSaveInstanceState(outState);

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        /// <summary>Keeps, by view id, the text of each EditText, the check of each CheckBox and the selection of each Spinner.</summary>
        protected virtual void OnSaveInstanceState(Bundle outState)
        {
            foreach (var view in ViewsWithId(ContentView))
            {
                if (view is EditText text)
                    outState.PutString(ViewKey(view), text.Text);
                else if (view is CheckBox box)
                    outState.PutBoolean(ViewKey(view), box.Checked);
                else if (view is Spinner spinner)
                    outState.PutInt(ViewKey(view), spinner.SelectedItemPosition);
            }
        }

        /// <summary>Puts back what OnSaveInstanceState kept; a restored Spinner selection raises ItemSelected.</summary>
        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            // Unlike Android, which restores only the state that was saved, a view missing from
            // the bundle is reset: an EditText gets empty text, a CheckBox is unchecked and a
            // Spinner goes to position 0.
            foreach (var view in ViewsWithId(ContentView))
            {
                if (view is EditText text)
                    text.Text = savedInstanceState.GetString(ViewKey(view));
                else if (view is CheckBox box)
                    box.Checked = savedInstanceState.GetBoolean(ViewKey(view));
                else if (view is Spinner spinner)
                    spinner.SetSelection(savedInstanceState.GetInt(ViewKey(view)));
            }
        }

        static string ViewKey(View view) => "android:view:" + view.Id;

        static IEnumerable<View> ViewsWithId(View view)
        {
            if (view == null)
                yield break;
            if (view.Id != -1)
                yield return view;
            if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    foreach (var child in ViewsWithId(group.GetChildAt(i)))
                        yield return child;
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }

        public void SetContentView(int layoutResId)
        {
            ContentView = LayoutInflater.From(this).Inflate(layoutResId, null, false);
        }

        public View FindViewById(int id) => ContentView?.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void RunOnUiThread(Action action)
        {
            if (Host.OnUiThread)
                action();
            else
                Host.Post(action);
        }

        public void StartActivity(Intent intent) => Host.Post(() => Host.Launch(intent, null));

        public void Finish() => Host.Post(() => Host.Finish(this));
    }

    /// <summary>Stand-in for Android.App.FragmentManager.</summary>
    public class FragmentManager
    {
        public FragmentManager(Activity activity)
        {
            Activity = activity;
        }

        public Activity Activity { get; }
    }

    /// <summary>Stand-in for Android.App.Dialog.</summary>
    public class Dialog
    {
        /// <summary>
        /// Only one dialog is kept, so showing another replaces the one shown, whereas Android can
        /// show several at once.
        /// </summary>
        public void Show() => Host.Dialog = this;

        public void Dismiss()
        {
            if (Host.Dialog == this)
                Host.Dialog = null;
        }
    }

    /// <summary>Stand-in for Android.App.DialogFragment.</summary>
    public class DialogFragment
    {
        public Activity Activity { get; private set; }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog();

        /// <summary>
        /// The tag is ignored, and OnCreateDialog runs at once with a null bundle, whereas Android
        /// commits a fragment transaction and creates the dialog later.
        /// </summary>
        public void Show(FragmentManager manager, string tag)
        {
            Activity = manager.Activity;
            OnCreateDialog(null).Show();
        }
    }

    /// <summary>Stand-in for Android.App.DatePickerDialog; the device picks its date.</summary>
    public class DatePickerDialog : Dialog
    {
        /// <summary>
        /// Year, month and day are ignored, so the picker gets no starting date, unlike Android,
        /// which opens on the given date.
        /// </summary>
        public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int month, int dayOfMonth)
        {
            Listener = listener;
            DatePicker = new DatePicker(context);
        }

        public IOnDateSetListener Listener { get; }
        public DatePicker DatePicker { get; }

        public interface IOnDateSetListener
        {
            void OnDateSet(DatePicker view, int year, int month, int dayOfMonth);
        }
    }
}

namespace Android.Support.V7.App
{
    /// <summary>Stand-in for Android.Support.V7.App.AppCompatActivity.</summary>
    public class AppCompatActivity : Android.App.Activity
    {
        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) => SupportActionBar = new ActionBar(toolbar);
    }

    /// <summary>Stand-in for the support ActionBar: its title is the toolbar's.</summary>
    public class ActionBar
    {
        readonly Android.Support.V7.Widget.Toolbar _toolbar;

        public ActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            _toolbar = toolbar;
        }

        public string Title
        {
            get => _toolbar.Title;
            set => _toolbar.Title = value;
        }
    }
}

namespace Android.Support.V4.App
{
    /// <summary>Stand-in for ActivityCompat's permission calls.</summary>
    public static class ActivityCompat
    {
        public static bool ShouldShowRequestPermissionRationale(Android.App.Activity activity, string permission)
        {
            return Host.Denied.Contains(permission) && !Host.Granted.Contains(permission);
        }

        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
            Host.RequestPermissions(activity, permissions, requestCode);
        }
    }
}

namespace Android.Support.V4.Content
{
    /// <summary>Stand-in for ContextCompat.CheckSelfPermission.</summary>
    public static class ContextCompat
    {
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission)
        {
            return Host.Granted.Contains(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
        }
    }
}

namespace Android.Support.Design.Widget
{
    /// <summary>Stand-in for the design library's Snackbar, with its one action.</summary>
    public class Snackbar
    {
        public const int LengthIndefinite = -2;

        public string Text { get; private set; }
        public string ActionText { get; private set; }
        public Action<View> Action { get; private set; }
        public View View { get; private set; }

        /// <summary>
        /// The duration is ignored here, and Show keeps only the latest snackbar.
        /// </summary>
        public static Snackbar Make(View view, int resId, int duration)
        {
            return new Snackbar { View = view, Text = Host.GetString(resId) };
        }

        public Snackbar SetAction(int resId, Action<View> action)
        {
            ActionText = Host.GetString(resId);
            Action = action;
            return this;
        }

        public void Show() => Host.Snackbar = this;
    }
}
