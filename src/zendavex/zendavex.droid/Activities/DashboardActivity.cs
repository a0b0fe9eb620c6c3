/*
 * Runs the Android dashboard screen. It shows upload counts, the number of pending encounters and
 * a month-to-date summary of screening results. From it the user can upload data, refresh facility
 * data, and open the screening or enrollment flow through an expanding floating action button.
 * User and location values come from the launching Intent, or from the saved Bundle when the
 * activity is recreated. Data loading runs on plain background threads that post their view
 * changes through RunOnUiThread. The _uploading flag is shared between the UI thread and the
 * upload thread, so a refresh that finishes during an upload does not bring the controls back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using zendavex.Business;
using zendavex.ServiceAccess;
using zendavex.ViewModels;
using ToolBar = Android.Support.V7.Widget.Toolbar;

namespace zendavex.droid.Activities
{
    [Activity()]
    public class DashboardActivity : AppCompatActivity
    {
        /// <summary>
        /// fabMain expands and collapses fabScreen and fabEnroll. The four animations are loaded
        /// once in OnCreate and reused on every toggle.
        /// </summary>
        private FloatingActionButton fabMain;
        private Animation fabRotateClockwise;
        private Animation fabRotateAntiClockwise;
        private FloatingActionButton fabScreen;
        private Animation fabOpenAnimation;
        private Animation fabCloseAnimation;
        private FloatingActionButton fabEnroll;

        /// <summary>
        /// Login and location context for this screen. These values are passed on to UploadManager,
        /// Setup and the activities started from here, and are written to the Bundle in
        /// OnSaveInstanceState.
        /// </summary>
        private string _userName;
        private string _password;
        private string _locationName;
        private string _userFirstName;

        /// <summary>
        /// Defaults to 1 when the Intent has no "UserId" extra; _locationId follows the same rule.
        /// </summary>
        private int _userId;
        private string _locationType;
        private int _locationId;
        /// <summary>
        /// Enrollment is offered only when this is true and _locationType equals "health facility"
        /// with case ignored.
        /// </summary>
        private bool _canEnroll;

        /// <summary>
        /// Upload panel views. UploadClients and UpdateDashboard switch the progress bar and the
        /// upload button between visible and hidden.
        /// </summary>
        private LinearLayout mUploadDetail;
        private ProgressBar mUploadProgressBar;
        private TextView mUploadProgressText;
        private TextView mCompletedUpload;
        private TextView mFailedUpload;
        private TextView mReadyForUpload;
        private TextView mLocation;
        private TextView mUserFirstName;
        private ImageButton mUpload;
        private ImageButton mPendingEncountersButton;
        private TextView mPendingEncounters;

        /// <summary>
        /// Month-to-date counts split by sex for the hypertension and diabetes categories, filled
        /// by UpdateSummary.
        /// </summary>
        private TextView mSummaryMonth;
        private TextView mSummaryFemaleScreenedHTN;
        private TextView mSummaryMaleScreenedHTN;
        private TextView mSummaryFemalePreHTN;
        private TextView mSummaryMalePreHTN;
        private TextView mSummaryFemaleHTN;
        private TextView mSummaryMaleHTN;
        private TextView mSummaryFemaleScreenedDM;
        private TextView mSummaryMaleScreenedDM;
        private TextView mSummaryFemalePreDM;
        private TextView mSummaryMalePreDM;
        private TextView mSummaryFemaleDM;
        private TextView mSummaryMaleDM;
        /// <summary>
        /// Tracks which secondary buttons are showing; FabMain_Click reads these flags to choose
        /// between opening and closing the menu.
        /// </summary>
        private bool screenButtonOpen;
        private bool enrollButtonOpen;
        /// <summary>
        /// Set on the UI thread in Upload and cleared on the upload thread; the finally block of
        /// UpdateDashboard reads it.
        /// </summary>
        private bool _uploading;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Dashboard);

            ToolBar toolbar = FindViewById<ToolBar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.Title = "Dashboard";

            fabMain = FindViewById<FloatingActionButton>(Resource.Id.fabMain);
            fabRotateClockwise = AnimationUtils.LoadAnimation(ApplicationContext, Resource.Animation.fabrotclock);
            fabRotateAntiClockwise = AnimationUtils.LoadAnimation(ApplicationContext, Resource.Animation.fabrotanticlock);
            fabOpenAnimation = AnimationUtils.LoadAnimation(ApplicationContext, Resource.Animation.fabopen);
            fabCloseAnimation = AnimationUtils.LoadAnimation(ApplicationContext, Resource.Animation.fabclose);

            fabMain.Click += FabMain_Click;

            fabScreen = FindViewById<FloatingActionButton>(Resource.Id.fabScreen);
            fabScreen.Click += FabScreen_Click;

            fabEnroll = FindViewById<FloatingActionButton>(Resource.Id.fabEnroll);
            fabEnroll.Click += FabEnroll_Click;


            mUpload = FindViewById<ImageButton>(Resource.Id.mUpload);
            mUpload.Click += MUpload_Click;


            // Intent extras are read first. Missing integers become 1 and a missing CanEnroll
            // becomes false.
            _locationName = Intent.GetStringExtra("LocationName");
            _userName = Intent.GetStringExtra("UserName");
            _password = Intent.GetStringExtra("Password");
            _userFirstName = Intent.GetStringExtra("FirstName");
            _userId = Intent.GetIntExtra("UserId", 1);
            _locationType = Intent.GetStringExtra("LocationType");
            _locationId = Intent.GetIntExtra("LocationId", 1);
            _canEnroll = Intent.GetBooleanExtra("CanEnroll", false);

            // When the activity is recreated, the Bundle values replace the Intent values. The
            // keys must match those written in OnSaveInstanceState. A key missing from the Bundle
            // gives null, 0 or false, not the Intent value.
            if (savedInstanceState != null)
            {
                _locationName = savedInstanceState.GetString("_locationName");
                _userName = savedInstanceState.GetString("_userName");
                _password = savedInstanceState.GetString("_password");
                _userFirstName = savedInstanceState.GetString("_userFirstName");
                _userId = savedInstanceState.GetInt("_userId");
                _locationType = savedInstanceState.GetString("_locationType");
                _locationId = savedInstanceState.GetInt("_locationId");
                _canEnroll = savedInstanceState.GetBoolean("_canEnroll");
            }

            // The click handler attached here has an empty body, so tapping the panel has no
            // effect.
            mUploadDetail = FindViewById<LinearLayout>(Resource.Id.mUploadDetail);
            mUploadDetail.Click += MUploadDetail_Click;

            mUploadProgressBar = FindViewById<ProgressBar>(Resource.Id.mUploadProgress);
            mUploadProgressText = FindViewById<TextView>(Resource.Id.mUploadDetailProgressInfo);
            mCompletedUpload = FindViewById<TextView>(Resource.Id.mUploadDetailComplete);
            mFailedUpload = FindViewById<TextView>(Resource.Id.mUploadDetailFailed);
            mReadyForUpload = FindViewById<TextView>(Resource.Id.mUploadDetailReady);

            mLocation = FindViewById<TextView>(Resource.Id.mLocationName);
            mUserFirstName = FindViewById<TextView>(Resource.Id.mUserFirstName);

            mPendingEncounters = FindViewById<TextView>(Resource.Id.mPendingReviewCount);
            mPendingEncountersButton = FindViewById<ImageButton>(Resource.Id.mPendingReviewBtn);
            mPendingEncountersButton.Click += MPendingEncountersButton_Click;

            mSummaryMonth = FindViewById<TextView>(Resource.Id.mSummaryMonth);
            mSummaryFemaleScreenedHTN = FindViewById<TextView>(Resource.Id.mSummaryFemaleScreenedHTN);
            mSummaryMaleScreenedHTN = FindViewById<TextView>(Resource.Id.mSummaryMaleScreenedHTN);
            mSummaryFemalePreHTN = FindViewById<TextView>(Resource.Id.mSummaryFemalePreHTN);
            mSummaryMalePreHTN = FindViewById<TextView>(Resource.Id.mSummaryMalePreHTN);
            mSummaryFemaleHTN = FindViewById<TextView>(Resource.Id.mSummaryFemaleHTN);
            mSummaryMaleHTN = FindViewById<TextView>(Resource.Id.mSummaryMaleHTN);
            mSummaryFemaleScreenedDM = FindViewById<TextView>(Resource.Id.mSummaryFemaleScreenedDM);
            mSummaryMaleScreenedDM = FindViewById<TextView>(Resource.Id.mSummaryMaleScreenedDM);
            mSummaryFemalePreDM = FindViewById<TextView>(Resource.Id.mSummaryFemalePreDM);
            mSummaryMalePreDM = FindViewById<TextView>(Resource.Id.mSummaryMalePreDM);
            mSummaryFemaleDM = FindViewById<TextView>(Resource.Id.mSummaryFemaleDM);
            mSummaryMaleDM = FindViewById<TextView>(Resource.Id.mSummaryMaleDM);

            mLocation.Text = _locationName;
            mUserFirstName.Text = " " + _userFirstName;
            // Loading runs on a new thread because the manager calls are synchronous. On first
            // display, OnResume also starts its own UpdateDashboard thread after this one.
            var t1 = new Thread(UpdateDashboard);
            t1.Start();
        }

        private void MPendingEncountersButton_Click(object sender, EventArgs e)
        {
            // The pending review screen receives the ids under lower-case keys "userId" and
            // "locationId".
            var intent = new Intent(this, typeof(PendingEncountersActivity));
            intent.PutExtra("userId", _userId);
            intent.PutExtra("locationId", _locationId);
            StartActivity(intent);
        }

        private void MUpload_Click(object sender, EventArgs e)
        {
            Upload();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.Dashboard, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Only the refresh item is handled here; every selection is still passed to the base
        /// class.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.mRefresh)
            {
                Refresh();
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Refresh only fetches health facilities through Setup on a background thread. It does not
        /// reload the dashboard counts and shows no message when it finishes.
        /// </summary>
        private void Refresh()
        {
            if (InternetAvailable())
            {
                Toast.MakeText(this, "Refreshing", ToastLength.Long).Show();
                new Thread(RunBackgroundTasks).Start();
            }
            else
            {
                Toast.MakeText(this, "Please connect to the Internet then try again", ToastLength.Long).Show();
            }
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // Keys carry a leading underscore and must match the reads in OnCreate. The password
            // is stored along with the other values.
            outState.PutString("_userName", _userName);
            outState.PutString("_password", _password);
            outState.PutString("_locationName", _locationName);
            outState.PutString("_locationType", _locationType);
            outState.PutInt("_locationId", _locationId);
            outState.PutInt("_userId", _userId);
            outState.PutString("_userFirstName", _userFirstName);
            outState.PutBoolean("_canEnroll", _canEnroll);

            Log.Debug(GetType().FullName, "Saving State");
            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// Runs every time the screen comes back into view, for example after returning from
        /// screening. This reloads the counts that the other screens may have changed.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            var t1 = new Thread(UpdateDashboard);
            t1.Start();

        }

        private void MUploadDetail_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Returns false when there is no active network, because ActiveNetworkInfo is then null.
        /// Returns false also when a network exists but is not connected.
        /// </summary>
        private bool InternetAvailable()
        {
            ConnectivityManager connectivityManager = (ConnectivityManager)GetSystemService(Context.ConnectivityService);
            NetworkInfo activeConnection = connectivityManager.ActiveNetworkInfo;
            return (activeConnection != null) && activeConnection.IsConnected;
        }

        private void Upload()
        {
            if (InternetAvailable())
            {
                //no second upload and no refresh shows the upload button until this one ends
                _uploading = true;
                mUpload.Visibility = ViewStates.Gone;
                var t1 = new Thread(UploadClients);
                t1.Start();
            }
            else
            {
                Toast.MakeText(this, "Please connect to the Internet then try again", ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Runs on the background thread started by Upload. It hides the upload button, shows the
        /// progress bar and disables fabMain on the UI thread. It then runs UploadAll synchronously
        /// on this thread.
        /// </summary>
        private void UploadClients()
        {
            RunOnUiThread(() =>
            {
                mUpload.Visibility = ViewStates.Gone;
                mUploadProgressBar.Visibility = ViewStates.Visible;
                mUploadProgressText.Text = "Uploading data. Please wait...";
                fabMain.Enabled = false;
            });

            UploadManager um = new UploadManager(_userName, _password);
            um.UploadAll();
            // The flag is cleared before UpdateDashboard is called, so that method's finally block
            // shows the upload button and enables fabMain again.
            _uploading = false;

            //Update the progress
            UpdateDashboard();
        }

        /// <summary>
        /// Called only off the UI thread. It shows progress first, then fetches upload statistics
        /// and pending encounters, posts the counts, and fills the monthly summary. Any exception
        /// is logged and reported with a toast. The finally block then restores the controls.
        /// </summary>
        private void UpdateDashboard()
        {
            try
            {
                RunOnUiThread(() =>
                {
                    //Update upload summary
                    mUpload.Visibility = ViewStates.Gone;
                    mUploadProgressBar.Visibility = ViewStates.Visible;
                    mUploadProgressText.Text = "Refreshing upload statistics. Please wait.";
                    fabMain.Enabled = false;
                });

                // A new UploadManager is made on each call with the stored credentials. Its
                // statistics supply the completed, failed and ready counts shown below.
                UploadManager um = new UploadManager(_userName, _password);
                UploadStatistics uploadStatistics = um.GetStatistics();

                ScreeningEncounterManager sem = new ScreeningEncounterManager();
                List<PendingEncounter> pendingEncounters = sem.GetPendingEncounters();

                RunOnUiThread(() =>
                {
                    mUploadProgressText.Text = string.Empty;
                    mCompletedUpload.Text = uploadStatistics.CompletedUpload.ToString();
                    mFailedUpload.Text = uploadStatistics.FailedUpload.ToString();
                    mReadyForUpload.Text = uploadStatistics.ReadyToUpload.ToString();
                    // The pending count is shown with a leading space, as the first name is in
                    // OnCreate.
                    mPendingEncounters.Text = " " + pendingEncounters.Count.ToString();
                });

                UpdateSummary();
            }
            catch (Exception ex)
            {
                Log.Error("cyberen, UpdateDashhoard", ex.Message);

                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, "Something went wrong! Please try again later.", ToastLength.Long).Show();
                });
            }
            finally
            {
                // This runs after both success and failure. Example: an upload starts while a
                // refresh started by OnResume is still running. When that refresh ends, _uploading
                // is true, so the progress bar stays visible and fabMain stays disabled. The
                // UpdateDashboard call at the end of UploadClients later finds the flag false and
                // restores both.
                RunOnUiThread(() =>
                {
                    if (_uploading)
                        return;
                    fabMain.Enabled = true;
                    mUploadProgressBar.Visibility = ViewStates.Invisible;
                    mUpload.Visibility = ViewStates.Visible;
                });
            }
        }

        /// <summary>
        /// Builds the range from the first day of the current month at midnight up to now. Example:
        /// on 15 March at 10:30 it asks for 1 March 00:00 through 15 March 10:30, and the header
        /// reads "MARCH". Invariant culture keeps the month name in English whatever the device
        /// locale is.
        /// </summary>
        private void UpdateSummary()
        {
            var thisMonth = DateTime.Now.ToString("MMMM", System.Globalization.CultureInfo.InvariantCulture);
            var startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            MonthToDateSummary mds = DashboardManager.GetMonthToDateSummary(startDate, DateTime.Now);

            RunOnUiThread(() =>
            {
                mSummaryMonth.Text = thisMonth.ToUpper();
                mSummaryFemaleScreenedHTN.Text = mds.FemaleScreenedHypertension.ToString();
                mSummaryMaleScreenedHTN.Text = mds.MaleScreenedHypertension.ToString();
                mSummaryFemalePreHTN.Text = mds.FemalePreHypertensive.ToString();
                mSummaryMalePreHTN.Text = mds.MalePreHypertensive.ToString();
                mSummaryFemaleHTN.Text = mds.FemaleHypertensive.ToString();
                mSummaryMaleHTN.Text = mds.MaleHypertensive.ToString();
                mSummaryFemaleScreenedDM.Text = mds.FemaleScreenedDiabetes.ToString();
                mSummaryMaleScreenedDM.Text = mds.MaleScreenedDiabetes.ToString();
                mSummaryFemalePreDM.Text = mds.FemalePreDiabetic.ToString();
                mSummaryMalePreDM.Text = mds.MalePreDiabetic.ToString();
                mSummaryFemaleDM.Text = mds.FemaleDiabetic.ToString();
                mSummaryMaleDM.Text = mds.MaleDiabetic.ToString();
            });
        }

        /// <summary>
        /// Runs on the thread started by Refresh. Nothing here catches exceptions or updates the
        /// UI.
        /// </summary>
        private void RunBackgroundTasks()
        {
            var setup = new Setup(_userName, _password);
            setup.GetHealthFacilities();
        }

        private void FabEnroll_Click(object sender, EventArgs e)
        {
            // Tapping enroll collapses the whole menu before any navigation. The menu closes even
            // when the condition below fails.
            fabMain.StartAnimation(fabRotateAntiClockwise);

            if (screenButtonOpen)
            {
                fabScreen.StartAnimation(fabCloseAnimation);
                fabScreen.Visibility = ViewStates.Gone;
                screenButtonOpen = false;
            }

            fabEnroll.StartAnimation(fabCloseAnimation);
            fabEnroll.Visibility = ViewStates.Gone;
            enrollButtonOpen = false;

            // The same condition FabMain_Click uses to show this button is checked again, so
            // navigation happens only when enrollment is allowed. ToLower makes the match ignore
            // case, so "Health Facility" also passes.
            if (_locationType.ToLower() == "health facility" && _canEnroll)
            {
                // ReferralsActivity receives the location id and the credentials under lower-case
                // keys.
                var intent = new Intent(this, typeof(ReferralsActivity));
                intent.PutExtra("locationId", _locationId);
                intent.PutExtra("userName", _userName);
                intent.PutExtra("password", _password);
                StartActivity(intent);
            }
        }

        /// <summary>
        /// Collapses both secondary buttons and opens the screening flow. This is the same path
        /// whether or not the enroll button was showing.
        /// </summary>
        private void FabScreen_Click(object sender, EventArgs e)
        {
            fabMain.StartAnimation(fabRotateAntiClockwise);
            fabScreen.StartAnimation(fabCloseAnimation);
            this.fabScreen.Visibility = ViewStates.Gone;
            screenButtonOpen = false;
            if (enrollButtonOpen)
            {
                fabEnroll.StartAnimation(fabCloseAnimation);
                fabEnroll.Visibility = ViewStates.Gone;
                enrollButtonOpen = false;
            }

            var intent = new Intent(this, typeof(ScreenFlowActivity));
            intent.PutExtra("userId", _userId);
            intent.PutExtra("locationId", _locationId);
            StartActivity(intent);
        }

        /// <summary>
        /// Toggles the menu. If either secondary button is open, it rotates fabMain anticlockwise
        /// and closes whatever is open. Otherwise it rotates fabMain clockwise, always shows the
        /// screen button, and shows the enroll button only when enrollment is allowed. Both flags
        /// are reset together on close, so the next tap opens the menu again.
        /// </summary>
        private void FabMain_Click(object sender, EventArgs e)
        {
            if (screenButtonOpen || enrollButtonOpen)
            {
                fabMain.StartAnimation(fabRotateAntiClockwise);
                if (screenButtonOpen)
                {
                    fabScreen.StartAnimation(fabCloseAnimation);
                    fabScreen.Visibility = ViewStates.Gone;
                }

                if (enrollButtonOpen)
                {
                    fabEnroll.StartAnimation(fabCloseAnimation);
                    fabEnroll.Visibility = ViewStates.Gone;
                }

                screenButtonOpen = false;
                enrollButtonOpen = false;
            }
            else
            {
                fabMain.StartAnimation(fabRotateClockwise);
                fabScreen.Visibility = ViewStates.Visible;
                fabScreen.StartAnimation(fabOpenAnimation);
                screenButtonOpen = true;

                if (_locationType.ToLower() == "health facility" && _canEnroll)
                {
                    fabEnroll.Visibility = ViewStates.Visible;
                    fabEnroll.StartAnimation(fabOpenAnimation);
                    enrollButtonOpen = true;
                }
            }
        }
    }
}
