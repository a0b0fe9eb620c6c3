/*
 * Static pass-throughs that fetch the facility list, or one facility's code by name, from the data
 * layer, keeping no state between calls.
 */
using System.Collections.Generic;
using zendavex.DataAccess;
using zendavex.Models;

namespace zendavex.Business
{
    public class HealthFacilityManager
    {
        public static List<HealthFacility> GetHealthFacilities()
        {
            var dbHelper = new DatabaseHelper();
            return dbHelper.SelectHealthFacilities();
        }

        /// <summary>
        /// Internal, so this lookup can be called only from inside this assembly.
        /// </summary>
        internal static int GetMFLCode(string hfName)
        {
            var dbHelper = new DatabaseHelper();
            return dbHelper.GetMFLCode(hfName);
        }
    }
}
