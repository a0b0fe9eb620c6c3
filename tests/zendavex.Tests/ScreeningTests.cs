/*
 * Tests screening. One test drives the app through the screening wizard and the pending list. The
 * others write encounters straight through the business classes and check how blood pressure and
 * blood sugar readings are classed and counted. The direct tests build a session with neither
 * server nor app, so only the temporary database, created by CreateDB, is in play. The Screening
 * helper adds one person with one encounter, one BP reading and an optional blood sugar reading.
 */
using System;
using System.Linq;
using Xunit;
using zendavex.Business;
using zendavex.DataAccess;
using zendavex.Models;

namespace zendavex.Tests
{
    public class ScreeningTests
    {
        [Fact]
        public void ScreenedClientsArePendingWithTheirStatuses()
        {
            using var app = new AppSession();
            app.Login("chv", "screen123", 0);
            // Tapping next with no names shows the validation toast while the screen stays on the
            // client step; back then leaves the wizard before the full screening.
            app.Run("tap fabMain", "tap fabScreen", "tap next");
            Assert.Contains("\"Screening: Client\"", app.WaitFor("toast: \"First and last name are required\""));
            app.Run("back");
            app.Run(AppSession.ScreenReferredWoman);
            app.WaitFor("toast: \"Screening saved\"");
            // Peter skips sex, pregnancy and phone and taps next twice, so the second tap hits the
            // height and weight check.
            app.Run("tap fabMain", "tap fabScreen", "type first_name Peter", "type last_name Otieno", "type year_of_birth 1980", "tap next", "tap next");
            app.WaitFor("toast: \"Height and weight are required\"");
            app.Run("type height 175", "type weight 80", "tap next", "type bp_systolic 120", "type bp_diastolic 80", "tap next", "tap next");
            app.WaitFor("toast: \"Enter the blood sugar, or why there is none\"");
            // No kit stands in for a blood sugar value, and the pending list later shows it as No
            // BS Result(NO KIT).
            app.Run("tap no_kit", "tap next", "tap next");

            // Both finished screenings count as pending review and as ready for upload; the
            // leading space in " 2" is part of the shown text.
            var dashboard = app.WaitFor("mPendingReviewCount [TextView] \" 2\"");
            Assert.Contains("mUploadDetailReady [TextView] \"2\"", dashboard);
            app.Run("tap mPendingReviewBtn");
            var pending = app.WaitFor("row 1:");
            // The pattern also fixes the order: Peter, screened second, is listed before Jane.
            // Jane's 150/95 is Hypertensive, and her 7.5 mmol/L after 9 hours is Diabetic, as in
            // the edge cases below.
            Assert.Matches("Peter(.|\n)*Normal BP(.|\n)*No BS Result\\(NO KIT\\)(.|\n)*Jane(.|\n)*0712345678(.|\n)*Hypertensive(.|\n)*\"Diabetic\"", pending);

            using var db = app.Db();
            Assert.Equal(new[] { 1, 1 }, db.QueryScalars<int>("SELECT IsComplete FROM Encounter ORDER BY Id"));
            Assert.Equal("YES", db.ExecuteScalar<string>("SELECT PregnancyStatus FROM PersonPregnancyStatus"));
            // Referral facility item 1 stored Kapsoya Health Centre's MFL code.
            Assert.Equal(15101, db.ExecuteScalar<int>("SELECT MFLCode FROM PersonReferral"));
        }

