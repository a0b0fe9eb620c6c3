using System.Net.Http;
using zendavex.DataAccess;
using zendavex.ServiceAccess;

namespace zendavex.Business
{
    public class ServiceLocationManager
    {
        /// <summary>
        /// Get the service location types and locations from the API and store them.
        /// Where the API can't be reached, the stored locations serve unless there are none or forceUpdate is set.
        /// Returns true when login locations are available.
        /// </summary>
        public bool UpdateServiceLocations(bool forceUpdate)
        {
            var dbHelper = new DatabaseHelper();
            try
            {
                var client = new ApiClient();
                foreach (var locationType in client.GetServiceLocationTypes())
                    dbHelper.InsertOrUpdateServiceLocationType(locationType);
                foreach (var location in client.GetServiceLocations())
                    dbHelper.InsertOrUpdateServiceLocation(location);
            }
            catch (HttpRequestException e)
            {
                Android.Util.Log.Error("mpower UpdateServiceLocations", e.Message);
                if (forceUpdate || dbHelper.SelectServiceLocations().Count == 0)
                    throw;
            }

            return dbHelper.SelectServiceLocations().Count > 0;
        }
    }
}
