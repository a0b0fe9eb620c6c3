/*
 * Tests starting the app and logging in: the location permission prompt, database creation,
 * start-up with the API down, online and offline login, and the stored service locations, users
 * and roles. The UI tests drive the device through commands and then read the session's database.
 * The rest call DatabaseHelper and the managers directly.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using zendavex.Business;
using zendavex.DataAccess;
using zendavex.Models;
using zendavex.ViewModels;

namespace zendavex.Tests
{
    public class StartAndLoginTests
    {
        [Fact]
        public void StartAsksForLocationCreatesTheDatabaseAndOpensLogin()
        {
            using var app = new AppSession();
            app.WaitFor("permission request: android.permission.ACCESS_FINE_LOCATION");
            Assert.Contains("device: no view 'nothing' on screen", app.Run("tap nothing"));
            Assert.Contains("snackbar: \"Location access is required", app.Run("deny"));
            // The snackbar's action asks for the permission again, so allow can still follow.
            Assert.Contains("permission request:", app.Run("action"));
            app.Run("allow");
            var login = app.WaitFor("=== LoginActivity");
            // Back from the login screen closes the app; the login screen was already captured
            // above.
            Assert.Contains("=== (app closed)", app.Run("back"));
            // The location list shows the first entry as chosen, then every stored location as
            // code and name.
            Assert.Contains("\"700101 - Kapsoya Community Unit\" of 700101 - Kapsoya Community Unit | 15101 - Kapsoya Health Centre", login);

            using var db = app.Db();
            var tables = db.QueryScalars<string>("SELECT name FROM sqlite_master WHERE type = 'table'");
            Assert.Contains("HealthFacility", tables);
            Assert.Contains("Encounter", tables);
            Assert.Equal(new[] { "Admin", "CanEnroll" }, db.QueryScalars<string>("SELECT RoleName FROM Role ORDER BY RoleName"));
        }

        [Fact]
        public void StartWithTheApiDownKeepsStoredLocationsOrSaysItCannotInitialize()
        {
            using var app = new AppSession(startServer: false, startApp: false);
            // A file that is not a database, and then no database at all, both end in the
            // cannot-initialize message while the API is unreachable.
            System.IO.File.WriteAllText(System.IO.Path.Combine(app.DataDir, "zendavex.db"), "not a database");
            app.Device.Start();
            app.Run("allow");
            app.WaitFor("Something went wrong! Cannot Initialize. Please try again later.");

            System.IO.File.Delete(System.IO.Path.Combine(app.DataDir, "zendavex.db"));
            app.Device.Start();
            app.Run("allow");
            app.WaitFor("Something went wrong! Cannot Initialize. Please try again later.");

            // After a start with the server up has stored the locations, a later start without the
            // server still reaches login and shows them.
            app.StartServer();
            app.Device.Start();
            app.Run("allow");
            app.WaitFor("=== LoginActivity");

            app.StopServer();
            app.Device.Start();
            app.Run("allow");
            Assert.Contains("Kapsoya Health Centre", app.WaitFor("=== LoginActivity"));
        }

        [Fact]
        public void LoginOnlineRefusesBadCredentialsAndOpensTheDashboard()
        {
            using var app = new AppSession();
            app.Run("allow", "type user_name chv", "tap login");
            // Only the user name is filled, so the required-fields toast appears.
            app.WaitFor("toast: \"User name, password and login location are required\"");
            app.Run("type password wrong", "tap login");
            Assert.Contains("=== LoginActivity", app.WaitFor("toast: \"Invalid user name or password\""));

            var dashboard = app.Login("chv", "screen123", 0);
            Assert.Contains("mLocationName [TextView] \"700101 - Kapsoya Community Unit\"", dashboard);
            Assert.Contains("mUserFirstName [TextView] \" Mary\"", dashboard);
            using var db = app.Db();
            // The login is recorded as online, together with a longitude.
            Assert.Equal(1, db.ExecuteScalar<int>("SELECT OnlineLogin FROM UserLogin"));
            Assert.Equal(35.2698, db.ExecuteScalar<double>("SELECT Longitude FROM UserLogin"));
        }

        [Fact]
        public void LoginOfflineChecksTheStoredUser()
        {
            using var app = new AppSession();
            app.Login("nurse", "enrol123", 1);
            // An online login just made counts as recent, which the offline path relies on.
            Assert.True(new DatabaseHelper().RecentOnlineLogin("nurse"));
            // With the network off, chv has never logged in during this session and is refused.
            // Nurse, who has, is checked against the stored password.
            app.Run("back", "network off", "type user_name chv", "type password screen123", "tap login");
            app.WaitFor("toast: \"Please connect to the Internet for your first login\"");
            app.Run("type user_name nurse", "type password wrong", "tap login");
            app.WaitFor("toast: \"Invalid user name or password\"");

            app.Run("type password enrol123", "item login_location 1", "tap login");
            Assert.Contains("\" John\"", app.WaitFor("=== DashboardActivity"));
            using var db = app.Db();
            Assert.Equal(new[] { 1, 0 }, db.QueryScalars<int>("SELECT OnlineLogin FROM UserLogin ORDER BY Id"));
            // Taking 31 from LoginTime moves the online login outside the span that
            // RecentOnlineLogin accepts.
            db.Execute("UPDATE UserLogin SET LoginTime = LoginTime - 31");
            Assert.False(new DatabaseHelper().RecentOnlineLogin("nurse"));
        }

        [Fact]
        public void ServiceLocationsKeepOneRowPerMflCode()
        {
            using var app = new AppSession(startApp: false);
            var dbHelper = new DatabaseHelper();
            dbHelper.CreateDB();
            // Updating twice must not duplicate rows; inserting MFL code 15101 again replaces the
            // name on the existing row.
            Assert.True(new ServiceLocationManager().UpdateServiceLocations(false));
            Assert.True(new ServiceLocationManager().UpdateServiceLocations(false));
            dbHelper.InsertOrUpdateServiceLocation(new ServiceLocationViewModel { MFLCode = 15101, ServiceLocationTypeCode = "HF", ServiceLocationName = "Kapsoya Hospital" });
            Assert.Equal(new[] { "700101 - Kapsoya Community Unit", "15101 - Kapsoya Hospital" }, dbHelper.SelectServiceLocations().Select(l => l.ServiceLocationName));
            // Type code HF is shown as Health Facility, and the location is found by its "code -
            // name" label.
            Assert.Equal("Health Facility", dbHelper.GetLocationVM("15101 - Kapsoya Hospital").LocationType);
        }

        [Fact]
        public void CanEnrollComesFromTheUsersRoles()
        {
            using var app = new AppSession(startServer: false, startApp: false);
            var dbHelper = new DatabaseHelper();
            dbHelper.CreateDB();
            var user = new User { UserName = "nurse", FirstName = "John" };
            dbHelper.InsertOrUpdateUser(user, "enrol123", new List<UserRoleViewModel> { new UserRoleViewModel { Role = "CanEnroll" } });
            Assert.True(dbHelper.GetUserVM("nurse").CanEnroll);
            // Saving the user again replaces the roles, so dropping CanEnroll clears the flag.
            dbHelper.InsertOrUpdateUser(user, "enrol123", new List<UserRoleViewModel> { new UserRoleViewModel { Role = "Admin" } });
            Assert.False(dbHelper.GetUserVM("nurse").CanEnroll);
        }
    }
}
