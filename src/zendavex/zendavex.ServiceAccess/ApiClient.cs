/*
 * Wraps one HttpClient per instance for the web API. Reads go through Get, which throws when the
 * status is not a success. Login and both uploads go through Status, which turns the status into a
 * ServerResponse instead. Every call blocks the calling thread until the response body is read.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using zendavex.Models;
using zendavex.ViewModels;

namespace zendavex.ServiceAccess
{
    /// <summary>
    /// HTTP client of the programme's web API. Its address is the ZENDAVEX_API_URL setting;
    /// calls after login carry the user name and password.
    /// </summary>
    public class ApiClient
    {
        public const string DefaultUrl = "http://127.0.0.1:5080/";
        static readonly JsonSerializerOptions Json = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        //one connection pool for all clients; each client only keeps its address and credentials
        static readonly HttpMessageHandler Handler = new SocketsHttpHandler();
        readonly HttpClient _http;

        public ApiClient(string userName = null, string password = null)
        {
            // Passing false keeps the shared Handler alive when this HttpClient is disposed. The
            // base address needs a trailing slash: with one, api/login is appended to its path;
            // without one, the last path segment is replaced.
            _http = new HttpClient(Handler, false) { BaseAddress = new Uri(Environment.GetEnvironmentVariable("ZENDAVEX_API_URL") ?? DefaultUrl) };
            // Without a user name no Authorization header is sent; a null password with a user
            // name encodes as the user name followed by a colon.
            if (userName != null)
                _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password)));
        }

        class LoginAnswer
        {
            public User User { get; set; }
            public List<UserRoleViewModel> Roles { get; set; }
        }

        public List<ServiceLocationType> GetServiceLocationTypes() => Get<List<ServiceLocationType>>("api/servicelocationtypes");

        public List<ServiceLocationViewModel> GetServiceLocations() => Get<List<ServiceLocationViewModel>>("api/servicelocations");

        public List<HealthFacility> GetHealthFacilities() => Get<List<HealthFacility>>("api/healthfacilities");

        public List<ReferralViewModel> GetReferrals(int mflCode) => Get<List<ReferralViewModel>>("api/referrals/" + mflCode);

        /// <summary>
        /// Check the credentials; on success the user and their roles
        /// </summary>
        public ServerResponse Login(out User user, out List<UserRoleViewModel> roles)
        {
            var response = _http.PostAsync("api/login", null).GetAwaiter().GetResult();
            // A failed status leaves the body unread and both out values null.
            var answer = response.IsSuccessStatusCode ? response.Content.ReadFromJsonAsync<LoginAnswer>(Json).GetAwaiter().GetResult() : null;
            user = answer?.User;
            roles = answer?.Roles;
            return Status(response);
        }

        public ServerResponse UploadScreening(ScreeningEncounterViewModel screening) => Status(_http.PostAsJsonAsync("api/screenings", screening, Json).GetAwaiter().GetResult());

        public ServerResponse UploadEnrollment(EnrollmentViewModel enrollment) => Status(_http.PostAsJsonAsync("api/enrollments", enrollment, Json).GetAwaiter().GetResult());

        T Get<T>(string path)
        {
            var response = _http.GetAsync(path).GetAwaiter().GetResult();
            // Throws HttpRequestException for any non-success status, which ServiceLocationManager
            // catches.
            response.EnsureSuccessStatusCode();
            return response.Content.ReadFromJsonAsync<T>(Json).GetAwaiter().GetResult();
        }

        static ServerResponse Status(HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
                return ServerResponse.Success;
            // Only 401 maps to InvalidCredentials; 403, 404, server errors and every other failure
            // give UnknownError.
            return response.StatusCode == HttpStatusCode.Unauthorized ? ServerResponse.InvalidCredentials : ServerResponse.UnknownError;
        }
    }
}
