/*
 * Shows one referred client's details and records that client's enrollment at a facility. The
 * launching screen supplies the client id, location id and user name as intent extras. OnResume
 * loads the referral on a worker thread and fills the header views. The Enroll button checks the
 * date and file number, then a second worker thread saves them through ReferralManager. Views are
 * changed from worker threads only through RunOnUiThread. A successful save replaces the entry
 * form with a read-only summary, and a failed one re-enables the button for another try.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using zendavex.Business;
using zendavex.DataAccess;
using zendavex.ViewModels;
using System;
using System.Threading;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace zendavex.droid.Activities
{
    [Activity]
    public class EnrollActivity : AppCompatActivity
    {
        /// <summary>
        /// These identify the referral being enrolled and the facility location, copied from the
        /// launching intent in OnCreate. GetIntExtra falls back to 1 when either extra is absent.
        /// </summary>
        int _clientId;
        int _locationId;
        /// <summary>
        /// The user name is stored with the saved enrollment and is null when the intent carries no
        /// such extra.
        /// </summary>
        string _userName;
        TextView mClientName;
        TextView mClientPhoneNumber;
        TextView mClientReferredOn;
        EditText mEnrollmentDate;
        Button mEnroll;
        TextView mVoucherNumber;
        EditText mPatientFileNumber;
        ProgressBar mProgressBar;
        /// <summary>
        /// mDataBody holds the read-only summary shown after a successful save, and mEntryBody
        /// holds the input form that the summary replaces.
        /// </summary>
        LinearLayout mDataBody;
        TextView mEnrollmentDateText;
        TextView mFileNumberText;
        LinearLayout mEntryBody;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_enroll);
            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.Title = "Facility Enrollment";

            _clientId = Intent.GetIntExtra("clientId", 1);
            _locationId = Intent.GetIntExtra("locationId", 1);
            _userName = Intent.GetStringExtra("userName");
            mClientName = FindViewById<TextView>(Resource.Id.client_enroll);
            mClientPhoneNumber = FindViewById<TextView>(Resource.Id.phone);
            mClientReferredOn = FindViewById<TextView>(Resource.Id.referredon);
            mEnrollmentDate = FindViewById<EditText>(Resource.Id.enrollment_date);
            // The field starts at today's date, so an untouched form passes the date check.
            mEnrollmentDate.Click += MEnrollmentDate_Click;
            //set initial enrollment date
            mEnrollmentDate.Text = DateTime.Now.ToShortDateString();
            mEnroll = FindViewById<Button>(Resource.Id.enroll);
            mEnroll.Click += MEnroll_Click;
            mVoucherNumber = FindViewById<TextView>(Resource.Id.voucher_number_mini);
            mPatientFileNumber = FindViewById<EditText>(Resource.Id.patient_filenumber);
            mProgressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            mDataBody = FindViewById<LinearLayout>(Resource.Id.dataBody);
            mEnrollmentDateText = FindViewById<TextView>(Resource.Id.enrollment_date_text);
            mFileNumberText = FindViewById<TextView>(Resource.Id.file_number_text);
            mEntryBody = FindViewById<LinearLayout>(Resource.Id.entryBody);
        }

        /// <summary>
        /// Both checks run on the UI thread, so each failing check shows its own toast. Because
        /// &amp;&amp; short-circuits, the file number check and its toast are skipped when the date
        /// is already invalid.
        /// </summary>
        private void MEnroll_Click(object sender, System.EventArgs e)
        {
            //Trigger enroll processs only if enrollmaent date and file number are valid
            if (ValidateEnrollmentDate(mEnrollmentDate.Text) && ValidateFileNumber(mPatientFileNumber.Text))
            {
                //a second tap must not save the enrollment again
                mEnroll.Enabled = false;
                //burn Thread to do requests to API
                new Thread(Enroll).Start();
            }
        }

        /// <summary>
        /// This runs on the worker thread started by MEnroll_Click, so
        /// ReferralManager.SaveEnrollment is called off the UI thread, which stays free to draw the
        /// progress bar.
        /// </summary>
        private void Enroll()
        {
            //initiate progress indicator
            RunOnUiThread(() =>
            {
                mProgressBar.Visibility = ViewStates.Visible;
                mEnroll.Enabled = false;
            });


            // Save Enrollment
            var enrollment = new EnrollmentViewModel
            {
                ClientId = _clientId,
                EnrollmentDate = Convert.ToDateTime(mEnrollmentDate.Text.Trim()).Date,
                MFLCode = 0,
                LocationId = _locationId,
                PatientFileNumber = mPatientFileNumber.Text.Trim(),
                UserName = _userName
            };

            // The date is parsed again from the field text and cut to its date part, so the time
            // of day is never saved. MFLCode is always sent as 0. Only a true result counts as
            // success, and anything else takes the retry branch.
            if (ReferralManager.SaveEnrollment(enrollment))
            {
                // On success the form is swapped for the summary, which shows the saved date in
                // long form and the trimmed file number. The Enroll button stays disabled because
                // its form is hidden.
                RunOnUiThread(() =>
                {
                    mDataBody.Visibility = ViewStates.Visible;
                    mEnrollmentDateText.Text = enrollment.EnrollmentDate.ToLongDateString();
                    mFileNumberText.Text = enrollment.PatientFileNumber;
                    mEntryBody.Visibility = ViewStates.Gone;
                    mProgressBar.Visibility = ViewStates.Gone;
                });
            }
            else
            {
                // Failure undoes the disabled state set in MEnroll_Click and Enroll, so the user
                // can tap Enroll again with the same input.
                RunOnUiThread(() => {
                    mProgressBar.Visibility = ViewStates.Gone;
                    mEnroll.Enabled = true;
                    Toast.MakeText(this, "Something went wrong. Please try again.", ToastLength.Long).Show();
                });
            }

        }


        /// <summary>
        /// Validate Client File Number Input Text.
        /// Valid File Number is a string of at least 3 characters
        /// </summary>
        private bool ValidateFileNumber(string fileNumber)
        {
            // Length is counted before trimming, so "AB" fails with the toast and "ABC" passes
            // silently.
            if (fileNumber != string.Empty && fileNumber.Length >= 3)
                return true;

            Toast.MakeText(this, "A Valid File Number is Required", ToastLength.Long).Show();
            return false;
        }

        /// <summary>
        /// Validate Client Enrollment Date.
        /// Valid Date is less than or equal to current date
        /// </summary>
        private bool ValidateEnrollmentDate(string enrollmentDate)
        {
            // Only calendar dates are compared, so today passes at any time of day. A date one day
            // after today shows the toast. Text that Convert.ToDateTime cannot parse lands in the
            // catch, which shows the same toast and also logs under the tag mpower.
            try
            {
                if (Convert.ToDateTime(enrollmentDate.Trim()).Date <= DateTime.Now.Date)
                    return true;

                Toast.MakeText(this, "A Valid Enrollment Date is Required", ToastLength.Long).Show();
                return false;
            }
            catch (Exception e)
            {
                Toast.MakeText(this, "A Valid Enrollment Date is Required", ToastLength.Long).Show();
                Log.Error("mpower", e.Message);
                return false;
            }

        }

        /// <summary>
        /// The picker callback writes the chosen date with ToShortDateString, the same
        /// current-culture form that Convert.ToDateTime parses back in ValidateEnrollmentDate and
        /// Enroll.
        /// </summary>
        private void MEnrollmentDate_Click(object sender, System.EventArgs e)
        {
            //Launch date picker fragment
            DatePickerFragment frag = DatePickerFragment.NewInstance(delegate (DateTime time)
            {
                mEnrollmentDate.Text = time.ToShortDateString();
            });

            frag.Show(FragmentManager, DatePickerFragment.TAG);
        }

        /// <summary>
        /// The referral is reloaded each time the activity returns to the foreground, including
        /// right after OnCreate, on a new worker thread each time.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            //Burn new Thread to get Referral Details
            new Thread(() => GetReferral(_clientId)).Start();
        }

        /// <summary>
        /// Method to run on Thread
        /// </summary>
        /// <param name="clientId"></param>
        private void GetReferral(int clientId)
        {
            // The fetch runs on the worker thread, and only the view updates are posted to the UI
            // thread. The full name joins first and last name with one space, and ReferredOn is
            // converted to a DateTime before it is shown as a long date.
            var referral = ReferralManager.GetReferral(clientId);
            //Load the Referral Details onto UI in a Thread-safe manner
            RunOnUiThread(
                () =>
                {
                    mClientName.Text = referral.FirstName + " " + referral.LastName;
                    mClientPhoneNumber.Text = referral.PhoneNumber;
                    mClientReferredOn.Text = Convert.ToDateTime(referral.ReferredOn).ToLongDateString();
                    mVoucherNumber.Text = referral.VoucherNumber;
                });
        }
    }
}
