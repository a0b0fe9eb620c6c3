using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using SQLite;
using zendavex.Models;
using zendavex.ViewModels;
namespace zendavex.DataAccess
{
    public class DatabaseHelper
    {
        /// <summary>
        /// Every method opens and closes its own connection on this file, so no connection is
        /// shared between calls.
        /// </summary>
        private string dbPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "zendavex.db");

        public DatabaseHelper()
        {
            
        }

        /// <summary>
        /// Row shape for the login queries; RecentLogin is 1 or 0, as computed by
        /// RecentOnlineLogin.
        /// </summary>
        public class UserDetail {
            public int Id { get; set; }
            public int RecentLogin { get; set; }
            public string UserName { get; set; }
            public string Password { get; set; }
        }

        public class ClientDetail {
            public int ClientId { get; set; }
            public string PhoneNumber { get; set; }
            public int? NationalId { get; set; }
            public string OpdNumber { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public int YoB { get; set; }
            public string Sex { get; set; }
            public string PregnancyStatus { get; set; }
        }

        /// <summary>
        /// Row shape for the GetScreening encounter query. The yes/no fields hold 'YES', 'NO' or
        /// NULL, and ScreeningDate is a 'YYYY-MM-DD' string.
        /// </summary>
        public class EncounterDetail {
            public int EncounterId { get; set; }
            public int MFLCode { get; set; }
            public string ScreeningDate { get; set; }
            public string KnownHypertensive { get; set; }
            public string KnownHypertensiveTreatmentTypeCode { get; set; }
            public decimal? Height { get; set; }
            public decimal? Weight { get; set; }
            public decimal BMI { get; set; }
            public string TobaccoUse { get; set; }
            public string AlcoholUse { get; set; }
            public string HealthyDiet { get; set; }
            public string RoutineExcercise { get; set; }
            public string UserName { get; set; }
            public string KnownDiabetic { get; set; }
            public string KnownDiabeticTreatmentTypeCode { get; set; }
            public int? HoursAfterLastMeal { get; set; }
            public float? BloodSugarTestResult { get; set; }
            public string ReasonNoBloodSugarTest { get; set; }
        }

        /// <summary>
        /// Holds the person and encounter keys that GetScreeningsReadyForUpload passes to
        /// GetScreening.
        /// </summary>
        public class ReadyForUpload {
            public int ClientId { get; set; }
            public int EncounterId { get; set; }
        }

        /// <summary>
        /// Create the database tables at startp (at the splash screen)
        /// if the tables already exist then nothing happens.
        /// </summary>
        public bool CreateDB()
        {
            try
            {
                // CreateTable creates a missing table and adds missing columns but keeps existing
                // rows, so this runs on every start. Only SQLiteException is caught; any other
                // exception reaches the caller.
                using (var db = new SQLiteConnection(dbPath))
                {
                    db.CreateTable<User>();
                    db.CreateTable<UserLogin>();
                    db.CreateTable<Person>();
                    db.CreateTable<PersonPregnancyStatus>();
                    db.CreateTable<PersonLocator>();
                    db.CreateTable<PersonRiskFactor>();
                    db.CreateTable<PersonCurrentTreatment>();
                    db.CreateTable<PersonBPReading>();
                    db.CreateTable<PersonReferral>();
                    db.CreateTable<ServiceLocationType>();
                    db.CreateTable<ServiceLocation>();
                    db.CreateTable<Encounter>();
                    db.CreateTable<PersonVitals>();
                    db.CreateTable<PersonBSReading>();
                    db.CreateTable<FacilityReferral>();
                    db.CreateTable<FacilityEnrollment>();
                    db.CreateTable<Role>();
                    db.CreateTable<UserRole>();
                    db.CreateTable<HealthFacility>();
                }

                // Seeding runs after the tables exist because it inserts into Role.
                SeedDB();

                return true;
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Info("SQLiteEx", e.Message);
                return false;
            }
        }

        private void SeedDB() {
            try {

                // OR IGNORE skips a role only when a uniqueness constraint on Role rejects it. Any
                // failure here is logged, and CreateDB still returns true.
                string sql = "INSERT OR IGNORE INTO Role (RoleName) VALUES ('Admin'),('CanEnroll')";

                using (var db = new SQLiteConnection(dbPath)) {
                    var insert = db.CreateCommand(sql);
                    insert.ExecuteNonQuery();
                }
            } catch (SQLiteException e) {
                Android.Util.Log.Error("mpower Seed", e.Message);                
            }
        }

        public void ClearReferrals()
        {
            try {

                // Removes referrals for every facility, not just one MFL code.
                string sql = "DELETE FROM FacilityReferral";

                using (var db = new SQLiteConnection(dbPath)) {
                    var clear = db.CreateCommand(sql);
                    clear.ExecuteNonQuery();
                }
            } catch (System.Exception e) {
                Android.Util.Log.Error("mpower ClearReferrals", e.Message);                
            }
        }

        /// <summary>
        /// statusCode follows the enrollment codes: 0 = ready, 1 = uploaded and 2 = failed. An
        /// unknown clientId updates nothing and reports no error.
        /// </summary>
        public void UpdateEnrollmentUploadStatus(int clientId, int statusCode) {
            try {

                string sql = @"UPDATE FacilityEnrollment SET UploadStatus = ? WHERE ClientId = ?";

                using (var db = new SQLiteConnection(dbPath)) {
                    var update = db.CreateCommand(sql, statusCode, clientId);
                    update.ExecuteNonQuery();
                }
            } catch (System.Exception e) {
                Android.Util.Log.Error("mpower UpdateEnrollmentUploadStatus", e.Message);                
            }
        }

