/*
 * Signs a worker in at one of the stored service locations. The click handler reads the form on
 * the UI thread, checks connectivity once and hands the work to a background thread. That thread
 * checks the credentials with the API when online, and otherwise with the locally stored user. It
 * then records the login with the last known GPS position and opens DashboardActivity. Every
 * outcome returns to the UI thread to hide the progress bar and re-enable the button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using zendavex.DataAccess;
using zendavex.Models;
using zendavex.ServiceAccess;
using zendavex.ViewModels;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace zendavex.droid.Activities
{
    [Activity]
    public class LoginActivity : AppCompatActivity
    {
        /// <summary>
        /// Used only to read the last known GPS fix when the login is recorded.
        /// </summary>
        LocationManager locationManager;
        EditText mUserName;
        EditText mPassword;
        Spinner mLoginLocation;
        Button mLogin;
        ProgressBar mProgressBar;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_login);
            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.Title = "Login";

            locationManager = (LocationManager)GetSystemService(Context.LocationService);
            mUserName = FindViewById<EditText>(Resource.Id.user_name);
            mPassword = FindViewById<EditText>(Resource.Id.password);
            mLoginLocation = FindViewById<Spinner>(Resource.Id.login_location);
            mLogin = FindViewById<Button>(Resource.Id.login);
            mProgressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            mLogin.Click += MLogin_Click;

            // Only locations already stored offline are offered. If none are stored, SelectedItem
            // stays null and every login attempt is refused.
            var locations = new DatabaseHelper().SelectServiceLocations().Select(l => l.ServiceLocationName).ToList();
            mLoginLocation.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, locations);
        }

        private void MLogin_Click(object sender, EventArgs e)
        {
            // The user name is trimmed, but the password is compared exactly as typed.
            if (mUserName.Text.Trim() == string.Empty || mPassword.Text == string.Empty || mLoginLocation.SelectedItem == null)
            {
                Toast.MakeText(this, "User name, password and login location are required", ToastLength.Long).Show();
                return;
            }

            string userName = mUserName.Text.Trim();
            string password = mPassword.Text;
            string locationName = mLoginLocation.SelectedItem.ToString();
            // Connectivity is checked once, and it decides the online or offline path for the
            // whole attempt.
            bool online = InternetAvailable();
            mProgressBar.Visibility = ViewStates.Visible;
            // Disabling the button stops a second login thread from starting while one is running.
            mLogin.Enabled = false;
            // The values are read into locals first, because the views may only be touched on the
            // UI thread.
            new Thread(() => Login(userName, password, locationName, online)).Start();
        }

        /// <summary>
        /// Check the credentials with the API when online, else against the local user,
        /// then record the login and open the dashboard.
        /// </summary>
        private void Login(string userName, string password, string locationName, bool online)
        {
            var dbHelper = new DatabaseHelper();
            string error = null;
            try
            {
                if (online)
                {
                    // The out parameters are filled by the API login; only a Success answer stores
                    // the user and roles locally.
                    var response = new ApiClient(userName, password).Login(out User user, out List<UserRoleViewModel> roles);
                    if (response == ServerResponse.Success)
                        dbHelper.InsertOrUpdateUser(user, password, roles);
                    else
                        error = response == ServerResponse.InvalidCredentials ? "Invalid user name or password" : "Something went wrong! Please try again later.";
                }
                else if (!dbHelper.CheckUserExistsLocal(userName))
                    error = "Please connect to the Internet for your first login";
                else if (!dbHelper.ValidateLocalCredentials(userName, password))
                    error = "Invalid user name or password";

                // A null error means either path accepted the credentials.
                if (error == null)
                {
                    // With no GPS fix, the login is recorded at latitude 0, longitude 0.
                    var position = locationManager.GetLastKnownLocation(LocationManager.GpsProvider);
                    // The fourth argument fills UserLogin.OnlineLogin: 1 for an API login, 0 for a
                    // local one.
                    dbHelper.InsertLogin(userName, position?.Latitude ?? 0, position?.Longitude ?? 0, online ? 1 : 0, locationName);
                    // These are read after InsertOrUpdateUser, so an online login sees the freshly
                    // stored user and roles.
                    LoggedInUser user = dbHelper.GetUserVM(userName);
                    LoggedInLocation location = dbHelper.GetLocationVM(locationName);

                    var intent = new Intent(this, typeof(DashboardActivity));
                    intent.PutExtra("LocationName", location.LocationName);
                    intent.PutExtra("UserName", userName);
                    intent.PutExtra("Password", password);
                    intent.PutExtra("FirstName", user.FirstName);
                    intent.PutExtra("UserId", user.UserId);
                    intent.PutExtra("LocationType", location.LocationType);
                    intent.PutExtra("LocationId", location.LocationId);
                    intent.PutExtra("CanEnroll", user.CanEnroll);
                    // StartActivity must run on the UI thread. The activity is not finished, so it
                    // stays beneath the dashboard.
                    RunOnUiThread(() => StartActivity(intent));
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from the API call, becomes the generic message, and
                // no dashboard is opened.
                Log.Error("mpower Login", e.Message);
                error = "Something went wrong! Please try again later.";
            }

            // This runs on success too, so the button is enabled again when the user comes back to
            // this screen.
            RunOnUiThread(() =>
            {
                mProgressBar.Visibility = ViewStates.Gone;
                mLogin.Enabled = true;
                if (error != null)
                    Toast.MakeText(this, error, ToastLength.Long).Show();
            });
        }

        /// <summary>
        /// ActiveNetworkInfo is null when no network is active. A connected network alone does not
        /// prove that the API answers.
        /// </summary>
        bool InternetAvailable()
        {
            var connectivityManager = (Android.Net.ConnectivityManager)GetSystemService(Context.ConnectivityService);
            var networkInfo = connectivityManager.ActiveNetworkInfo;
            return networkInfo != null && networkInfo.IsConnected;
        }
    }
}