        [Fact]
        public void RefreshStoresHealthFacilitiesOnlyOnline()
        {
            using var app = new AppSession();
            app.Login("chv", "screen123", 0);
            app.Run("menu mRefresh");
            app.WaitFor("toast: \"Refreshing\"");
            // The refresh runs off the UI thread, so the test polls for up to five seconds until
            // both facilities are stored.
            for (int i = 0; i < 50 && HealthFacilityManager.GetHealthFacilities().Count < 2; i++)
                System.Threading.Thread.Sleep(100);
            Assert.Equal(new[] { "Kapsoya Health Centre", "Huruma Sub-County Hospital" }, HealthFacilityManager.GetHealthFacilities().Select(h => h.HealthFacilityName));
            app.Run("network off", "menu mRefresh");
            app.WaitFor("toast: \"Please connect to the Internet then try again\"");
            // Rotating recreates the dashboard from its saved state, and it still shows the
            // logged-in user.
            Assert.Contains("mUserFirstName [TextView] \" Mary\"", app.Run("rotate"));
        }

        /// <summary>
        /// The last name records the readings, which helps spot a row when an assertion fails.
        /// isComplete goes straight to UpdateEncounterProgress with the last section, and a null
        /// hours skips the blood sugar reading.
        /// </summary>
        static int Screening(DatabaseHelper dbHelper, string sex, int bps, int bpd, int? hours = null, float mmol = 0, int isComplete = 1)
        {
            var person = dbHelper.SaveNewPerson(new Person { FirstName = "C", LastName = bps + "/" + bpd + " " + hours + "h " + mmol, YoB = 1980, Sex = sex });
            int encounterId = dbHelper.SaveNewEncounter(person.Id, 1, 1);
            new BPReadingManager(new PersonBPReading { PersonId = person.Id, ScreeningSequence = 1, BPS = bps, BPD = bpd }).SaveBPReading();
            if (hours != null)
                new BSReadingManager(person.Id, encounterId).SaveBloodSugarScreening(hours.Value, mmol);
            dbHelper.UpdateEncounterProgress(encounterId, ScreeningEncounterManager.LastSection, isComplete);
            return encounterId;
        }

        [Fact]
        public void PendingStatusesFollowTheRangesAtTheirEdges()
        {
            using var app = new AppSession(startServer: false, startApp: false);
            var dbHelper = new DatabaseHelper();
            dbHelper.CreateDB();
            // Each pair sits on either side of a limit. Systolic 129 is normal, 130
            // pre-hypertensive and 140 hypertensive; diastolic 84 is normal, 89 pre-hypertensive
            // and 90 hypertensive. After 8 hours, 5.5 is normal, 5.6 to 6.9 pre-diabetic and 7.0
            // diabetic; after 7 hours the limits become 7.8 and 11.1.
            var cases = new (int Bps, int Bpd, int Hours, float Mmol, string Htn, string Db)[]
            {
                (129, 84, 8, 5.5f, "Normal BP", "Normal BS"), (130, 60, 8, 5.6f, "Pre-Hypertensive", "Pre-Diabetic"),
                (100, 89, 8, 6.9f, "Pre-Hypertensive", "Pre-Diabetic"), (140, 80, 8, 7.0f, "Hypertensive", "Diabetic"),
                (120, 90, 7, 7.7f, "Hypertensive", "Normal BS"), (120, 80, 7, 7.8f, "Normal BP", "Pre-Diabetic"),
                (120, 80, 7, 11.0f, "Normal BP", "Pre-Diabetic"), (120, 80, 7, 11.1f, "Normal BP", "Diabetic")
            };
            foreach (var c in cases)
                Screening(dbHelper, "male", c.Bps, c.Bpd, c.Hours, c.Mmol);
            // Ordering by encounter id lines the results up with the cases.
            var pending = new ScreeningEncounterManager().GetPendingEncounters().OrderBy(p => p.EncounterId).ToList();
            Assert.Equal(cases.Select(c => c.Htn + " " + c.Db), pending.Select(p => p.HTNStatus + " " + p.DBStatus));
        }

