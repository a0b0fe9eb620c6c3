/*
 * Runs the app end to end through AppSession: it logs in, drives the screen with scripted actions,
 * waits for text on screen, and checks how screenings and enrolments are uploaded, how referrals
 * refresh, and how upload statistics count. ApiClient checks the server side. DatabaseHelper and
 * the managers are used directly when the app or server is not started. The ZENDAVEX_API_URL
 * environment variable is shared state: one test points it at a listener that never answers, then
 * sets it back to app.Url.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using Android.Runtime;
using Android.Views;
using Xunit;
using zendavex.Business;
using zendavex.DataAccess;
using zendavex.Models;
using zendavex.ServiceAccess;
using zendavex.ViewModels;

namespace zendavex.Tests
{
    public class UploadAndEnrollmentTests
    {
        [Fact]
        public void UploadSendsReadyScreeningsAndUpdatesTheDashboard()
        {
            using var app = new AppSession();
            app.Login("chv", "screen123", 0);
            app.Run(AppSession.ScreenReferredWoman);
            // Waits until exactly one screening is counted as ready before trying to upload.
            app.WaitFor("mUploadDetailReady [TextView] \"1\"");
            app.Run("network off", "tap mUpload");
            app.WaitFor("toast: \"Please connect to the Internet then try again\"");

            // Port 0 lets the OS choose a free loopback port. The listener accepts the connection
            // but never replies, so the upload stays in flight.
            var unanswering = new TcpListener(IPAddress.Loopback, 0);
            unanswering.Start();
            Environment.SetEnvironmentVariable("ZENDAVEX_API_URL", "http://127.0.0.1:" + ((IPEndPoint)unanswering.LocalEndpoint).Port + "/");
            app.Run("network on", "tap mUpload");
            // AcceptSocket blocks until the app connects. Disposing the socket at the end of the
            // block drops the held request.
            using (unanswering.AcceptSocket())
            {
                // Leaving the screen and coming back while the request hangs shows empty progress
                // text. The upload button must stay hidden for at least a second, so a second
                // upload cannot start.
                app.Run("tap mPendingReviewBtn", "back");
                app.WaitFor("mUploadDetailProgressInfo [TextView] \"\"");
                Thread.Sleep(1000);
                Assert.DoesNotContain("mUpload [ImageButton]", app.Device.Screen());
            }
            // Stops the listener and restores the real URL, so the next upload reaches the server.
            unanswering.Stop();
            Environment.SetEnvironmentVariable("ZENDAVEX_API_URL", app.Url);
            // The button comes back only after the held connection is closed.
            app.WaitFor("mUpload [ImageButton]");
            app.Run("tap mUpload");
            // One referred female is counted as HTN and no male is counted, which matches the
            // single screening made earlier.
            var dashboard = app.WaitFor("mSummaryFemaleHTN [TextView] \"1\"");
            Assert.Contains("mUploadDetailComplete [TextView] \"1\"", dashboard);
            Assert.Contains("mUploadDetailReady [TextView] \"0\"", dashboard);
            Assert.Contains("mSummaryMaleScreenedHTN [TextView] \"0\"", dashboard);
            // The server now serves the referral for facility 15101, with the referral date as
            // today's date in yyyy-MM-dd form.
            var served = new ApiClient("nurse", "enrol123").GetReferrals(15101);
            Assert.Equal(("Jane", "V-001", DateTime.Now.ToString("yyyy-MM-dd")), (served[0].FirstName, served[0].VoucherNumber, served[0].ReferredOn));
        }

        [Fact]
        public void ReferralsRefreshAndAnUploadedEnrolmentLeavesTheList()
        {
            using var app = new AppSession();
            // The screening is dated three days ago, has one 150/95 reading and a referral with
            // voucher V-001. It is uploaded straight through ApiClient, without the app.
            var screening = new ScreeningEncounterViewModel
            {
                FirstName = "Jane", LastName = "Wanjiru", Sex = "female", YoB = 1970, PhoneNumber = "0712345678", ScreeningDate = DateTime.Now.AddDays(-3),
                BpReadings = new List<BPReading> { new BPReading { BpSystolic = 150, BpDiastolic = 95, BpSequence = 1 } },
                Referrals = new List<Refer> { new Refer { MFLCode = 15101, VoucherNumber = "V-001" } }
            };
            Assert.Equal(ServerResponse.Success, new ApiClient("chv", "screen123").UploadScreening(screening));
            app.Login("nurse", "enrol123", 1);
            app.Run("tap fabMain", "tap fabEnroll", "menu action_refresh");
            app.WaitFor("first_name_mini [TextView] \"Jane\"");
            // After the refresh there must be exactly one established connection to the API port,
            // not one per request.
            var apiPort = new Uri(app.Url).Port;
            Assert.Single(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections(), c => c.RemoteEndPoint.Port == apiPort && c.State == TcpState.Established);
            app.Run("item facility_referrals_listView 0");
            var enroll = app.WaitFor("voucher_number_mini [TextView] \"V-001\"");
            Assert.Contains("client_enroll [TextView] \"Jane Wanjiru\"", enroll);
            // The enrolment screen shows the screening date from three days ago as a long date.
            Assert.Contains(DateTime.Now.AddDays(-3).ToLongDateString(), enroll);

            // The file number "12" is rejected.
            app.Run("type patient_filenumber 12", "tap enroll");
            app.WaitFor("toast: \"A Valid File Number is Required\"");
            // A future enrolment date is rejected even when the file number is valid.
            app.Run("type enrollment_date " + DateTime.Now.AddDays(1).ToShortDateString(), "type patient_filenumber FN-001", "tap enroll");
            app.WaitFor("toast: \"A Valid Enrollment Date is Required\"");
            app.Run("tap enrollment_date");
            // The date picker will not accept tomorrow, so yesterday is picked instead.
            Assert.Contains("is past the picker's latest date", app.Run("pick " + DateTime.Now.AddDays(1).ToString("yyyy-MM-dd")));
            app.Run("pick " + DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"));
            var enrollButton = Host.Call(() => Host.Current.FindViewById<View>(Host.ResourceId("@id/enroll")));
            // PerformClick returns true only when a click listener ran. The second click returning
            // false shows the first click detached the handler, so a double tap saves once.
            Assert.Equal((true, false), Host.Call(() => (enrollButton.PerformClick(), enrollButton.PerformClick())));
            Assert.Contains("file_number_text [TextView] \"FN-001\"", app.WaitFor(DateTime.Now.AddDays(-1).ToLongDateString()));

            // Once the enrolment is uploaded, the server stops listing that referral for facility
            // 15101, and a refresh drops it from the list.
            app.Run("back", "back", "tap mUpload");
            app.WaitFor("mUploadDetailComplete [TextView] \"1\"");
            Assert.Empty(new ApiClient("nurse", "enrol123").GetReferrals(15101));
            app.Run("tap fabMain", "tap fabEnroll", "menu action_refresh");
            Assert.DoesNotContain("Jane", app.WaitFor("facility_referrals_listView [ListView]"));
            // With the server stopped, a refresh shows the generic error toast.
            app.StopServer();
            app.Run("menu action_refresh");
            app.WaitFor("toast: \"Something went wrong! Please try again later.\"");
        }

        [Fact]
        public void RefusedRecordsCountAsFailedNotCompleted()
        {
            // Works on the local database only. No app screen is started.
            using var app = new AppSession(startApp: false);
            var dbHelper = new DatabaseHelper();
            dbHelper.CreateDB();
            var person = dbHelper.SaveNewPerson(new Person { FirstName = "No", LastName = "Reading", YoB = 1980, Sex = "male" });
            // Moving the encounter to the last section makes it ready, so together with the
            // enrolment two records wait to upload.
            dbHelper.UpdateEncounterProgress(dbHelper.SaveNewEncounter(person.Id, 1, 1), ScreeningEncounterManager.LastSection, 1);
            dbHelper.SaveFacilityEnrollment(new EnrollmentViewModel { ClientId = 99, EnrollmentDate = DateTime.Today, MFLCode = 15101, PatientFileNumber = "FN-9", UserName = "nurse" });

            // With a wrong password nothing is counted as completed or failed. Both records stay
            // ready: (0, 0, 2).
            var manager = new UploadManager("chv", "wrong");
            manager.UploadAll();
            Assert.Equal((0, 0, 2), (manager.GetStatistics().CompletedUpload, manager.GetStatistics().FailedUpload, manager.GetStatistics().ReadyToUpload));
            // With valid credentials the server refuses both records. They count as failed and are
            // no longer ready, and the screening still shows as a pending encounter.
            manager = new UploadManager("nurse", "enrol123");
            manager.UploadAll();
            var statistics = manager.GetStatistics();
            Assert.Equal((0, 2, 0), (statistics.CompletedUpload, statistics.FailedUpload, statistics.ReadyToUpload));
            Assert.Single(new ScreeningEncounterManager().GetPendingEncounters());
        }

        [Fact]
        public void SavingAnEnrolmentAgainUpdatesIt()
        {
            // Starts neither the server nor the app. Only the database is used.
            using var app = new AppSession(startServer: false, startApp: false);
            var dbHelper = new DatabaseHelper();
            dbHelper.CreateDB();
            dbHelper.InsertOrUpdateServiceLocationType(new ServiceLocationType { LocationTypeName = "Health Facility", LocationTypeCode = "HF" });
            // The first service location has MFL code 15101. The enrolment's LocationId of 1 is
            // expected to resolve to that code.
            dbHelper.InsertOrUpdateServiceLocation(new ServiceLocationViewModel { MFLCode = 15101, ServiceLocationTypeCode = "HF", ServiceLocationName = "Kapsoya" });
            var enrollment = new EnrollmentViewModel { ClientId = 7, EnrollmentDate = new DateTime(2026, 11, 2), LocationId = 1, PatientFileNumber = "FN-1", UserName = "nurse" };
            Assert.True(ReferralManager.SaveEnrollment(enrollment));
            // The upload status is changed between saves. Saving the same client 7 again must
            // update the existing row, leaving one ready enrolment with FN-2 and the date as
            // 2026-11-02.
            dbHelper.UpdateEnrollmentUploadStatus(7, 2);
            enrollment.PatientFileNumber = "FN-2";
            Assert.True(ReferralManager.SaveEnrollment(enrollment));
            var ready = Assert.Single(dbHelper.GetEnrollmentsReadyForUpload());
            Assert.Equal(("FN-2", 15101, "2026-11-02"), (ready.PatientFileNumber, ready.MFLCode, ready.JulianEnrollmentDate));
        }
    }
}
