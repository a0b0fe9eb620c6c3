using System.Collections.Generic;
using zendavex.DataAccess;
using zendavex.Models;
using zendavex.ServiceAccess;
using zendavex.ViewModels;

namespace zendavex.Business
{
    public class ReferralManager
    {
        /// <summary>
        /// Referrals to the facility of a service location that are not enrolled and uploaded
        /// </summary>
        public static List<FacilityReferral> GetPendingReferrals(int locationId)
        {
            var dbHelper = new DatabaseHelper();
            return dbHelper.GetPendingReferrals(dbHelper.GetMFLCode(locationId));
        }

        public static ReferralViewModel GetReferral(int clientId)
        {
            var dbHelper = new DatabaseHelper();
            return dbHelper.GetReferral(clientId);
        }

        /// <summary>
        /// Save an enrolment at the facility of its service location
        /// </summary>
        public static bool SaveEnrollment(EnrollmentViewModel enrollment)
        {
            var dbHelper = new DatabaseHelper();
            enrollment.MFLCode = dbHelper.GetMFLCode(enrollment.LocationId);
            return dbHelper.SaveFacilityEnrollment(enrollment);
        }

        /// <summary>
        /// Replace the local referrals with those the API has for the facility of a service location
        /// </summary>
        public static void GetReferralsFromApi(int locationId, string userName, string password)
        {
            var dbHelper = new DatabaseHelper();
            var referrals = new ApiClient(userName, password).GetReferrals(dbHelper.GetMFLCode(locationId));
            dbHelper.ClearReferrals();
            foreach (var referral in referrals)
                dbHelper.InsertOrUpdateReferral(referral);
        }
    }
}
