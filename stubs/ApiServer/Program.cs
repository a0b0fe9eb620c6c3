// Stand-in for the programme's web API, which can't be had here: a small ASP.NET Core server on loopback serving
// exactly the calls that the app's ServiceAccess makes. Users, location types, locations and health facilities come
// from seed.json beside it; the screenings and enrolments it accepts are kept in memory and printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using zendavex.ViewModels;

namespace ApiServer
{
    public class SeedUser
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public List<string> Roles { get; set; }
    }

    public class Seed
    {
        public List<JsonElement> LocationTypes { get; set; }
        public List<JsonElement> Locations { get; set; }
        public List<JsonElement> HealthFacilities { get; set; }
        public List<SeedUser> Users { get; set; }
    }

    public static class Program
    {
        public const string DefaultUrl = "http://127.0.0.1:5080/";

        public static void Main(string[] args)
        {
            var app = Build(Environment.GetEnvironmentVariable("ZENDAVEX_API_URL") ?? DefaultUrl);
            app.Start();
            Console.WriteLine("ApiServer listening on " + string.Join(", ", app.Urls));
            app.WaitForShutdown();
        }

        /// <summary>The server on that address, with the seed data and nothing received yet.</summary>
        public static WebApplication Build(string url)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            var json = new JsonSerializerOptions(JsonSerializerDefaults.Web);
            var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")), json);
            var screenings = new List<ScreeningEncounterViewModel>();
            var enrolled = new HashSet<int>();

            SeedUser User(HttpRequest request)
            {
                var header = request.Headers.Authorization.ToString();
                if (!header.StartsWith("Basic "))
                    return null;
                var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(':', 2);
                return seed.Users.FirstOrDefault(u => u.UserName == credentials[0] && u.Password == credentials[1]);
            }

            IResult Authorized(HttpRequest request, Func<SeedUser, IResult> answer)
            {
                var user = User(request);
                return user == null ? Results.Unauthorized() : answer(user);
            }

            app.MapGet("/api/servicelocationtypes", () => seed.LocationTypes);
            app.MapGet("/api/servicelocations", () => seed.Locations);
            app.MapPost("/api/login", (HttpRequest request) => Authorized(request, user => Results.Ok(new
            {
                User = new { user.UserName, user.Email, user.FirstName, user.LastName, LockoutEnabled = false, ChangePasswordNextLogin = false },
                Roles = user.Roles.Select(r => new UserRoleViewModel { Role = r })
            })));
            app.MapGet("/api/healthfacilities", (HttpRequest request) => Authorized(request, user => Results.Ok(seed.HealthFacilities)));

            // Referrals of uploaded screenings to the facility that no uploaded enrolment has completed
            app.MapGet("/api/referrals/{mflCode:int}", (HttpRequest request, int mflCode) => Authorized(request, user =>
            {
                lock (screenings)
                {
                    return Results.Ok(screenings.Where(s => !enrolled.Contains(s.ClientId)).SelectMany(s => s.Referrals.Where(r => r.MFLCode == mflCode).Select(r => new ReferralViewModel
                    {
                        ClientId = s.ClientId,
                        PhoneNumber = s.PhoneNumber,
                        VoucherNumber = r.VoucherNumber,
                        FirstName = s.FirstName,
                        LastName = s.LastName,
                        ReferredOn = s.ScreeningDate.ToString("yyyy-MM-dd"),
                        MFLCode = mflCode
                    })).ToList());
                }
            }));

            app.MapPost("/api/screenings", (HttpRequest request, ScreeningEncounterViewModel s) => Authorized(request, user =>
            {
                if (string.IsNullOrWhiteSpace(s.FirstName) || string.IsNullOrWhiteSpace(s.LastName) || (s.Sex != "male" && s.Sex != "female")
                    || s.YoB < 1900 || s.ScreeningDate == default || s.BpReadings == null || s.BpReadings.Count == 0)
                    return Results.BadRequest("A screening needs the client's names, sex, year of birth, date and a blood pressure reading");
                lock (screenings)
                {
                    s.ClientId = screenings.Count + 1;
                    s.Referrals ??= new List<Refer>();
                    screenings.Add(s);
                }
                Console.WriteLine("accepted screening: client " + s.ClientId + ", " + s.FirstName + " " + s.LastName + ", " + s.Sex + ", born " + s.YoB
                    + ", BP " + string.Join(" ", s.BpReadings.Select(r => r.BpSystolic + "/" + r.BpDiastolic))
                    + ", BS " + (s.ReasonNoBloodSugarTest ?? s.BloodSugarTestResult + " mmol/L after " + s.HoursAfterLastMeal + " h")
                    + ", referred to " + (s.Referrals.Count == 0 ? "none" : string.Join(" ", s.Referrals.Select(r => r.MFLCode + " voucher " + r.VoucherNumber)))
                    + ", by " + user.UserName);
                return Results.Ok(new { s.ClientId });
            }));

            app.MapPost("/api/enrollments", (HttpRequest request, EnrollmentViewModel e) => Authorized(request, user =>
            {
                lock (screenings)
                {
                    var referred = screenings.Any(s => s.ClientId == e.ClientId && s.Referrals.Any(r => r.MFLCode == e.MFLCode));
                    if (!referred || string.IsNullOrWhiteSpace(e.PatientFileNumber) || !DateTime.TryParse(e.JulianEnrollmentDate, out _))
                        return Results.BadRequest("An enrolment needs a client referred to the facility, a file number and a date");
                    enrolled.Add(e.ClientId);
                }
                Console.WriteLine("accepted enrolment: client " + e.ClientId + " at " + e.MFLCode + ", file " + e.PatientFileNumber + ", on " + e.JulianEnrollmentDate + ", by " + user.UserName);
                return Results.Ok();
            }));
            return app;
        }
    }
}
