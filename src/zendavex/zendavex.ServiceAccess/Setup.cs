using System;
using zendavex.DataAccess;

namespace zendavex.ServiceAccess
{
    /// <summary>
    /// Gets the reference data that the app keeps offline
    /// </summary>
    public class Setup
    {
        private string _userName;
        private string _password;

        public Setup(string userName, string password)
        {
            _userName = userName;
            _password = password;
        }

        /// <summary>
        /// Store the API's health facilities in the local db
        /// </summary>
        public void GetHealthFacilities()
        {
            try
            {
                var dbHelper = new DatabaseHelper();
                foreach (var healthFacility in new ApiClient(_userName, _password).GetHealthFacilities())
                    dbHelper.InsertOrUpdateHealthFacility(healthFacility);
            }
            catch (Exception e)
            {
                Android.Util.Log.Error("mpower GetHealthFacilities", e.Message);
            }
        }
    }
}
