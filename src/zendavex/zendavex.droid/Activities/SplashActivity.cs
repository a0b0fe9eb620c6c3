using Android.App;
using Android.Content.PM;
using Android.Support.V7.App;
using Android.Locations;
using Android.Support.V4.App;
using Android.Views;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Widget;
using Android.Support.V7.Widget;
using Android.Util;
using zendavex.Business;
using System;
using zendavex.DataAccess;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace zendavex.droid.Activities
{
    /// <summary>
    /// Launcher activity. It obtains fine location permission, then on a worker thread creates the
    /// database and loads the login locations before opening LoginActivity.
    /// </summary>
    [Activity(MainLauncher = true)]
    public class SplashActivity : AppCompatActivity
    {
        LocationManager locationManager;
        View rootLayout;
        ProgressBar mProgressBar;
        TextView mTextProgress;
        Toolbar toolbar;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            locationManager = (LocationManager)GetSystemService(Android.Content.Context.LocationService);

            SetContentView(Resource.Layout.activity_splash);
            //Create UI views
            rootLayout = FindViewById(Resource.Id.rootLayout);
            mProgressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            mTextProgress = FindViewById<TextView>(Resource.Id.textProgress);
            toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.Title = "ELDERO mPower";
        }

        /// <summary>
        /// Request for Location Permission from user.
        /// </summary>
        /// <param name="requestCode">Code to use for Location Permission Request</param>
        void RequestLocationPermission(int requestCode)
        {
            // In the rationale case, the Snackbar stays up indefinitely and the permission request
            // is made only when OK is tapped.
            if (ActivityCompat.ShouldShowRequestPermissionRationale(this, Android.Manifest.Permission.AccessFineLocation))
            {
                // Provide an additional rationale to the user if the permission was not granted
                // and the user would benefit from additional context for the use of the permission.
                // For example if the request has been denied previously.
                Snackbar.Make(rootLayout, Resource.String.permission_location_rationale,
                        Snackbar.LengthIndefinite).SetAction(Resource.String.ok, delegate
                        {
                            // Request the permission
                            ActivityCompat.RequestPermissions(this,
                                new String[] { Android.Manifest.Permission.AccessFineLocation },
                                requestCode);
                        }).Show();

            }
            else
            {
                // Request the permission
                ActivityCompat.RequestPermissions(this,
                        new String[] { Android.Manifest.Permission.AccessFineLocation },
                        requestCode);
            }
        }

        /// <summary>
        /// Initialize the SQLite Database on first run of app or upgrade to new version.
        /// </summary>
        private bool InitializeDB()
        {
            //Make UI update with App initialization progress
            RunOnUiThread(() => mTextProgress.Text = "Initializing App, Please wait....");

            //Create SQLite DB
            var dbHelper = new DatabaseHelper();
            if (dbHelper.CreateDB())
                return true;
            else
                return false;
        }
        /// <summary>
        /// Main logic to run startup items.
        /// </summary>
        public void InitializeApp()
        {

            // Runs on a worker thread, so every view change goes through RunOnUiThread.
            RunOnUiThread(() => mProgressBar.Visibility = ViewStates.Visible);

            try
            {
                // Login locations are fetched only after the database is created. Either failure
                // is raised as an exception so both share the catch below.
                if (InitializeDB())
                {
                    if (GetLoginLocations())
                    {
                        // StartActivity and Finish are posted in that order, so the splash screen
                        // leaves the back stack and Back from login does not return here.
                        var loginIntent = new Android.Content.Intent(this, typeof(LoginActivity));
                        RunOnUiThread(() => StartActivity(loginIntent));
                        RunOnUiThread(Finish);
                    }
                    else
                        throw new InvalidOperationException("No login locations available");
                }
                else
                    throw new InvalidOperationException("The database could not be created");
            }
            catch (Exception e)
            {
                // Nothing retries here. The message stays until OnResume runs again and restarts
                // initialization.
                Log.Error("Initialize App", e.Message);
                RunOnUiThread(() =>
                {
                    mProgressBar.Visibility = ViewStates.Invisible;
                    mTextProgress.Text = "Something went wrong! Cannot Initialize. Please try again later.";
                });
            }

        }

        private bool GetLoginLocations()
        {
            RunOnUiThread(() => mTextProgress.Text = "Almost there....");
            var client = new ServiceLocationManager();
            return client.UpdateServiceLocations(false);
        }

        /// <summary>Check for Location Permission</summary>
        bool CheckLocationPermission()
        {
            //Check for location permission permission
            var locationPermission = ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation);
            if (locationPermission == Permission.Granted)
                return true;
            else
                return false;
        }

        /// <summary>
        /// The system permission dialog pauses this activity, so OnResume runs again when the
        /// dialog closes and repeats the check. Each resume with permission granted starts a new
        /// initialization thread.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (!CheckLocationPermission())
                RequestLocationPermission(1000);
            else
            {
                //Run InitializeApp method on background thread to avoid UI Unresponsiveness on long running CPU-bound operations
                var thread = new System.Threading.Thread(InitializeApp);
                thread.Start();
            }
        }
    }
}