        public bool SaveFacilityEnrollment(EnrollmentViewModel enrollment)
        {
            // An existing enrollment is updated and its UploadStatus is set back to 0, so an
            // edited enrollment is queued again for upload. When no row exists for ClientId, the
            // insert path runs.
            string sqlUpdate = @"UPDATE FacilityEnrollment Set FileNumber=?,EnrollmentDate=?,UserName=?,UploadStatus=?,MFLCode=? WHERE ClientId = ?";
            // ToOADate counts days from 1899-12-30 and adding 2415018.5 turns that into a Julian
            // day number, which SQLite's DATE() and julianday() read directly. For example,
            // 2020-01-01 00:00 has an OA date of 43831, so 2458849.5 is stored.
            object[] updateArgs = new object[] { enrollment.PatientFileNumber, enrollment.EnrollmentDate.ToOADate() + 2415018.5, enrollment.UserName, 0, enrollment.MFLCode, enrollment.ClientId };

            string sqlInsert = @"INSERT INTO FacilityEnrollment (ClientId,FileNumber,EnrollmentDate,MFLCode,UserName,UploadStatus)VALUES (?,?,?,?,?,0)";
            object[] insertArgs = new object[] { enrollment.ClientId, enrollment.PatientFileNumber, enrollment.EnrollmentDate.ToOADate() + 2415018.5, enrollment.MFLCode, enrollment.UserName };
            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {
                    var update = db.CreateCommand(sqlUpdate, updateArgs);
                    // Zero rows updated means no enrollment exists for this client yet, so the
                    // insert runs.
                    if (update.ExecuteNonQuery() == 0)
                    {
                        var insert = db.CreateCommand(sqlInsert, insertArgs);
                        if (insert.ExecuteNonQuery() != 0)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("SaveFacilityEnrollment", e.Message);
                return false;
            }

        }

        public List<EnrollmentViewModel> GetEnrollmentsReadyForUpload()
        {
            try
            {
                // DATE() turns the stored Julian day into 'YYYY-MM-DD'. Returns an empty list when
                // nothing is waiting and null when the query fails.
                var sql = @"SELECT ClientId, DATE(EnrollmentDate) JulianEnrollmentDate, MFLCode, FileNumber PatientFileNumber, UserName FROM FacilityEnrollment WHERE UploadStatus = 0";
                List<EnrollmentViewModel> enrollments = new List<EnrollmentViewModel>();
                using (var db = new SQLiteConnection(dbPath))
                {
                    var command = db.CreateCommand(sql);
                    enrollments = command.ExecuteQuery<EnrollmentViewModel>();
                }

                return enrollments;
            }
            catch (Exception e)
            {
                Android.Util.Log.Error("mpower", e.Message);
                return null;
            }

        }

        public void InsertOrUpdateReferral(ReferralViewModel r) 
        {
            try
            {
                // Only inserts. When a row conflicts with a uniqueness constraint on
                // FacilityReferral, OR IGNORE leaves the existing row unchanged and reports no
                // error. ReferralComplete always starts at 0.
                string sql = @"INSERT OR IGNORE INTO FacilityReferral (ClientId, PhoneNumber, VoucherNumber ,FirstName ,LastName ,ReferredOn ,MFLCode ,ReferralComplete) VALUES (?, ?, ?, ?, ?, ?, ?, 0)";
                // Convert.ToDateTime parses ReferredOn, so it must be a date string that the
                // current culture can read; otherwise the exception is caught and only logged.
                object[] args = new object[] { r.ClientId, r.PhoneNumber, r.VoucherNumber, r.FirstName, r.LastName, Convert.ToDateTime(r.ReferredOn).ToOADate() + 2415018.5, r.MFLCode };
                Console.WriteLine(sql);
                using (var db = new SQLiteConnection(dbPath))
                {
                    var insert = db.CreateCommand(sql, args);
                    insert.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                Android.Util.Log.Error("mpower", e.Message);
            }
            
        }

        /// <summary>
        /// Create a new row in a table from a model object
        /// </summary>
        public bool Insert<T>(ref T data)
        {
            // No exception handling here, so constraint errors reach the caller. The ref parameter
            // is passed straight to Insert.
            using (var db = new SQLiteConnection(dbPath))
            {
                int numberOfRecordsInserted = db.Insert(data);
                if (numberOfRecordsInserted > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Insert a new user record if it doesnt exist
        /// otherwise update the record
        /// </summary>
        public bool InsertOrUpdateUser(User user, string password, List<UserRoleViewModel> userRoles)
        {
            // The password is stored exactly as passed, separate from the User object. The user is
            // matched on the exact UserName.
            string sqlUpdate = @"UPDATE User Set Email=?,FirstName=?,LastName=?,Password=?,LockoutEnabled=?,ChangePasswordNextLogin=? WHERE UserName = ?";
            object[] updateArgs = new object[] { user.Email, user.FirstName, user.LastName, password, user.LockoutEnabled ? 1 : 0, user.ChangePasswordNextLogin ? 1 : 0, user.UserName };

            string sqlInsert = @"INSERT INTO User (UserName,Email,FirstName, LastName, Password, LockoutEnabled, ChangePasswordNextLogin)VALUES (?,?,?,?,?,?,?)";
            object[] insertArgs = new object[] { user.UserName, user.Email, user.FirstName, user.LastName, password, user.LockoutEnabled ? 1 : 0, user.ChangePasswordNextLogin ? 1 : 0 };

            string sqlUserRole;

            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {
                    var update = db.CreateCommand(sqlUpdate, updateArgs);
                    // Zero rows updated means the user is new. Roles are then added after the
                    // insert; on the update path they are replaced. None of these steps run in a
                    // transaction, so a failure part way leaves the roles partly written.
                    if (update.ExecuteNonQuery() == 0)
                    {
                        var insert = db.CreateCommand(sqlInsert, insertArgs);
                        if (insert.ExecuteNonQuery() != 0)
                        {
                            foreach (var role in userRoles)
                            {
                                // Role names are matched case-insensitively: ToLower on this side
                                // and LOWER in SQL. A role name with no match yields a NULL RoleId
                                // rather than an error.
                                sqlUserRole = @"INSERT INTO UserRole(Userid, RoleId) VALUES((SELECT Id FROM User WHERE UserName = ?), (SELECT Id FROM Role WHERE LOWER(RoleName) = ?))";
                                db.CreateCommand(sqlUserRole, user.UserName, role.Role.ToLower()).ExecuteNonQuery();
                            }

                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // Deleting every existing role before re-adding keeps UserRole equal to
                        // the passed list. An empty list leaves the user with no roles.
                        string sqlDeleteUserRoles = @"DELETE FROM UserRole WHERE UserId = (SELECT Id FROM User WHERE UserName = ?)";
                        db.CreateCommand(sqlDeleteUserRoles, user.UserName).ExecuteNonQuery();

                        foreach (var role in userRoles)
                        {
                            sqlUserRole = @"INSERT INTO UserRole(Userid, RoleId) VALUES((SELECT Id FROM User WHERE UserName = ?), (SELECT Id FROM Role WHERE LOWER(RoleName) = ?))";
                            db.CreateCommand(sqlUserRole, user.UserName, role.Role.ToLower()).ExecuteNonQuery();
                        }


                        return true;
                    }
                }
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("InsertOrUpdateUser", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Update the pregnancy status of a person
        /// </summary>
        public bool UpdatePregnancyStatus(PersonPregnancyStatus personPregnancy)
        {


            string sqlUpdate = @"UPDATE PersonPregnancyStatus Set PregnancyStatus=? WHERE PersonId = ?";


            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {

                    // Returns false when the person has no pregnancy status row yet. This method
                    // never inserts, so the first save goes through SavePregnancyStatus.
                    if (db.CreateCommand(sqlUpdate, personPregnancy.PregnancyStatus, personPregnancy.PersonId).ExecuteNonQuery() != 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                }
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("mpower UpdatePregnancyStatus", e.Message);
                return false;
            }
        }

        public bool UpdatePerson(Person person)
        {


            // Returns false when no person has this Id.
            string sqlUpdate = @"UPDATE Person Set FirstName=?,LastName=?,YoB=?,Sex=? WHERE Id = ?";

            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {

                    if (db.CreateCommand(sqlUpdate, person.FirstName, person.LastName, person.YoB, person.Sex, person.Id).ExecuteNonQuery() != 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                }
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("UpdatePerson", e.Message);
                return false;
            }
        }

        public bool UpdateEncounterProgress(int encounterId, int sectionId, int isComplete)
        {


            // isComplete follows the Encounter codes: 0 = in progress, 1 = ready for upload, 2 =
            // uploaded and 3 = failed. Returns false when the encounter id does not exist.
            string sqlUpdate = @"UPDATE Encounter Set SectionId=?,IsComplete=? WHERE Id = ?";


            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {

                    if (db.CreateCommand(sqlUpdate, sectionId, isComplete, encounterId).ExecuteNonQuery() != 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                }
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("UpdateEncounterProgress", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Insert a new person record and return the saved record
        /// </summary>
        public Person SaveNewPerson(Person newPerson)
        {

            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {
                    // Reads back by newPerson.Id, so this relies on Insert having filled in the
                    // new key. Returns null when nothing was inserted.
                    if (db.Insert(newPerson) > 0)
                    {
                        return db.Find<Person>(newPerson.Id);
                    }

                    return null;
                }
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("SaveNewPerson", e.Message);
                return null;
            }
        }

        /// <summary>
        /// Save a new encounter
        /// the result of this method must be passed for the rest of the screening
        /// so that all the data links up
        /// </summary>
        public int SaveNewEncounter(int personId, int userId, int serviceLocationId)
        {

            // A new encounter starts at section 1 with IsComplete 0. All three times are Julian
            // day numbers taken from the local clock, using the same conversion as the enrollment
            // dates.
            Encounter newEncounter = new Encounter
            {
                PersonId = personId,
                ServiceLocationId = serviceLocationId,
                EncounterDate = Convert.ToDecimal(DateTime.Now.ToOADate() + 2415018.5),
                StartTime = Convert.ToDecimal(DateTime.Now.ToOADate() + 2415018.5),
                EndTime = Convert.ToDecimal(DateTime.Now.ToOADate() + 2415018.5),
                UserId = userId,
                SectionId = 1,
                IsComplete = 0
            };
            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {

                    if (db.Insert(newEncounter) > 0)
                    {
                        // Returns 0 as the failure value, so callers must treat 0 as "no
                        // encounter".
                        return newEncounter.Id;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("mpower SaveNewEncounter", e.Message);
                return 0;
            }

        }

        /// <summary>
        /// Save pregnancy status
        /// </summary>
        public bool SavePregnancyStatus(PersonPregnancyStatus personPregnancyStatus)
        {

            try
            {

                using (var db = new SQLiteConnection(dbPath))
                {
                    // Insert only; a second call for the same person adds another row unless a
                    // constraint on the table rejects it.
                    if (db.Insert(personPregnancyStatus) != 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("SavePregnancyStatus", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Insert a new service location type record if it doesnt exist
        /// otherwise update the record
        /// </summary>

        public bool InsertOrUpdateServiceLocationType(ServiceLocationType s)
        {
            try
            {
                // Types are keyed by LocationTypeCode; only the name is updated.
                string sqlUpdate = @"UPDATE ServiceLocationType Set LocationTypeName=? WHERE LocationTypeCode = ?";
                string sqlInsert = @"INSERT INTO ServiceLocationType (LocationTypeName,LocationTypeCode) VALUES (?,?)";

                using (var db = new SQLiteConnection(dbPath))
                {
                    var update = db.CreateCommand(sqlUpdate, s.LocationTypeName, s.LocationTypeCode);
                    if (update.ExecuteNonQuery() == 0)
                    {
                        var insert = db.CreateCommand(sqlInsert, s.LocationTypeName, s.LocationTypeCode);
                        if (insert.ExecuteNonQuery() != 0)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Android.Util.Log.Error("InsertOrUpdateServiceLocationType", e.Message);
                return false;
            }
        }
        /// <summary>
        /// Insert a new service location record if it doesnt exist
        /// otherwise update the record
        /// </summary>

        public bool InsertOrUpdateServiceLocation(ServiceLocationViewModel svm)
        {

            try
            {
                // The stored name is the MFL code, then " - ", then the name. For example, code
                // 12345 with "Town Clinic" gives "12345 - Town Clinic". The lookups by name
                // elsewhere expect this combined form. The argument order below follows the
                // placeholders: type code, MFL code, name, then MFL code again for the WHERE.
                string sqlUpdate = @"UPDATE ServiceLocation Set ServiceLocationTypeId=(select Id FROM ServiceLocationType WHERE LocationTypeCode = ?), ServiceLocationName = ? || ' - ' || ? WHERE MFLCode = ?";
                string sqlInsert = @"INSERT INTO ServiceLocation (ServiceLocationTypeId, MFLCode,ServiceLocationName) VALUES ((select Id FROM ServiceLocationType WHERE LocationTypeCode = ?),?,? ||' - ' || ?)";

                using (var db = new SQLiteConnection(dbPath))
                {
                    var update = db.CreateCommand(sqlUpdate, svm.ServiceLocationTypeCode, svm.MFLCode, svm.ServiceLocationName, svm.MFLCode);
                    if (update.ExecuteNonQuery() == 0)
                    {
                        // The insert takes the MFL code twice: once for the column and once as the
                        // start of the combined name.
                        var insert = db.CreateCommand(sqlInsert, svm.ServiceLocationTypeCode, svm.MFLCode, svm.MFLCode, svm.ServiceLocationName);
                        if (insert.ExecuteNonQuery() != 0)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Android.Util.Log.Error("InsertOrUpdate ServiceLocation", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Save locators
        /// </summary>
        public PersonLocator SaveNewLocators(PersonLocator personLocator)
        {

            // The OpdNumber argument is bound twice because the CASE reads it once for the test
            // and once for the value. An empty string is stored as NULL, while a NULL argument
            // stays NULL.
            string sqlUpdate = @"UPDATE PersonLocator Set PhoneNumber = ?, NationalId = ?, OpdNumber = CASE WHEN ? = '' THEN NULL ELSE ? END WHERE PersonId = ?";
            object[] updateArgs = new object[] { personLocator.PhoneNumber, personLocator.NationalId, personLocator.OpdNumber, personLocator.OpdNumber, personLocator.PersonId };

            string sqlInsert = @"INSERT INTO PersonLocator (PersonId, PhoneNumber, NationalId, OpdNumber) VALUES (?,?,?, CASE WHEN ? = '' THEN NULL ELSE ? END)";
            object[] insertArgs = new object[] { personLocator.PersonId, personLocator.PhoneNumber, personLocator.NationalId, personLocator.OpdNumber, personLocator.OpdNumber };

            string sqlNewLocator = @"SELECT * FROM PersonLocator WHERE PersonId = ?";

            List<PersonLocator> locators;

            try
            {

                using (var db = new SQLiteConnection(dbPath))
                {
                    var update = db.CreateCommand(sqlUpdate, updateArgs);
                    // Zero rows updated means the person has no locator row yet, so one is
                    // inserted. The insert result is not checked; the read below shows what was
                    // saved.
                    if (update.ExecuteNonQuery() == 0)
                    {
                        var insert = db.CreateCommand(sqlInsert, insertArgs);
                        insert.ExecuteNonQuery();
                    }

                    // Returns the stored row rather than the argument, so the NULL conversion of
                    // OpdNumber is visible to the caller. Returns null when no row exists.
                    locators = db.Query<PersonLocator>(sqlNewLocator, personLocator.PersonId);
                    return locators.FirstOrDefault();
                }
            }
            catch (Exception e)
            {
                Android.Util.Log.Error("mpower SaveNewLocators", e.Message);
                return null;
            }
        }

        /// <summary>
        /// Save screening risk factor data
        /// </summary>
        public PersonRiskFactor SaveRiskFactors(PersonRiskFactor personRiskFactor)
        {

            string sqlUpdate = @"UPDATE PersonRiskFactor Set AlcoholUse = ? , TobaccoUse = ? , HealthyDiet = ? , PhysicalActivity = ? WHERE PersonId = ?";
            object[] updateArgs = new object[] { personRiskFactor.AlcoholUse, personRiskFactor.TobaccoUse, personRiskFactor.HealthyDiet, personRiskFactor.PhysicalActivity, personRiskFactor.PersonId };

            string sqlInsert = @"INSERT INTO PersonRiskFactor (PersonId , AlcoholUse , TobaccoUse , HealthyDiet , PhysicalActivity) VALUES (?,?,?,?,?)";
            object[] insertArgs = new object[] { personRiskFactor.PersonId, personRiskFactor.AlcoholUse, personRiskFactor.TobaccoUse, personRiskFactor.HealthyDiet, personRiskFactor.PhysicalActivity };

            string sqlNewRiskFactor = @"SELECT * FROM PersonRiskFactor WHERE PersonId = ?";


            List<PersonRiskFactor> riskFacts;

            try
            {

                using (var db = new SQLiteConnection(dbPath))
                {
                    var update = db.CreateCommand(sqlUpdate, updateArgs);
                    if (update.ExecuteNonQuery() == 0)
                    {
                        var insert = db.CreateCommand(sqlInsert, insertArgs);
                        insert.ExecuteNonQuery();
                    }

                    riskFacts = db.Query<PersonRiskFactor>(sqlNewRiskFactor, personRiskFactor.PersonId);
                    return riskFacts.FirstOrDefault();
                }
            }
            catch (Exception e)
            {
                Android.Util.Log.Error("mpower SaveRiskFactors", e.Message);
                return null;
            }
        }

        /// <summary>
        /// Save current treatment data
        /// </summary>
        public PersonCurrentTreatment SaveCurrentTreatment(PersonCurrentTreatment personCurrentTreatment)
        {

            // Rows are keyed by person and condition name, ignoring case. GetScreening looks them
            // up as 'hypertension' and 'diabetes'.
            string sqlUpdate = @"UPDATE PersonCurrentTreatment Set KnownToHaveCondition = ? , CurrentlyOnTreatment = ? WHERE PersonId = ? AND LOWER(ConditionName) = LOWER(?)";
            object[] updateArgs = new object[] { personCurrentTreatment.KnownToHaveCondition, personCurrentTreatment.CurrentlyOnTreatment, personCurrentTreatment.PersonId, personCurrentTreatment.ConditionName };

            string sqlInsert = @"INSERT INTO PersonCurrentTreatment (PersonId , ConditionName , KnownToHaveCondition , CurrentlyOnTreatment)VALUES (?,?,?,?)";
            object[] insertArgs = new object[] { personCurrentTreatment.PersonId, personCurrentTreatment.ConditionName, personCurrentTreatment.KnownToHaveCondition, personCurrentTreatment.CurrentlyOnTreatment };

            string sqlNewCurrentTreatment = @"SELECT * FROM PersonCurrentTreatment WHERE PersonId = ? AND LOWER(ConditionName) = LOWER(?)";

            List<PersonCurrentTreatment> treatment;

            try
            {

                using (var db = new SQLiteConnection(dbPath))
                {
                    var update = db.CreateCommand(sqlUpdate, updateArgs);
                    if (update.ExecuteNonQuery() == 0)
                    {
                        var insert = db.CreateCommand(sqlInsert, insertArgs);
                        insert.ExecuteNonQuery();
                    }

                    treatment = db.Query<PersonCurrentTreatment>(sqlNewCurrentTreatment, personCurrentTreatment.PersonId, personCurrentTreatment.ConditionName);
                    return treatment.FirstOrDefault();
                }
            }
            catch (Exception e)
            {
                Android.Util.Log.Error("mpower SaveCurrentTreatment", e.Message);
                return null;
            }
        }

        /// <summary>
        /// Save screening blood pressure result
        /// </summary>
        public PersonBPReading SaveBPReading(PersonBPReading personBPReading)
        {

            // Readings are keyed by person and ScreeningSequence. ScreeningDate is written only on
            // insert; an update leaves the first date in place.
            string sqlUpdate = @"UPDATE PersonBPReading Set BPS = ? , BPD = ? WHERE PersonId = ? AND ScreeningSequence = ?";
            object[] updateArgs = new object[] { personBPReading.BPS, personBPReading.BPD, personBPReading.PersonId, personBPReading.ScreeningSequence };

            string sqlInsert = @"INSERT INTO PersonBPReading (PersonId , ScreeningDate , ScreeningSequence , BPS , BPD)VALUES (?,?,?,?,?)";
            object[] insertArgs = new object[] { personBPReading.PersonId, personBPReading.ScreeningDate, personBPReading.ScreeningSequence, personBPReading.BPS, personBPReading.BPD };

            string sqlNewBPReading = @"SELECT * FROM PersonBPReading WHERE PersonId = ? AND ScreeningSequence = ?";


            List<PersonBPReading> bPReadings;

            try
            {

                using (var db = new SQLiteConnection(dbPath))
                {
                    var update = db.CreateCommand(sqlUpdate, updateArgs);
                    if (update.ExecuteNonQuery() == 0)
                    {
                        var insert = db.CreateCommand(sqlInsert, insertArgs);
                        insert.ExecuteNonQuery();
                    }

                    bPReadings = db.Query<PersonBPReading>(sqlNewBPReading, personBPReading.PersonId, personBPReading.ScreeningSequence);
                    return bPReadings.FirstOrDefault();
                }
            }
            catch (Exception e)
            {
                Android.Util.Log.Error("mpower SaveBPReading", e.Message);
                return null;
            }
        }



        /// <summary>
        /// save vitals
        /// </summary>
        public bool SaveVitals(PersonVitals pv)
        {
            // Vitals are keyed by person and encounter, so each encounter keeps its own height and
            // weight.
            string sqlUpdate = @"UPDATE PersonVitals Set Weight=?, Height = ? WHERE PersonId = ? AND EncounterId = ?";

            string sqlInsert = @"INSERT INTO PersonVitals (PersonId,EncounterId,Weight,Height) VALUES (?,?,?,?)";

            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {
                    var update = db.CreateCommand(sqlUpdate, pv.Weight, pv.Height, pv.PersonId, pv.EncounterId);
                    if (update.ExecuteNonQuery() == 0)
                    {
                        var insert = db.CreateCommand(sqlInsert, pv.PersonId, pv.EncounterId, pv.Weight, pv.Height);
                        if (insert.ExecuteNonQuery() != 0)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Android.Util.Log.Error("mpower InsertOrUpdate PersonVitals", e.Message);
                return false;
            }

        }



        /// <summary>
        /// save blood sugar reading
        /// </summary>
        public bool SaveBloodSugarTest(int personId, int encounterId, int hoursLastMeal, float mmol)
        {
            // Clearing ReasonNoTest means that a recorded result replaces an earlier "no test"
            // reason for the same encounter.
            string sqlUpdate = @"UPDATE PersonBSReading Set  ReasonNoTest=NULL ,HoursLastMeal=? ,BloodSugarTestResult=? WHERE PersonId = ? AND EncounterId = ?";

            string sqlInsert = @"INSERT INTO PersonBSReading (PersonId,EncounterId,HoursLastMeal,BloodSugarTestResult) VALUES (?,?,?,?)";

            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {
                    // The float goes through decimal before double so that it keeps about 7
                    // significant digits. For example, 5.6f cast straight to double is
                    // 5.599999904632568, while through decimal it becomes 5.6. Without this, a
                    // value typed on a threshold would land on the wrong side of the BETWEEN 5.6
                    // AND 6.9 checks in the status queries.
                    var update = db.CreateCommand(sqlUpdate, hoursLastMeal, (double)(decimal)mmol, personId, encounterId);
                    if (update.ExecuteNonQuery() == 0)
                    {
                        var insert = db.CreateCommand(sqlInsert, personId, encounterId, hoursLastMeal, (double)(decimal)mmol);
                        if (insert.ExecuteNonQuery() != 0)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Android.Util.Log.Error("mpower SaveBloodSugarTest", e.Message);
                return false;
            }

        }

        public bool SaveNoBloodSugarTest(int personId, int encounterId, string reasonNoTest)
        {
            // Only ReasonNoTest is set; any stored result stays. The status queries check
            // ReasonNoTest before the result, so the reason wins.
            string sqlUpdate = @"UPDATE PersonBSReading Set  ReasonNoTest=? WHERE PersonId = ? AND EncounterId = ?";

            string sqlInsert = @"INSERT INTO PersonBSReading (PersonId,EncounterId,ReasonNoTest) VALUES (?,?,?)";

            // reasonNoTest must not be null. ToUpper runs before the try, so a null argument
            // throws NullReferenceException to the caller.
            string reason = reasonNoTest.ToUpper();

            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {
                    var update = db.CreateCommand(sqlUpdate, reason, personId, encounterId);
                    if (update.ExecuteNonQuery() == 0)
                    {
                        var insert = db.CreateCommand(sqlInsert, personId, encounterId, reason);
                        if (insert.ExecuteNonQuery() != 0)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Android.Util.Log.Error("mpower SaveNoBloodSugarTest", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Save a referral
        /// </summary>
        public PersonReferral SaveReferral(PersonReferral personReferral)
        {

            // The match on ReferredForCode ignores case, and the SET rewrites it with the casing
            // passed in. An empty VoucherNumber is stored as NULL, which is why that argument is
            // bound twice.
            string sqlUpdate = @"UPDATE PersonReferral Set MFLCode = ? , VoucherNumber = case when ? = '' then null else ? end , ReferredForCode = ? WHERE PersonId = ? AND LOWER(ReferredForCode) = LOWER(?)";
            object[] updateArgs = new object[] { personReferral.MFLCode, personReferral.VoucherNumber, personReferral.VoucherNumber, personReferral.ReferredForCode, personReferral.PersonId, personReferral.ReferredForCode };

            string sqlInsert = @"INSERT INTO PersonReferral (PersonId , MFLCode , VoucherNumber , ReferredForCode) VALUES (?,? ,case when ? = '' then null else ? end ,?)";
            object[] insertArgs = new object[] { personReferral.PersonId, personReferral.MFLCode, personReferral.VoucherNumber, personReferral.VoucherNumber, personReferral.ReferredForCode };

            // Filters on PersonId only, so when a person has several referral types the returned
            // row is whichever one SQLite yields first.
            string sqlNewReferral = @"SELECT * FROM PersonReferral WHERE PersonId = ? ";


            List<PersonReferral> referrals;

            try
            {

                using (var db = new SQLiteConnection(dbPath))
                {
                    var update = db.CreateCommand(sqlUpdate, updateArgs);
                    if (update.ExecuteNonQuery() == 0)
                    {
                        var insert = db.CreateCommand(sqlInsert, insertArgs);
                        insert.ExecuteNonQuery();
                    }

                    referrals = db.Query<PersonReferral>(sqlNewReferral, personReferral.PersonId);
                    return referrals.FirstOrDefault();
                }
            }
            catch (Exception e)
            {
                Android.Util.Log.Error("mpower SaveReferral", e.Message);
                return null;
            }
        }

        /// <summary>
        /// Select all users
        /// </summary>
        public List<User> SelectUsers()
        {
            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {
                    return db.Table<User>().ToList();
                }
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("SelectUsers", e.Message);
                return null;
            }
        }


        /// <summary>
        /// Select all health facilities
        /// </summary>

        public List<HealthFacility> SelectHealthFacilities()
        {
            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {
                    return db.Table<HealthFacility>().ToList();
                }
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("SelectHealthFacilities", e.Message);
                return null;
            }
        }

        /// <summary>
        /// Insert a new online login record
        /// </summary>
        public bool InsertOnlineLogin(string userName, double latitude, double longitude)
        {

            // LoginTime is stored as a Julian day so RecentOnlineLogin can subtract days directly.
            // OnlineLogin is fixed at 1 here.
            string sql = @"INSERT INTO UserLogin(UserId, LoginTime, OnlineLogin, Latitude, Longitude) VALUES ((Select Id FROM User WHERE UserName = ?), julianday('now'), 1, ?, ?)";

            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {
                    if (db.CreateCommand(sql, userName, latitude, longitude).ExecuteNonQuery() != 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("InsertOnlineLogin", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Insert a new login
        /// </summary>
        public bool InsertLogin(string userName, double latitude, double longitude, int isOnlineLogin, string serviceLocationName)
        {

            // When the user or the location name does not match, the subquery yields NULL for
            // UserId or ServiceLocationId; the insert still runs. Location names are matched
            // case-insensitively, in the combined "MFL code - name" form.
            string sql = @"INSERT INTO UserLogin(UserId, LoginTime, OnlineLogin, Latitude, Longitude, ServiceLocationId) VALUES ((Select Id FROM User WHERE UserName = ?), julianday('now'), ?, ?, ?, (select Id FROM ServiceLocation WHERE LOWER(ServiceLocationName) = LOWER(?)))";

            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {
                    if (db.CreateCommand(sql, userName, isOnlineLogin, latitude, longitude, serviceLocationName).ExecuteNonQuery() != 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("InsertLogin", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Check if a user is eligble to be logged in offline
        /// by testing if they have logged in online recently
        /// </summary>
        public bool RecentOnlineLogin(string userName)
        {

            // LoginTime is stored as a Julian day, so the subtraction gives days. A user counts as
            // recent when their last online login is at most 30 days old; 30.5 days gives 0. The
            // UserName and Password columns exist only to fill the UserDetail shape. A user with
            // no online login gives no row, so the method returns false.
            string sql = @"SELECT UserId, CASE WHEN julianday('now') - LastOnlineLogin > 30 THEN 0 ELSE 1 END AS RecentLogin, ? UserName , '' Password FROM (SELECT UserId, MAX(LoginTime) LastOnlineLogin FROM UserLogin WHERE OnlineLogin = 1 AND UserId = (select Id From User Where UserName = ?)GROUP BY UserId) A";

            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {
                    List<UserDetail> u = db.Query<UserDetail>(sql, userName, userName);
                    // No row means the user has never logged in online.
                    if (u.Count < 1)
                    {
                        return false;
                    }
                    else
                    {
                        if (u[0].RecentLogin == 1)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }

                }
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("Recent Login", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Call on login page before going offline
        /// to check if we have this user in the
        /// local offline data
        /// </summary>

        public bool CheckUserExistsLocal(string userName)
        {
            string sql = @"SELECT Id, 0 RecentLogin,UserName, Password FROM User WHERE UserName = ?";

            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {
                    if (db.Query<UserDetail>(sql, userName).Count > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                }
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("CheckUserExistsLocal", e.Message);
                return false;
            }
        }
        /// <summary>
        /// Same method as above but for credential validation
        /// on the local offline data
        /// </summary>
        public bool ValidateLocalCredentials(string userName, string password)
        {
            string sql = @"SELECT Id, 0 RecentLogin,UserName, Password FROM User WHERE UserName = ?";

            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {
                    // Expects the user to exist. With no matching row, [0] throws
                    // ArgumentOutOfRangeException, which this catch does not handle, so call
                    // CheckUserExistsLocal first. The password is compared as the exact stored
                    // string.
                    if (db.Query<UserDetail>(sql, userName)[0].Password == password)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("SelectUsers", e.Message);
                return false;
            }
        }


        /// <summary>
        /// Insert a new health facility record if it doesnt exist
        /// otherwise update the record
        /// </summary>

        public bool InsertOrUpdateHealthFacility(HealthFacility h)
        {

            // Facilities are keyed by MFLCode; only the name is updated.
            string sqlUpdate = @"UPDATE HealthFacility Set HealthFacilityName=? WHERE MFLCode = ?";
            string sqlInsert = @"INSERT INTO HealthFacility (MFLCode,HealthFacilityName) VALUES (?,?)";

            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {
                    var update = db.CreateCommand(sqlUpdate, h.HealthFacilityName, h.MFLCode);
                    if (update.ExecuteNonQuery() == 0)
                    {
                        var insert = db.CreateCommand(sqlInsert, h.MFLCode, h.HealthFacilityName);
                        if (insert.ExecuteNonQuery() != 0)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("InsertOrUpdateHealthFacility", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Get health facility MFL code from name
        /// from local db
        /// </summary>

        public int GetMFLCode(string hfName)
        {
            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {
                    // The whole table is loaded, then compared with exact, case-sensitive string
                    // equality. This differs from the LOWER() matching used in the SQL lookups.
                    // Returns 0 when no name matches.
                    ServiceLocation sl = db.Table<ServiceLocation>().ToList().Where((h) => h.ServiceLocationName == (hfName)).FirstOrDefault();
                    if (sl != null)
                    {
                        return sl.MFLCode;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("GetMFLCode", e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Get health facility MFL code from service location id
        /// from local db
        /// </summary>
        public int GetMFLCode(int ServiceLocationId)
        {
            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {
                    // The whole table is loaded and filtered in memory. Returns 0 when the id is
                    // unknown or the query fails.
                    ServiceLocation sl = db.Table<ServiceLocation>().ToList().Where((h) => h.Id == (ServiceLocationId)).FirstOrDefault();
                    if (sl != null)
                    {
                        return sl.MFLCode;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("GetMFLCode", e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Select all service location types
        /// </summary>
        public List<ServiceLocationType> SelectServiceLocationTypes()
        {
            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {
                    return db.Table<ServiceLocationType>().ToList();
                }
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("Select Service Location Types", e.Message);
                return null;
            }
        }

        /// <summary>
        /// Select service locations by type
        /// </summary>
        public List<ServiceLocationViewModel> SelectServiceLocationsByType(string serviceLocationType)
        {
            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {
                    // Filters by the type's display name, ignoring case, not by its code.
                    string sql = @"SELECT a.MFLCode, b.LocationTypeCode as ServiceLocationTypeCode, a.ServiceLocationName FROM ServiceLocation a INNER JOIN ServiceLocationType b ON a.ServiceLocationTypeId = b.Id WHERE LOWER(b.LocationTypeName) = LOWER(?)";
                    var command = db.CreateCommand(sql, serviceLocationType);
                    return command.ExecuteQuery<ServiceLocationViewModel>();
                }
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("Select Service Location Types", e.Message);
                return null;
            }
        }

        /// <summary>
        /// Select all service locations
        /// </summary>
        public List<ServiceLocationViewModel> SelectServiceLocations()
        {
            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {
                    string sql = @"SELECT a.MFLCode, b.LocationTypeCode as ServiceLocationTypeCode, a.ServiceLocationName FROM ServiceLocation a INNER JOIN ServiceLocationType b ON a.ServiceLocationTypeId = b.Id ";
                    var command = db.CreateCommand(sql);
                    return command.ExecuteQuery<ServiceLocationViewModel>();
                }
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("Select Service Location Types", e.Message);
                return null;
            }
        }

        public ScreeningEncounterViewModel GetScreening(int clientId, int encounterId)
        {
            ScreeningEncounterViewModel screening = new ScreeningEncounterViewModel();
            ClientDetail client = new ClientDetail();
            EncounterDetail encounter = new EncounterDetail();
            List<BPReading> readings = new List<BPReading>();
            List<Refer> refers = new List<Refer>();
            
            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {
                    string sql = @"SELECT a.Id ClientId ,c.PhoneNumber ,c.NationalId ,c.OpdNumber ,a.FirstName ,a.LastName ,a.YoB ,a.Sex ,d.PregnancyStatus FROM Person a " +
                                                " LEFT JOIN PersonLocator c ON a.Id = c.PersonId" +
                                                " LEFT JOIN PersonPregnancyStatus d ON a.Id = d.PersonId" +
                                                " WHERE a.Id = ?";

                    var command = db.CreateCommand(sql, clientId);
                    // FirstOrDefault gives null when the client does not exist, and the reads that
                    // follow then throw NullReferenceException. The catch below handles only
                    // SQLiteException, so that exception reaches the caller. The same holds when
                    // the encounter does not belong to the client.
                    client = command.ExecuteQuery<ClientDetail>().FirstOrDefault();
                    screening.PhoneNumber = client.PhoneNumber;
                    screening.NationalId = client.NationalId;
                    screening.OpdNumber = client.OpdNumber;
                    screening.FirstName = client.FirstName;
                    screening.LastName = client.LastName;
                    screening.YoB = client.YoB;
                    screening.Sex = client.Sex;
                    screening.ClientId = client.ClientId;
                    screening.PregnancyStatus = client.PregnancyStatus;

                    // A missing hypertension treatment row reads as 'NO', but a missing diabetes,
                    // risk factor or treatment row reads as NULL. Code that reads these fields
                    // must treat NULL as "not answered". BMI is weight in kg divided by height in
                    // metres squared. For example, 70 kg and 175 cm give 70 / 3.0625 = 22.857.
                    sql = @"SELECT b.Id EncounterId ,d.MFLCode ,DATE(b.EncounterDate) ScreeningDate ,CASE WHEN e.KnownToHaveCondition = 1 THEN 'YES' ELSE 'NO' END AS KnownHypertensive " +
                                        " ,CASE WHEN e.CurrentlyOnTreatment = 1 THEN 'YES' ELSE 'NO' END AS KnownHypertensiveTreatmentTypeCode" +
                                        " ,CASE WHEN i.KnownToHaveCondition = 1 THEN 'YES' WHEN i.KnownToHaveCondition = 0 THEN 'NO' ELSE NULL END AS KnownDiabetic " +
                                        " ,CASE WHEN i.CurrentlyOnTreatment = 1 THEN 'YES' WHEN i.CurrentlyOnTreatment = 0 THEN 'NO' ELSE NULL " +
                                        " END AS KnownDiabeticTreatmentTypeCode" +
                                        " ,g.Height ,g.Weight ,g.Weight/((g.Height/100.0)*(g.Height/100.0)) BMI ,CASE WHEN f.TobaccoUse = 1 THEN 'YES' WHEN f.TobaccoUse = 0 THEN 'NO' ELSE NULL END AS TobaccoUse " +
                                        " ,CASE WHEN f.AlcoholUse = 1 THEN 'YES' WHEN f.AlcoholUse = 0 THEN 'NO' ELSE NULL END AS AlcoholUse" +
                                        " ,CASE WHEN f.HealthyDiet = 1 THEN 'YES' WHEN f.HealthyDiet = 0 THEN 'NO' ELSE NULL END AS HealthyDiet" +
                                        " ,CASE WHEN f.PhysicalActivity = 1 THEN 'YES' WHEN  f.PhysicalActivity = 0 THEN 'NO' ELSE NULL END AS RoutineExcercise " +
                                        " ,h.UserName ,j.HoursLastMeal HoursAfterLastMeal ,j.BloodSugarTestResult ,j.ReasonNoTest ReasonNoBloodSugarTest " +
                                        " FROM Person a INNER JOIN Encounter b ON a.Id = b.PersonId" +
                                        " LEFT JOIN ServiceLocation d ON b.ServiceLocationId = d.Id" +
                                        " LEFT JOIN PersonCurrentTreatment e ON a.Id = e.PersonId AND LOWER(e.ConditionName) = 'hypertension' " +
                                        " LEFT JOIN PersonRiskFactor f ON a.Id = f.PersonId " +
                                        " LEFT JOIN PersonVitals g ON a.Id = g.PersonId AND b.Id = g.EncounterId" +
                                        " LEFT JOIN User h ON b.UserId = h.Id" +
                                        " LEFT JOIN PersonCurrentTreatment i ON a.Id = i.PersonId AND LOWER(i.ConditionName) = 'diabetes' " +
                                        " LEFT JOIN PersonBSReading j ON a.Id = j.PersonId AND b.Id = j.EncounterId" +
                                        " WHERE" +
                                        " a.Id = ? AND b.Id = ?";

                    command = db.CreateCommand(sql, clientId, encounterId);
                    encounter = command.ExecuteQuery<EncounterDetail>().FirstOrDefault();
                    // ScreeningDate arrives as 'YYYY-MM-DD' from DATE() applied to the stored
                    // Julian day.
                    screening.ScreeningDate = Convert.ToDateTime(encounter.ScreeningDate);
                    screening.MFLCode = encounter.MFLCode;
                    screening.KnownHypertensive = encounter.KnownHypertensive;
                    screening.KnownDiabetic = encounter.KnownDiabetic;
                    screening.KnownHypertensiveTreatmentTypeCode = encounter.KnownHypertensiveTreatmentTypeCode;
                    screening.KnownDiabeticTreatmentTypeCode = encounter.KnownDiabeticTreatmentTypeCode;
                    screening.Height = encounter.Height;
                    screening.Weight = encounter.Weight;
                    // Rounds to one decimal place, so 22.857 becomes 22.9.
                    screening.BMI = Math.Round(encounter.BMI, 1);
                    screening.TobaccoUse = encounter.TobaccoUse;
                    screening.AlcoholUse = encounter.AlcoholUse;
                    screening.HealthyDiet = encounter.HealthyDiet;
                    screening.RoutineExcercise = encounter.RoutineExcercise;
                    screening.EncounterId = encounter.EncounterId;
                    screening.UserName = encounter.UserName;
                    screening.HoursAfterLastMeal = encounter.HoursAfterLastMeal;
                    screening.BloodSugarTestResult = encounter.BloodSugarTestResult;
                    screening.ReasonNoBloodSugarTest = encounter.ReasonNoBloodSugarTest;

                    // Readings join to the person only, so BP readings from every encounter of
                    // this person are returned. The Encounter join only requires the encounter to
                    // exist.
                    sql = @"SELECT c.BPS BpSystolic ,c.BPD BpDiastolic ,c.ScreeningSequence BpSequence FROM Person a INNER JOIN Encounter b ON a.Id = b.PersonId INNER JOIN PersonBPReading c ON a.Id = c.PersonId WHERE a.Id = ? AND b.Id = ?";
                    command = db.CreateCommand(sql, clientId, encounterId);
                    readings = command.ExecuteQuery<BPReading>();
                    screening.BpReadings = readings;

                    // The inner join to ServiceLocation on MFLCode drops any referral whose
                    // facility code has no ServiceLocation row.
                    sql = @"SELECT d.MFLCode ,d.ServiceLocationName FacilityName ,c.ReferredForCode ReferralType  ,c.VoucherNumber" +
                                        " FROM Person a INNER JOIN Encounter b ON a.Id = b.PersonId INNER JOIN PersonReferral c ON a.Id = c.PersonId" +
                                        " INNER JOIN ServiceLocation d ON c.MFLCode = d.MFLCode WHERE a.Id = ? AND b.Id = ?";
                    command = db.CreateCommand(sql, clientId, encounterId);
                    refers = command.ExecuteQuery<Refer>();
                    screening.Referrals = refers;

                    return screening;
                }
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("GetScreening", e.Message);
                return null;
            }
        }

        public List<FacilityReferral> GetPendingReferrals(int mflCode)
        {
            List<FacilityReferral> referrals = new List<FacilityReferral>();

            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {
                    // Lists referrals for one facility whose client is not yet enrolled, or whose
                    // enrollment is still waiting to upload (UploadStatus 0), newest first. Once
                    // an enrollment is uploaded or failed, the referral drops out of this list.
                    string sql = @"SELECT a.Id, a.ClientId, a.PhoneNumber, a.VoucherNumber, a.FirstName, a.LastName, a.ReferredOn, a.ReferredByNames, a.ReferredByPhoneNumber, a.ReferralComplete, a.MFLCode FROM FacilityReferral a LEFT JOIN FacilityEnrollment b ON a.ClientId = b.ClientId WHERE a.MFLCode = ? AND (b.UploadStatus = 0 OR b.ClientId IS NULL)ORDER BY DATETIME(a.ReferredOn) DESC";
                    var command = db.CreateCommand(sql, mflCode);
                    referrals = command.ExecuteQuery<FacilityReferral>();
                }

                return referrals;
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("GetReferrals", e.Message);
                return null;
            }
        }

        public ReferralViewModel GetReferral(int clientId)
        {
            ReferralViewModel referral = new ReferralViewModel();

            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {
                    // ReferredOn comes back as a 'YYYY-MM-DD' string, which InsertOrUpdateReferral
                    // turns back into a Julian day through Convert.ToDateTime.
                    var sql = @"SELECT ClientId, PhoneNumber, VoucherNumber, FirstName, LastName, strftime('%Y-%m-%d',DATE(ReferredOn)) ReferredOn FROM FacilityReferral WHERE ClientId = ?";
                    var command = db.CreateCommand(sql, clientId);
                    referral = command.ExecuteQuery<ReferralViewModel>().FirstOrDefault();
                    Android.Util.Log.Info("sql", sql);
                }

                return referral;
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("mpower GetReferral", e.Message);
                return null;
            }
        }

        public List<ScreeningEncounterViewModel> GetScreeningsReadyForUpload()
        {
            ScreeningEncounterViewModel screening;
            List<ScreeningEncounterViewModel> screenings = new List<ScreeningEncounterViewModel>();

            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {
                    // IsComplete = 1 marks an encounter as finished and waiting for upload.
                    string sql = "SELECT a.PersonId ClientId ,a.Id EncounterId " +
                                        " FROM Encounter a " +
                                        " WHERE a.IsComplete = 1";

                    var command = db.CreateCommand(sql);
                    // Each encounter is read by a separate GetScreening call, which opens its own
                    // connection while this one stays open. A screening that fails inside
                    // GetScreening is added as null.
                    foreach (var screeningEncounter in command.ExecuteQuery<ReadyForUpload>())
                    {
                        screening = GetScreening(screeningEncounter.ClientId, screeningEncounter.EncounterId);
                        screenings.Add(screening);
                    }

                }
                return screenings;
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("GetScreening", e.Message);
                return null;
            }
        }

        /// <summary>
        /// Count the screenings and enrolments uploaded, refused and ready for upload
        /// </summary>
        public UploadStatistics GetUploadStatistics()
        {
            // Encounter.IsComplete uses 1 = ready, 2 = uploaded and 3 = failed.
            // FacilityEnrollment.UploadStatus uses 0 = ready, 1 = uploaded and 2 = failed. Each
            // column sums one count from each table. The query always returns exactly one row, so
            // First() cannot find it empty.
            string sql = @"SELECT (SELECT COUNT(*) FROM Encounter WHERE IsComplete = 2) + (SELECT COUNT(*) FROM FacilityEnrollment WHERE UploadStatus = 1) CompletedUpload, (SELECT COUNT(*) FROM Encounter WHERE IsComplete = 3) + (SELECT COUNT(*) FROM FacilityEnrollment WHERE UploadStatus = 2) FailedUpload, (SELECT COUNT(*) FROM Encounter WHERE IsComplete = 1) + (SELECT COUNT(*) FROM FacilityEnrollment WHERE UploadStatus = 0) ReadyToUpload";

            using (var db = new SQLiteConnection(dbPath))
            {
                return db.Query<UploadStatistics>(sql).First();
            }
        }

        public LoggedInUser GetUserVM(string userName)
        {
            LoggedInUser user = new LoggedInUser();
            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {
                    // CanEnroll is 1 only when the user holds the role named exactly 'CanEnroll',
                    // which SeedDB inserts. Returns null when no user has this name.
                    var sql = @"SELECT a.Id UserId ,a.UserName  ,a.FirstName  ,a.LastName  ,a.Password  ,a.ChangePasswordNextLogin  ,CASE WHEN b.UserId IS NULL THEN 0 ELSE 1 END AS CanEnroll FROM User a LEFT JOIN (SELECT UserId FROM UserRole WHERE RoleId = (Select Id FROM Role WHERE RoleName = 'CanEnroll')) b ON a.Id = b.UserId WHERE a.UserName = ?";
                    var command = db.CreateCommand(sql, userName);
                    user = command.ExecuteQuery<LoggedInUser>().FirstOrDefault();
                }

                return user;
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("mpower GetUserVM", e.Message);
                return null;
            }
        }

        public LoggedInLocation GetLocationVM(string serviceLocationName)
        {
            LoggedInLocation l = new LoggedInLocation();
            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {
                    // The name must be the combined "MFL code - name" form that
                    // InsertOrUpdateServiceLocation stores. The match ignores case.
                    var sql = @"SELECT a.Id LocationId ,a.ServiceLocationName LocationName  ,a.MFLCode  ,b.LocationTypeName LocationType  FROM ServiceLocation a INNER JOIN ServiceLocationType b ON a.ServiceLocationTypeId = b.Id  WHERE LOWER(a.ServiceLocationName) = LOWER(?)";
                    var command = db.CreateCommand(sql, serviceLocationName);
                    // First() throws InvalidOperationException when no location matches. The catch
                    // below does not handle it, so it reaches the caller.
                    l = command.ExecuteQuery<LoggedInLocation>().First();
                }

                return l;
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("mpower GetUserVM", e.Message);
                return null;
            }
        }

        public List<PendingEncounter> PendingEncounters()
        {
            List<PendingEncounter> encounters = new List<PendingEncounter>();
            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {
                    // The BP status uses the highest systolic and highest diastolic across all of
                    // the person's readings, not just this encounter's. Readings outside every
                    // band give a NULL status. For example, 135/80 gives 'Pre-Hypertensive', while
                    // 95/70 and 125/50 match no branch. For blood sugar, fewer than 8 hours since
                    // the last meal uses the random thresholds and 8 or more uses the fasting
                    // thresholds. Values in the gaps, such as a fasting 6.95 or a random 11.05,
                    // also give NULL. A stated ReasonNoTest is checked before any result.
                    string sql = "SELECT a.PersonId, a.Id EncounterId " +
                                        " , DATETIME(a.EncounterDate) ScreeningDate " +
                                        " , a.SectionId " +
                                        " , b.FirstName " +
                                        " , b.LastName " +
                                        " , CASE WHEN e.PhoneNumber IS NULL THEN 'No Phone Number' ELSE e.PhoneNumber END AS PhoneNumber" +
                                        " , strftime('%Y','now') - b.YoB Age  " +
                                        " , CASE WHEN c.PersonId IS NULL THEN 'Pending BP' " +
                                        "        WHEN c.BPS BETWEEN 100 and 129 AND c.BPD BETWEEN 60 and 84 THEN 'Normal BP' " +
                                        "        WHEN c.BPS BETWEEN 130 and 139 or c.BPD BETWEEN 85 and 89 THEN 'Pre-Hypertensive' " +
                                        "        WHEN c.BPS >= 140 or c.BPD >= 90 THEN 'Hypertensive' END AS HTNStatus " +
                                        " , CASE WHEN d.EncounterId IS NULL THEN 'Pending BS' " +
                                        "        WHEN d.ReasonNoTest IS NOT NULL THEN 'No BS Result(' || d.ReasonNoTest || ')' " +
                                        "        WHEN (d.HoursLastMeal < 8 AND d.BloodSugarTestResult BETWEEN 7.8 AND 11.0) " +
                                        "              OR (d.HoursLastMeal >= 8 AND d.BloodSugarTestResult BETWEEN 5.6 AND 6.9) THEN 'Pre-Diabetic' " +
                                        "        WHEN (d.HoursLastMeal < 8 AND d.BloodSugarTestResult >= 11.1) " +
                                        "              OR (d.HoursLastMeal >= 8 AND d.BloodSugarTestResult >= 7.0) THEN 'Diabetic' " +
                                        "        WHEN (d.HoursLastMeal < 8 AND d.BloodSugarTestResult < 7.8) " +
                                        "              OR (d.HoursLastMeal >= 8 AND d.BloodSugarTestResult < 5.6) THEN 'Normal BS'" +
                                        "   END AS DBStatus" +
                                        " FROM Encounter a INNER JOIN Person b ON a.PersonId = b.Id" +
                                        " LEFT JOIN (Select PersonId, MAX(BPS) BPS, MAX(BPD) BPD FROM PersonBPReading GROUP BY PersonId) c ON b.Id = c.PersonId" +
                                        " LEFT JOIN (Select EncounterId, ReasonNoTest, HoursLastMeal, BloodSugarTestResult FROM PersonBSReading) d ON a.Id = d.EncounterId" +
                                        " LEFT JOIN PersonLocator e ON a.PersonId = e.PersonId" +
                                        " WHERE a.IsComplete != 2" +
                                        " ORDER BY DATETIME(a.EncounterDate) DESC";
                    // Encounters with IsComplete = 2 (uploaded) are excluded; failed uploads (3)
                    // still appear. Age is the current year minus YoB, so it can be one year high
                    // before the birthday.
                    var command = db.CreateCommand(sql);
                    encounters = command.ExecuteQuery<PendingEncounter>();
                }

                return encounters;
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("mpower PendingEncounters", e.Message);
                // Returns the empty list on a query error, not null.
                return encounters;
            }
        }

        public MonthToDateSummary GetMonthToDateSummary(DateTime fromDate, DateTime toDate)
        {
            // The bounds are reduced to calendar days, so the time of day in fromDate and toDate
            // is ignored.
            string sFromDate = fromDate.ToString("yyyy-MM-dd");
            string sToDate = toDate.ToString("yyyy-MM-dd");

            MonthToDateSummary summary = new MonthToDateSummary();
            try
            {
                using (var db = new SQLiteConnection(dbPath))
                {
                    // Only uploaded encounters (IsComplete = 2) whose date falls within both
                    // bounds, inclusive, are counted. Counts are per encounter, so a person
                    // screened twice counts twice. Sex must be exactly 'female' or 'male'. A NULL
                    // status is not counted as screened, because NULL != 'Pending BP' does not
                    // evaluate to true. With no matching encounters, every SUM is NULL.
                    string sql = @"SELECT " +
                                                " SUM(FemaleScreenedHypertension)FemaleScreenedHypertension, SUM(MaleScreenedHypertension)MaleScreenedHypertension, SUM(FemalePreHypertensive)FemalePreHypertensive, SUM(MalePreHypertensive)MalePreHypertensive, SUM(FemaleHypertensive)FemaleHypertensive, SUM(MaleHypertensive)MaleHypertensive, SUM(FemaleScreenedDiabetes)FemaleScreenedDiabetes, SUM(MaleScreenedDiabetes)MaleScreenedDiabetes, SUM(FemalePreDiabetic)FemalePreDiabetic, SUM(MalePreDiabetic)MalePreDiabetic, SUM(FemaleDiabetic)FemaleDiabetic, SUM(MaleDiabetic)MaleDiabetic " +
                                                " FROM " +
                                                " (SELECT PersonId, Sex " +
                                                " , CASE WHEN HTNStatus != 'Pending BP' AND Sex = 'female' THEN 1 ELSE 0 END AS FemaleScreenedHypertension " +
                                                " , CASE WHEN HTNStatus != 'Pending BP' AND Sex = 'male' THEN 1 ELSE 0 END AS MaleScreenedHypertension " +
                                                " , CASE WHEN HTNStatus = 'Pre-Hypertensive' AND Sex = 'female' THEN 1 ELSE 0 END AS FemalePreHypertensive " +
                                                " , CASE WHEN HTNStatus = 'Pre-Hypertensive' AND Sex = 'male' THEN 1 ELSE 0 END AS MalePreHypertensive " +
                                                " , CASE WHEN HTNStatus = 'Hypertensive' AND Sex = 'female' THEN 1 ELSE 0 END AS FemaleHypertensive " +
                                                " , CASE WHEN HTNStatus = 'Hypertensive' AND Sex = 'male' THEN 1 ELSE 0 END AS MaleHypertensive " +
                                                " , CASE WHEN DBStatus != 'Pending BS' AND Sex = 'female' THEN 1 ELSE 0 END AS FemaleScreenedDiabetes" +
                                                " , CASE WHEN DBStatus != 'Pending BS' AND Sex = 'male' THEN 1 ELSE 0 END AS MaleScreenedDiabetes" +
                                                " , CASE WHEN DBStatus = 'Pre-Diabetic' AND Sex = 'female' THEN 1 ELSE 0 END AS FemalePreDiabetic " +
                                                " , CASE WHEN DBStatus = 'Pre-Diabetic' AND Sex = 'male' THEN 1 ELSE 0 END AS MalePreDiabetic " +
                                                " , CASE WHEN DBStatus = 'Diabetic' AND Sex = 'female' THEN 1 ELSE 0 END AS FemaleDiabetic " +
                                                " , CASE WHEN DBStatus = 'Diabetic' AND Sex = 'male' THEN 1 ELSE 0 END AS MaleDiabetic " +
                                                " FROM " +
                                                " (SELECT a.PersonId " +
                                                " , a.Id EncounterId  " +
                                                " , b.Sex  " +
                                                " , CASE WHEN c.PersonId IS NULL THEN 'Pending BP' " +
                                                "        WHEN c.BPS BETWEEN 100 and 129 AND c.BPD BETWEEN 60 and 84 THEN 'Normal BP' " +
                                                "        WHEN c.BPS BETWEEN 130 and 139 or c.BPD BETWEEN 85 and 89 THEN 'Pre-Hypertensive' " +
                                                "        WHEN c.BPS >= 140 or c.BPD >= 90 THEN 'Hypertensive' END AS HTNStatus  " +
                                                " , CASE WHEN d.EncounterId IS NULL THEN 'Pending BS' " +
                                                "        WHEN d.ReasonNoTest IS NOT NULL THEN 'No BS Result(' || d.ReasonNoTest || ')' " +
                                                "        WHEN(d.HoursLastMeal < 8 AND d.BloodSugarTestResult BETWEEN 7.8 AND 11.0) " +
                                                "             OR(d.HoursLastMeal >= 8 AND d.BloodSugarTestResult BETWEEN 5.6 AND 6.9) THEN 'Pre-Diabetic' " +
                                                "        WHEN(d.HoursLastMeal < 8 AND d.BloodSugarTestResult >= 11.1) " +
                                                "             OR(d.HoursLastMeal >= 8 AND d.BloodSugarTestResult >= 7.0) THEN 'Diabetic' " +
                                                "        WHEN(d.HoursLastMeal < 8 AND d.BloodSugarTestResult < 7.8) " +
                                                "             OR(d.HoursLastMeal >= 8 AND d.BloodSugarTestResult < 5.6) THEN 'Normal BS' " +
                                                "   END AS DBStatus  " +
                                                " FROM Encounter a INNER JOIN Person b ON a.PersonId = b.Id  " +
                                                " LEFT JOIN (Select PersonId, MAX(BPS) BPS, MAX(BPD) BPD FROM PersonBPReading GROUP BY PersonId) c ON b.Id = c.PersonId  " +
                                                " LEFT JOIN (Select EncounterId, ReasonNoTest, HoursLastMeal, BloodSugarTestResult FROM PersonBSReading) d ON a.Id = d.EncounterId " +
                                                " LEFT JOIN PersonLocator e ON a.PersonId = e.PersonId " +
                                                " WHERE a.IsComplete = 2 " +
                                                " AND DATE(a.EncounterDate) BETWEEN strftime('%Y-%m-%d',?) AND strftime('%Y-%m-%d',?)) a) b ";
                    var command = db.CreateCommand(sql, sFromDate, sToDate);
                    summary = command.ExecuteQuery<MonthToDateSummary>().FirstOrDefault();
                }

                return summary;
            }
            catch (Exception e)
            {
                Android.Util.Log.Error("mpower GetMonthToDateSummary", e.Message);
                // Returns the empty summary on any error, not null.
                return summary;
            }
        }

   

    }
}
