/*
 * Lists the encounters that are not yet uploaded. The list is reloaded on a background thread each
 * time the screen resumes, so it also refreshes on return from another screen.
 */
using System.Threading;
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;
using zendavex.Business;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace zendavex.droid.Activities
{
    [Activity]
    public class PendingEncountersActivity : AppCompatActivity
    {
        ListView mEncounterList;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_pending_encounters);
            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.Title = "Pending Encounters";
            mEncounterList = FindViewById<ListView>(Resource.Id.mEncounterList);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The encounters are loaded off the UI thread, and the adapter is set through
            // RunOnUiThread because views belong to the UI thread.
            new Thread(() =>
            {
                var pendingEncounters = new ScreeningEncounterManager().GetPendingEncounters();
                RunOnUiThread(() => mEncounterList.Adapter = new EncounterListViewAdapter(this, pendingEncounters));
            }).Start();
        }
    }
}
