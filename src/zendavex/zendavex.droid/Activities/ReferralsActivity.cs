/*
 * Lists the pending referrals for one facility location and opens enrollment for the one tapped.
 * Location, user name and password arrive as intent extras and are kept across activity recreation
 * through the saved instance state. OnResume loads pending referrals through ReferralManager on a
 * worker thread. The refresh menu item first pulls new referrals from the API with the stored
 * credentials when a network is connected, then reloads the same list. Both paths hand the result
 * to the facilityReferrals field and to a new ReferralListViewAdapter together on the UI thread.
 */
using Android.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using zendavex.Business;
using zendavex.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace zendavex.droid.Activities
{
    [Activity]
    public class ReferralsActivity : AppCompatActivity
    {
        /// <summary>
        /// These session values come from the intent, or from the saved bundle when the activity is
        /// recreated. The only call that receives _password is GetReferralsFromApi.
        /// </summary>
        int _locationId;
        string _userName;
        string _password;
        ListView mFacilityReferralsListView;
        /// <summary>
        /// This holds the list the current adapter shows, and item clicks index into it by
        /// position, so it is replaced in the same UI-thread action as the adapter. It stays null
        /// until the first load finishes.
        /// </summary>
        List<FacilityReferral> facilityReferrals;
        ProgressBar mProgressBar;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_referrals);
            _locationId = Intent.GetIntExtra("locationId", 1);
            _userName = Intent.GetStringExtra("userName");
            _password= Intent.GetStringExtra("password");

            // A non-null bundle means the activity is being recreated, so the saved values
            // override the intent extras, using the keys written in OnSaveInstanceState.
            if(savedInstanceState != null)
            {
                _userName= savedInstanceState.GetString("_userName");
                _password = savedInstanceState.GetString("_password");
                _locationId= savedInstanceState.GetInt("_locationId");
            }
            
            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.Title = "Referrals";
            mFacilityReferralsListView = FindViewById<ListView>(Resource.Id.facility_referrals_listView);
            mProgressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);

            //Attach ListView Click Event Handler
            mFacilityReferralsListView.ItemClick += MFacilityReferralsListView_ItemClick;
        }

        private void MFacilityReferralsListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // e.Position matches a row of facilityReferrals because the list and its adapter are
            // always set together. EnrollActivity receives the location and user name but not the
            // password.
            Android.Content.Intent i = new Android.Content.Intent(this, typeof(EnrollActivity));
            //Pass clientId to EnrollActivity
            i.PutExtra("clientId", facilityReferrals[e.Position].ClientId);
            i.PutExtra("locationId", _locationId);
            i.PutExtra("userName", _userName);

            StartActivity(i);
        }

        /// <summary>
        /// This runs on every return to the foreground, so coming back from EnrollActivity reloads
        /// the pending list without the API pull that refresh performs.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            //Burn a thread to get Pending Referrals from DB
            new Thread(() => GetPendingReferrals(_locationId)).Start();
        }

        /// <summary>
        /// These keys must match the ones read back in OnCreate, or a recreated activity loses its
        /// location and credentials.
        /// </summary>
        protected override void OnSaveInstanceState(Android.OS.Bundle outState)
        {
            outState.PutInt("_locationId", _locationId);
            outState.PutString("_userName", _userName);
            outState.PutString("_password", _password);
            base.OnSaveInstanceState(outState);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            //Inflate the referrals menu
            MenuInflater.Inflate(Resource.Menu.menu_referrals, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Refresh runs on a worker thread because it may call the API. The item is still
            // passed to the base handler afterwards.
            switch(item.ItemId)
            {
                case Resource.Id.action_refresh:
                    {
                        new Thread(RefreshReferrals).Start();
                        break;
                    }

            }
            return base.OnOptionsItemSelected(item);
        }

        private void RefreshReferrals()
        {
            //Run on UI
            RunOnUiThread(() => mProgressBar.Visibility = ViewStates.Visible);
            // Without a connection the API pull is skipped and the list is rebuilt from
            // GetPendingReferrals alone, so refresh still shows the stored referrals offline. An
            // exception from either call shows one toast, and finally hides the progress bar on
            // every path.
            try
            {
                if(InternetAvailable())
                    ReferralManager.GetReferralsFromApi(_locationId, _userName, _password);
                //Get Pending Referrals from DB
                var referrals = ReferralManager.GetPendingReferrals(_locationId);
                //Push data to mobile UI, with the list that a tap reads
                var listAdapter = new ReferralListViewAdapter(this, referrals);
                // The field and the adapter change in one UI-thread action, so a tap can never
                // index a list other than the one displayed.
                RunOnUiThread(() =>
                {
                    facilityReferrals = referrals;
                    mFacilityReferralsListView.Adapter = listAdapter;
                });
            }
            catch (Exception e)
            {
                Log.Error("mpower GetPendingReferrals", e.Message);
                RunOnUiThread(() => Toast.MakeText(this, "Something went wrong! Please try again later.", ToastLength.Long).Show());
            }
            finally
            {
                //Update UI
                RunOnUiThread(() => mProgressBar.Visibility = ViewStates.Gone);
            }
        }

        /// <summary>
        /// This does the same load and error handling as RefreshReferrals, minus the API pull.
        /// </summary>
        private void GetPendingReferrals(int locationId)
        {
            //Run on UI
            RunOnUiThread(() => mProgressBar.Visibility = ViewStates.Visible);

            try
            {
                //Get Pending Referrals from DB
                var referrals = ReferralManager.GetPendingReferrals(_locationId);
                //Push data to mobile UI, with the list that a tap reads
                var listAdapter = new ReferralListViewAdapter(this, referrals);
                RunOnUiThread(() =>
                {
                    facilityReferrals = referrals;
                    mFacilityReferralsListView.Adapter = listAdapter;
                });
            }
            catch (Exception e)
            {
                Log.Error("mpower GetPendingReferrals", e.Message);
                RunOnUiThread(() => Toast.MakeText(this, "Something went wrong! Please try again later.", ToastLength.Long).Show());
            }
            finally
            {
                //Update UI
                RunOnUiThread(() => mProgressBar.Visibility = ViewStates.Gone);
            }
            
        }

        /// <summary>
        /// No active network, or one that is not connected, counts as offline. Only the connection
        /// state is checked, not whether the API answers.
        /// </summary>
        bool InternetAvailable()
        {
            var connectivityManager = (Android.Net.ConnectivityManager)GetSystemService(Android.Content.Context.ConnectivityService);
            //Check for Internet Connection
            var networkInfo = connectivityManager.ActiveNetworkInfo;
            if (networkInfo == null || networkInfo.IsConnected == false)
                return false;
            else
                return true;
        }
    }

    /// <summary>
    /// Binds a referral list to list_item_referral rows showing first name, last name and phone
    /// number. It keeps the list it was given, and ReferralsActivity builds a new adapter for each
    /// load.
    /// </summary>
    public class ReferralListViewAdapter : BaseAdapter<FacilityReferral>
    {
        List<FacilityReferral> _facilityReferrals;
        Android.Content.Context _context;
        public ReferralListViewAdapter(Android.Content.Context context, List<FacilityReferral> facilityReferrals)
        {
            _facilityReferrals = facilityReferrals;
            _context = context;
        }

        public override FacilityReferral this[int position] => _facilityReferrals[position];

        public override int Count => _facilityReferrals.Count;

        /// <summary>
        /// Row ids are plain positions, so an id does not follow a referral across reloads.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }


        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row is reused when the ListView supplies one, and a new row is inflated
            // otherwise. All three text fields are set on both paths, so a reused row never keeps
            // text from its previous referral.
            var view = convertView;
            if (view == null)
                view = Android.Views.LayoutInflater.From(_context).Inflate(Resource.Layout.list_item_referral, null, false);

            var firstName = view.FindViewById<TextView>(Resource.Id.first_name_mini);
            var lastName = view.FindViewById<TextView>(Resource.Id.last_name_mini);
            var phoneNo = view.FindViewById<TextView>(Resource.Id.phone_mini);

            firstName.Text = _facilityReferrals[position].FirstName;
            lastName.Text = _facilityReferrals[position].LastName;
            phoneNo.Text = _facilityReferrals[position].PhoneNumber;

            return view;
        }
    }
}
