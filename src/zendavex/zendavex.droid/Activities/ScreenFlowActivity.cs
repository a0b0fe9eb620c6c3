/*
 * _section, numbered 1 to 5, drives the flow. MNext_Click calls the save method for the current
 * section and, only when it returns true, advances and records progress with
 * UpdateEncounterProgress. After the last section it marks the encounter ready for upload and
 * closes. The client section creates the person and the encounter, and every later save uses their
 * ids, so sections must be saved in order. Section, ids and reading count are carried through the
 * instance state bundle when the activity is recreated.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using zendavex.Business;
using zendavex.DataAccess;
using zendavex.Models;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace zendavex.droid.Activities
{
    /// <summary>
    /// One screening encounter, section by section: client, history, blood pressure, blood sugar, referral.
    /// Each section is saved when the worker moves on.
    /// </summary>
    [Activity]
    public class ScreenFlowActivity : AppCompatActivity
    {
        /// <summary>
        /// First spinner entry; SaveReferral compares the selected text against it.
        /// </summary>
        const string NoReferral = "No referral";
        /// <summary>
        /// Indexed by _section - 1; its order must match mSections and the switch in MNext_Click.
        /// </summary>
        static readonly string[] SectionTitles = { "Client", "History", "Blood Pressure", "Blood Sugar", "Referral" };

        int _userId;
        int _locationId;
        int _section = 1;
        /// <summary>
        /// These stay 0 until SaveClient stores the person and the encounter.
        /// </summary>
        int _personId;
        int _encounterId;
        /// <summary>
        /// Number of blood pressure readings saved so far. The next reading gets _bpSequence + 1,
        /// so the sequences run 1, 2, 3.
        /// </summary>
        int _bpSequence;
        DatabaseHelper _dbHelper = new DatabaseHelper();

        LinearLayout[] mSections;
        EditText mFirstName;
        EditText mLastName;
        EditText mYearOfBirth;
        Spinner mSex;
        CheckBox mPregnant;
        EditText mPhoneNumber;
        EditText mNationalId;
        EditText mOpdNumber;
        CheckBox mTobaccoUse;
        CheckBox mAlcoholUse;
        CheckBox mHealthyDiet;
        CheckBox mPhysicalActivity;
        CheckBox mKnownHypertensive;
        CheckBox mHypertensionTreatment;
        CheckBox mKnownDiabetic;
        CheckBox mDiabetesTreatment;
        EditText mHeight;
        EditText mWeight;
        TextView mBPReadings;
        EditText mBPSystolic;
        EditText mBPDiastolic;
        EditText mHoursLastMeal;
        EditText mBloodSugar;
        CheckBox mNoKit;
        CheckBox mClientDeclined;
        Spinner mReferralFacility;
        EditText mVoucherNumber;
        Button mNext;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_screen_flow);
            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            // A missing extra falls back to 1.
            _userId = Intent.GetIntExtra("userId", 1);
            _locationId = Intent.GetIntExtra("locationId", 1);
            // On recreation, for example after rotation, this restores the position and ids.
            // Without it the flow would restart at section 1 and later saves would use PersonId 0.
            if (savedInstanceState != null)
            {
                _section = savedInstanceState.GetInt("_section");
                _personId = savedInstanceState.GetInt("_personId");
                _encounterId = savedInstanceState.GetInt("_encounterId");
                _bpSequence = savedInstanceState.GetInt("_bpSequence");
            }

            // Position i holds section i + 1, in the same order as SectionTitles.
            mSections = new[] { Resource.Id.section_client, Resource.Id.section_history, Resource.Id.section_bp, Resource.Id.section_bs, Resource.Id.section_referral }
                .Select(id => FindViewById<LinearLayout>(id)).ToArray();
            mFirstName = FindViewById<EditText>(Resource.Id.first_name);
            mLastName = FindViewById<EditText>(Resource.Id.last_name);
            mYearOfBirth = FindViewById<EditText>(Resource.Id.year_of_birth);
            mSex = FindViewById<Spinner>(Resource.Id.sex);
            mPregnant = FindViewById<CheckBox>(Resource.Id.pregnant);
            mPhoneNumber = FindViewById<EditText>(Resource.Id.phone_number);
            mNationalId = FindViewById<EditText>(Resource.Id.national_id);
            mOpdNumber = FindViewById<EditText>(Resource.Id.opd_number);
            mTobaccoUse = FindViewById<CheckBox>(Resource.Id.tobacco_use);
            mAlcoholUse = FindViewById<CheckBox>(Resource.Id.alcohol_use);
            mHealthyDiet = FindViewById<CheckBox>(Resource.Id.healthy_diet);
            mPhysicalActivity = FindViewById<CheckBox>(Resource.Id.physical_activity);
            mKnownHypertensive = FindViewById<CheckBox>(Resource.Id.known_hypertensive);
            mHypertensionTreatment = FindViewById<CheckBox>(Resource.Id.hypertension_treatment);
            mKnownDiabetic = FindViewById<CheckBox>(Resource.Id.known_diabetic);
            mDiabetesTreatment = FindViewById<CheckBox>(Resource.Id.diabetes_treatment);
            mHeight = FindViewById<EditText>(Resource.Id.height);
            mWeight = FindViewById<EditText>(Resource.Id.weight);
            mBPReadings = FindViewById<TextView>(Resource.Id.bp_readings);
            mBPSystolic = FindViewById<EditText>(Resource.Id.bp_systolic);
            mBPDiastolic = FindViewById<EditText>(Resource.Id.bp_diastolic);
            mHoursLastMeal = FindViewById<EditText>(Resource.Id.hours_last_meal);
            mBloodSugar = FindViewById<EditText>(Resource.Id.blood_sugar);
            mNoKit = FindViewById<CheckBox>(Resource.Id.no_kit);
            mClientDeclined = FindViewById<CheckBox>(Resource.Id.client_declined);
            mReferralFacility = FindViewById<Spinner>(Resource.Id.referral_facility);
            mVoucherNumber = FindViewById<EditText>(Resource.Id.voucher_number);
            mNext = FindViewById<Button>(Resource.Id.next);

            // The selected text is stored as Person.Sex, and IsFemale compares against "female".
            mSex.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, new List<string> { "male", "female" });
            // The pregnancy box shows only for women, and SaveClient stores the status only for
            // them.
            mSex.ItemSelected += (sender, e) => mPregnant.Visibility = IsFemale() ? ViewStates.Visible : ViewStates.Gone;
            var facilities = new List<string> { NoReferral };
            // Only locations of type "Health Facility" are offered, after the no-referral entry.
            facilities.AddRange(_dbHelper.SelectServiceLocationsByType("Health Facility").Select(l => l.ServiceLocationName));
            mReferralFacility.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, facilities);
            // The add button saves a reading at once. Its result can be dropped here because
            // Refuse has already shown the reason.
            FindViewById<Button>(Resource.Id.add_reading).Click += (sender, e) => AddBPReading();
            mNext.Click += MNext_Click;
            ShowSection();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutInt("_section", _section);
            outState.PutInt("_personId", _personId);
            outState.PutInt("_encounterId", _encounterId);
            outState.PutInt("_bpSequence", _bpSequence);
            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// The default branch handles section 5, the referral.
        /// </summary>
        private void MNext_Click(object sender, EventArgs e)
        {
            bool saved;
            switch (_section)
            {
                case 1: saved = SaveClient(); break;
                case 2: saved = SaveHistory(); break;
                case 3: saved = SaveBloodPressure(); break;
                case 4: saved = SaveBloodSugar(); break;
                default: saved = SaveReferral(); break;
            }

            if (!saved)
                return;

            // The third argument takes the Encounter.IsComplete codes. 1 marks the encounter ready
            // for upload, and UploadManager later sets 2 or 3.
            if (_section == ScreeningEncounterManager.LastSection)
            {
                _dbHelper.UpdateEncounterProgress(_encounterId, _section, 1);
                Toast.MakeText(this, "Screening saved", ToastLength.Long).Show();
                Finish();
                return;
            }

            // The section is raised before it is stored, so finishing section 2 records section 3
            // with status 0, still being screened.
            _section++;
            _dbHelper.UpdateEncounterProgress(_encounterId, _section, 0);
            ShowSection();
        }

        private void ShowSection()
        {
            // Exactly one section is visible: for _section 3, index 2 (blood pressure) shows.
            for (int i = 0; i < mSections.Length; i++)
                mSections[i].Visibility = i == _section - 1 ? ViewStates.Visible : ViewStates.Gone;
            mNext.Text = _section == ScreeningEncounterManager.LastSection ? "Finish" : "Next";
            SupportActionBar.Title = "Screening: " + SectionTitles[_section - 1];
        }

        /// <summary>
        /// Show why a section can't be saved; the section stays
        /// </summary>
        private bool Refuse(string message)
        {
            Toast.MakeText(this, message, ToastLength.Long).Show();
            return false;
        }

        private bool IsFemale() => mSex.SelectedItem?.ToString() == "female";

        private static int YesNo(CheckBox answer) => answer.Checked ? 1 : 0;

        /// <summary>
        /// Only positive numbers pass, so "0" or "-2" fail. Invariant culture means the dot is the
        /// decimal sign, and since thousands separators are allowed, "1,5" reads as 15.
        /// </summary>
        private static bool TryNumber(EditText field, out decimal value)
        {
            return decimal.TryParse(field.Text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out value) && value > 0;
        }

        private bool SaveClient()
        {
            if (mFirstName.Text.Trim() == string.Empty || mLastName.Text.Trim() == string.Empty)
                return Refuse("First and last name are required");
            // The accepted range is 1900 to the current year; 1899 or next year are refused.
            if (!int.TryParse(mYearOfBirth.Text.Trim(), out int yob) || yob < 1900 || yob > DateTime.Now.Year)
                return Refuse("A valid year of birth is required");
            // Optional. A non-numeric value, or one too large for an int (for example eleven
            // digits), is refused.
            int? nationalId = null;
            if (mNationalId.Text.Trim() != string.Empty)
            {
                if (!int.TryParse(mNationalId.Text.Trim(), out int id))
                    return Refuse("The national ID is a number");
                nationalId = id;
            }

            // All checks are done before this point, so a refused client section writes nothing.
            // The person's new Id keys the encounter, the locator and the pregnancy row.
            var person = _dbHelper.SaveNewPerson(new Person { FirstName = mFirstName.Text.Trim(), LastName = mLastName.Text.Trim(), YoB = yob, Sex = mSex.SelectedItem.ToString() });
            _personId = person.Id;
            _encounterId = _dbHelper.SaveNewEncounter(_personId, _userId, _locationId);
            // A blank phone number is stored as null, while a blank OPD number is stored as an
            // empty string.
            _dbHelper.SaveNewLocators(new PersonLocator { PersonId = _personId, PhoneNumber = mPhoneNumber.Text.Trim() == string.Empty ? null : mPhoneNumber.Text.Trim(), NationalId = nationalId, OpdNumber = mOpdNumber.Text.Trim() });
            if (IsFemale())
                _dbHelper.SavePregnancyStatus(new PersonPregnancyStatus { PersonId = _personId, PregnancyStatus = mPregnant.Checked ? "YES" : "NO" });
            return true;
        }

        private bool SaveHistory()
        {
            // Both values must be positive numbers before anything in this section is stored.
            if (!TryNumber(mHeight, out decimal height) || !TryNumber(mWeight, out decimal weight))
                return Refuse("Height and weight are required");

            _dbHelper.SaveRiskFactors(new PersonRiskFactor { PersonId = _personId, TobaccoUse = YesNo(mTobaccoUse), AlcoholUse = YesNo(mAlcoholUse), HealthyDiet = YesNo(mHealthyDiet), PhysicalActivity = YesNo(mPhysicalActivity) });
            // One row is stored for each condition, named "hypertension" and "diabetes".
            _dbHelper.SaveCurrentTreatment(new PersonCurrentTreatment { PersonId = _personId, ConditionName = "hypertension", KnownToHaveCondition = YesNo(mKnownHypertensive), CurrentlyOnTreatment = YesNo(mHypertensionTreatment) });
            _dbHelper.SaveCurrentTreatment(new PersonCurrentTreatment { PersonId = _personId, ConditionName = "diabetes", KnownToHaveCondition = YesNo(mKnownDiabetic), CurrentlyOnTreatment = YesNo(mDiabetesTreatment) });
            // The result of the vitals save alone decides whether the flow moves on.
            return _dbHelper.SaveVitals(new PersonVitals { PersonId = _personId, EncounterId = _encounterId, Height = height, Weight = weight });
        }

        /// <summary>
        /// Save the reading typed in as the next one of the client
        /// </summary>
        private bool AddBPReading()
        {
            // Both values must be whole numbers greater than zero.
            if (!int.TryParse(mBPSystolic.Text.Trim(), out int systolic) || !int.TryParse(mBPDiastolic.Text.Trim(), out int diastolic) || systolic <= 0 || diastolic <= 0)
                return Refuse("Systolic and diastolic readings are required");

            // Adding 2415018.5 to the OLE Automation date of local time gives the Julian day
            // number; for example, an OADate of 1.0 becomes 2415019.5.
            var reading = new PersonBPReading
            {
                PersonId = _personId,
                ScreeningDate = Convert.ToDecimal(DateTime.Now.ToOADate() + 2415018.5),
                ScreeningSequence = _bpSequence + 1,
                BPS = systolic,
                BPD = diastolic
            };
            // A null result means the reading was not saved. The counter is not raised, so a retry
            // reuses the same sequence.
            if (new BPReadingManager(reading).SaveBPReading() == null)
                return Refuse("Something went wrong. Please try again.");

            _bpSequence++;
            // The text builds a running list, for example "120/80, 118/79" after two readings.
            mBPReadings.Text += (mBPReadings.Text == string.Empty ? "" : ", ") + systolic + "/" + diastolic;
            // Clearing the fields stops SaveBloodPressure from saving the same reading again when
            // Next is pressed.
            mBPSystolic.Text = string.Empty;
            mBPDiastolic.Text = string.Empty;
            return true;
        }

        private bool SaveBloodPressure()
        {
            // A reading is attempted when anything is typed, or when none is saved yet. So at
            // least one reading is required, and a half-typed one is refused rather than dropped.
            // With readings saved and both fields empty, the section passes.
            if (mBPSystolic.Text.Trim() != string.Empty || mBPDiastolic.Text.Trim() != string.Empty || _bpSequence == 0)
                return AddBPReading();
            return true;
        }

        private bool SaveBloodSugar()
        {
            var bsReadingManager = new BSReadingManager(_personId, _encounterId);
            // With both fields empty, the no-test path is taken, and a false result keeps the
            // worker on this section.
            if (mHoursLastMeal.Text.Trim() == string.Empty && mBloodSugar.Text.Trim() == string.Empty)
            {
                if (!bsReadingManager.SaveNoBloodSugarScreening(mNoKit.Checked, mClientDeclined.Checked))
                    return Refuse("Enter the blood sugar, or why there is none");
                return true;
            }

            // Hours can be any whole number, zero included, while the blood sugar must be
            // positive; it is then narrowed to float.
            if (!int.TryParse(mHoursLastMeal.Text.Trim(), out int hoursLastMeal) || !TryNumber(mBloodSugar, out decimal mmol))
                return Refuse("Hours since the last meal and the blood sugar are required");
            return bsReadingManager.SaveBloodSugarScreening(hoursLastMeal, (float)mmol);
        }

        private bool SaveReferral()
        {
            // The facility is passed on by its display name.
            string facility = mReferralFacility.SelectedItem.ToString();
            // Choosing no referral completes the section without storing anything.
            if (facility == NoReferral)
                return true;
            if (mVoucherNumber.Text.Trim() == string.Empty)
                return Refuse("A voucher number is required for a referral");
            // A non-null result means the referral was saved.
            return new ScreeningEncounterManager().SaveReferral(_personId, facility, mVoucherNumber.Text.Trim()) != null;
        }
    }
}
