/*
 * Sends locally stored screenings and enrolments to the API and writes each answer back into the
 * local database. It also reports how many records are uploaded, refused or still waiting. The
 * credentials given to the constructor go to every ApiClient it builds, and a new DatabaseHelper
 * is made per call. Screenings go before enrolments.
 */
using System.Net.Http;
using zendavex.DataAccess;
using zendavex.ServiceAccess;
using zendavex.ViewModels;

namespace zendavex.Business
{
    public class UploadManager
    {
        /// <summary>
        /// Name and password for ApiClient, kept for the life of this manager.
        /// </summary>
        private string _userName;
        private string _password;

        public UploadManager(string userName, string password)
        {
            _userName = userName;
            _password = password;
        }

        /// <summary>
        /// Send every screening and enrolment ready for upload to the API and record each answer:
        /// accepted records are uploaded, refused ones failed. A record whose upload did not reach the API stays ready.
        /// </summary>
        public void UploadAll()
        {
            var dbHelper = new DatabaseHelper();
            var client = new ApiClient(_userName, _password);
            try
            {
                foreach (var screening in dbHelper.GetScreeningsReadyForUpload())
                {
                    // Success maps to progress 2 and any other answer except InvalidCredentials
                    // maps to 3, matching the Encounter.IsComplete codes; enrolments below use 1
                    // and 2 for the same outcomes.
                    var answer = client.UploadScreening(screening);
                    // A credentials refusal leaves the record untouched, and the loop goes on to
                    // the next record.
                    if (answer != ServerResponse.InvalidCredentials)
                        dbHelper.UpdateEncounterProgress(screening.EncounterId, ScreeningEncounterManager.LastSection, answer == ServerResponse.Success ? 2 : 3);
                }

                foreach (var enrollment in dbHelper.GetEnrollmentsReadyForUpload())
                {
                    var answer = client.UploadEnrollment(enrollment);
                    if (answer != ServerResponse.InvalidCredentials)
                        dbHelper.UpdateEnrollmentUploadStatus(enrollment.ClientId, answer == ServerResponse.Success ? 1 : 2);
                }
            }
            catch (HttpRequestException e)
            {
                // A network exception ends the whole run here. If it comes while screenings are
                // being sent, no enrolment is tried in that run.
                Android.Util.Log.Error("mpower UploadAll", e.Message);
            }
        }

        public UploadStatistics GetStatistics()
        {
            var dbHelper = new DatabaseHelper();
            return dbHelper.GetUploadStatistics();
        }
    }
}
