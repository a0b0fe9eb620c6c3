/*
 * Supplies the rows of an Android list of pending encounters. The adapter keeps the caller's list
 * object rather than a copy, and Count and the indexer read it directly. GetView fills one
 * EncounterDetail row per position with the encounter's name, screening date and time, age,
 * hypertension and diabetes status, and phone number.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using zendavex.ViewModels;

namespace zendavex.droid.Activities
{
    public class EncounterListViewAdapter : BaseAdapter<PendingEncounter>
    {
        List<PendingEncounter> _pendingEncounters;
        Context _context;

        public EncounterListViewAdapter(Context context, List<PendingEncounter> pendingEncounters)
        {
            _pendingEncounters = pendingEncounters;
            _context = context;
        }

        public override PendingEncounter this[int position]
        {
            get
            {
                return _pendingEncounters[position];
            }
        }

        public override int Count
        {
            get
            {
                return _pendingEncounters.Count;
            }
        }

        /// <summary>
        /// The id is just the row position, so an id follows the position rather than a particular
        /// encounter when the list changes.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;

            // A new row is inflated only when Android passes no recycled view. Every field below
            // is rewritten on each call so that a reused row shows no stale data.
            if (view == null)
            {
                view = LayoutInflater.From(_context).Inflate
                    (Resource.Layout.EncounterDetail, null, false);
            }

            view.FindViewById<TextView>(Resource.Id.mFirstName).Text = _pendingEncounters[position].FirstName;
            view.FindViewById<TextView>(Resource.Id.mLastName).Text = _pendingEncounters[position].LastName;
            // The same ScreeningDate value feeds both the date label and the time label, each
            // formatted with the current culture's short pattern.
            view.FindViewById<TextView>(Resource.Id.mScreenDetailDate).Text = Convert.ToDateTime(_pendingEncounters[position].ScreeningDate).ToShortDateString();
            view.FindViewById<TextView>(Resource.Id.mScreeDetailTime).Text = Convert.ToDateTime(_pendingEncounters[position].ScreeningDate).ToShortTimeString();
            // An age of 42 is shown as "(42y)".
            view.FindViewById<TextView>(Resource.Id.mScreenDetailAge).Text = "(" + _pendingEncounters[position].Age + "y)";
            view.FindViewById<TextView>(Resource.Id.mHypertensionResult).Text = _pendingEncounters[position].HTNStatus;
            view.FindViewById<TextView>(Resource.Id.mDiabetesResult).Text = _pendingEncounters[position].DBStatus;
            view.FindViewById<TextView>(Resource.Id.mPhoneNo).Text = _pendingEncounters[position].PhoneNumber;
            return view;
        }
    }
}
