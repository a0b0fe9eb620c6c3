/*
 * Reads the pending screening encounters from the local database and saves a client's referral to
 * a health facility given by name, looking up its MFLCode through HealthFacilityManager. Each
 * method creates its own DatabaseHelper, and the class holds no fields.
 */
using System.Collections.Generic;
using zendavex.DataAccess;
using zendavex.Models;
using zendavex.ViewModels;

namespace zendavex.Business
{
    public class ScreeningEncounterManager
    {
        /// <summary>The section that finishes a screening encounter.</summary>
        public const int LastSection = 5;

        public List<PendingEncounter> GetPendingEncounters()
        {
            var dbHelper = new DatabaseHelper();
            return dbHelper.PendingEncounters();
        }

        /// <summary>
        /// Refer a client to the health facility of that name
        /// </summary>
        public PersonReferral SaveReferral(int personId, string healthFacilityName, string voucherNumber)
        {
            var dbHelper = new DatabaseHelper();
            // ReferredForCode is fixed, so every referral saved here carries NCD.
            return dbHelper.SaveReferral(new PersonReferral
            {
                PersonId = personId,
                MFLCode = HealthFacilityManager.GetMFLCode(healthFacilityName),
                VoucherNumber = voucherNumber,
                ReferredForCode = "NCD"
            });
        }
    }
}