        [Fact]
        public void MonthSummaryCountsUploadedEncountersOfThisMonthBySex()
        {
            using var app = new AppSession(startServer: false, startApp: false);
            var dbHelper = new DatabaseHelper();
            dbHelper.CreateDB();
            // Only encounters saved with 2 and dated this month are counted. The female at 150/95,
            // 9 h, 7.5 is hypertensive and diabetic. The male at 135/80, 2 h, 8.0 is
            // pre-hypertensive and pre-diabetic. The male saved with 1 is left out.
            Screening(dbHelper, "female", 150, 95, 9, 7.5f, 2);
            Screening(dbHelper, "male", 135, 80, 2, 8.0f, 2);
            Screening(dbHelper, "male", 150, 95, 9, 7.5f, 1);
            int lastMonth = Screening(dbHelper, "female", 150, 95, 9, 7.5f, 2);
            // Taking 40 from the fourth encounter's date moves it out of the month window, as the
            // expected counts show.
            using (var db = app.Db())
                db.Execute("UPDATE Encounter SET EncounterDate = EncounterDate - 40 WHERE Id = ?", lastMonth);

            var summary = DashboardManager.GetMonthToDateSummary(new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1), DateTime.Now);
            Assert.Equal((1, 1, 0, 1, 1, 0), (summary.FemaleScreenedHypertension, summary.MaleScreenedHypertension, summary.FemalePreHypertensive, summary.MalePreHypertensive, summary.FemaleHypertensive, summary.MaleHypertensive));
            Assert.Equal((1, 1, 0, 1, 1, 0), (summary.FemaleScreenedDiabetes, summary.MaleScreenedDiabetes, summary.FemalePreDiabetic, summary.MalePreDiabetic, summary.FemaleDiabetic, summary.MaleDiabetic));
        }

        [Fact]
        public void BloodSugarWithoutATestNeedsNoKitOrDeclined()
        {
            using var app = new AppSession(startServer: false, startApp: false);
            var dbHelper = new DatabaseHelper();
            dbHelper.CreateDB();
            var manager = new BSReadingManager(1, 1);
            using var db = app.Db();
            // With neither flag set, nothing is saved and the call returns false.
            Assert.False(manager.SaveNoBloodSugarScreening(false, false));
            Assert.Equal(0, db.ExecuteScalar<int>("SELECT COUNT(*) FROM PersonBSReading"));
            Assert.True(manager.SaveNoBloodSugarScreening(false, true));
            Assert.Equal("CLIENT DECLINED", db.ExecuteScalar<string>("SELECT ReasonNoTest FROM PersonBSReading"));
            // With the first flag set, the reason reads NO KIT even when the second flag is set
            // too.
            Assert.True(manager.SaveNoBloodSugarScreening(true, true));
            Assert.Equal("NO KIT", db.ExecuteScalar<string>("SELECT ReasonNoTest FROM PersonBSReading"));
            Assert.True(manager.SaveBloodSugarScreening(3, 6.1f));
            // A measured value leaves ReasonNoTest empty.
            Assert.Equal(1, db.ExecuteScalar<int>("SELECT COUNT(*) FROM PersonBSReading WHERE ReasonNoTest IS NULL AND BloodSugarTestResult = 6.1"));
        }

        [Fact]
        public void BPReadingsUpdateOrInsertBySequence()
        {
            using var app = new AppSession(startServer: false, startApp: false);
            new DatabaseHelper().CreateDB();
            new BPReadingManager(new PersonBPReading { PersonId = 1, ScreeningSequence = 1, BPS = 150, BPD = 95 }).SaveBPReading();
            new BPReadingManager(new PersonBPReading { PersonId = 1, ScreeningSequence = 2, BPS = 145, BPD = 92 }).SaveBPReading();
            // Sequence 1 again updates the first reading rather than adding a third, and the saved
            // reading is returned.
            var again = new BPReadingManager(new PersonBPReading { PersonId = 1, ScreeningSequence = 1, BPS = 140, BPD = 90 }).SaveBPReading();
            Assert.Equal((140, 90), (again.BPS, again.BPD));
            using var db = app.Db();
            Assert.Equal(new[] { 140, 145 }, db.QueryScalars<int>("SELECT BPS FROM PersonBPReading ORDER BY ScreeningSequence"));
        }
    }
}
