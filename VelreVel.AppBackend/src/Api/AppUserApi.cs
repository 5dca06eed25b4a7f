using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Polly;
using Refit;
using VelreVel.AppBackend.Api.Interfaces;
using VelreVel.AppBackend.Events;
using VelreVel.AppBackend.Model;
using VelreVel.AppBackend.Resources;
using VelreVel.AppBackend.Security;
using Sentry;

namespace VelreVel.AppBackend.Api
{
    public class AppUserApi : ApiBase
    {
        /// <summary>
        /// Single shared instance; all callers share UserData and the Random used for references.
        /// </summary>
        private static AppUserApi _instance;
        private static object _syncroot = new object();
        private static string _authToken;

        private AppUser _userData;

        public static AppUserApi Instance
        {
            get
            {
                // The lock only guards creation, so one AppUserApi is built even under concurrent
                // first access. Later reads still take the lock on every access.
                lock (_syncroot)
                {
                    if (_instance == null)
                    {
                        _instance = new AppUserApi();
                    }
                }

                return _instance;
            }
        }

        public static void Setup(string authenticationToken)
        {
            if (string.IsNullOrEmpty(authenticationToken))
            {
                throw new InvalidOperationException("A authentication token is required.");
            }

            // The token is stored Base64-encoded, and every call passes that encoded form. Setup
            // must run before any request method, or those methods throw.
            _authToken = Instance.Base64Encode(authenticationToken);
        }

        public AppUser UserData
        {
            get => _userData;
            set => _userData = value;
        }

        private Random random = new Random();

        /// <summary>
        /// Private so that instances come only through Instance. The SSL validator is initialised
        /// once, when the singleton is first built.
        /// </summary>
        private AppUserApi()
        {
            SslValidator.Initialize();
        }

        public async Task GetUserById(string id)
        {
            // When offline, callers are told through a failed completion event instead of an
            // exception, and no request is made.
            if (!IsOnline)
            {              
                ApiEvents.Instance.AppUser.RaiseRequestCompleteEvent(
                    this, new AppBackend.Events.Models.AppUserEventArgs(DateTime.Now, false, $"APP CURRENTLY OFFLINE")
                );
                return;
            }
            
            // Unlike the offline case, a missing token throws and is not reported as an event. It
            // escapes the try below, so it reaches the caller.
            if (string.IsNullOrEmpty(_authToken))
            {
                throw new InvalidOperationException("A authentication token is required, please call VersionApi.Setup first.");
            }

            // Any exception after this point is only sent to Sentry and raises no event, so a
            // subscriber may never hear back for that call.
            try
            {               
                DateTime requestedAt = DateTime.Now;

                var result = await UserByIdGET(_authToken, id);              
                // UserByIdGET only ever reports OK together with content, so the "No Content"
                // branch below is not reached from it.
                if (result.response != null && result.status == HttpStatusCode.OK)
                {
                    ApiEvents.Instance.AppUser.RaiseRequestCompleteEvent(
                        this, new AppBackend.Events.Models.AppUserEventArgs(requestedAt, result.response)
                    );
                    // UserData is updated only after subscribers have been notified, so handlers
                    // still see the previous value.
                    UserData = result.response;
                }
                else if (result.response == null && result.status == HttpStatusCode.OK)
                {                
                    ApiEvents.Instance.AppUser.RaiseRequestCompleteEvent(
                        this, new AppBackend.Events.Models.AppUserEventArgs(requestedAt, true, $"{result.status} - No Content")
                    );
                }
                else
                {                 
                    ApiEvents.Instance.AppUser.RaiseRequestCompleteEvent(
                        this, new AppBackend.Events.Models.AppUserEventArgs(requestedAt, false, $"{result.status} - FAILED")
                    );
                }
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// Maps the outcome to a status code instead of throwing. OK means content was returned.
        /// BadRequest means no content, whatever the server's real code was. BadGateway means an
        /// ArgumentException, and InternalServerError means any other exception.
        /// </summary>
        private async Task<(HttpStatusCode status, AppUser response)> UserByIdGET(string authToken, string id)
        {
            try
            {
                var apiResponse = GetRestService<IAppUserApi>(Config.BaseUri);

                PolicyResult<ApiResponse<AppUser>> response = null;
                // ExecuteAndCaptureAsync captures a final failure instead of throwing it. In that
                // case Result may be null, and reading Content then throws into the general catch
                // below.
                response = await Policy.ExecuteAndCaptureAsync(async () =>
                {
                    return await apiResponse.GetUserById(authToken, id);
                });

                // Only the presence of content decides success; the response's own status code is
                // not checked.
                if (response.Result.Content != null)
                {
                    return (HttpStatusCode.OK, response.Result.Content);
                }
                else
                {
                    return (HttpStatusCode.BadRequest, null);
                }
            }
            catch (UriFormatException ex)
            {
                SentrySdk.CaptureException(ex);
                return (HttpStatusCode.BadRequest, null);
            }
            catch (ArgumentException ex)
            {
                SentrySdk.CaptureException(ex);
                return (HttpStatusCode.BadGateway, null);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                return (HttpStatusCode.InternalServerError, null);
            }
        }

        public async Task GetUserByAccountNumber(string number)
        {
            if (!IsOnline)
            {              
                ApiEvents.Instance.AppUser.RaiseRequestCompleteEvent(
                    this, new AppBackend.Events.Models.AppUserEventArgs(DateTime.Now, false, $"APP CURRENTLY OFFLINE")
                );
                return;
            }
            
            if (string.IsNullOrEmpty(_authToken))
            {
                throw new InvalidOperationException("A authentication token is required, please call VersionApi.Setup first.");
            }

            try
            {
                // The account number is never sent in plain form, only inside the padded, encoded
                // reference. Timestamp is in UTC ticks, while requestedAt below uses local time.
                AppUserByRossoRequest reqBody = new AppUserByRossoRequest()
                {
                    AppId = "com.example.realapp",
                    Timestamp = DateTime.UtcNow.Ticks,
                    Reference = GenerateReference(number)
                };
                
                DateTime requestedAt = DateTime.Now;

                var result = await UserByNumberPOST(_authToken, reqBody);              
                if (result.response != null && result.status == HttpStatusCode.OK)
                {
                    ApiEvents.Instance.AppUser.RaiseRequestCompleteEvent(
                        this, new AppBackend.Events.Models.AppUserEventArgs(requestedAt, result.response)
                    );
                    UserData = result.response;                  
                }
                else if (result.response == null && result.status == HttpStatusCode.OK)
                {                 
                    ApiEvents.Instance.AppUser.RaiseRequestCompleteEvent(
                        this, new AppBackend.Events.Models.AppUserEventArgs(requestedAt, true, $"{result.status} - No Content")
                    );
                }
                else if (result.status == HttpStatusCode.NotFound)
                {                
                    ApiEvents.Instance.AppUser.RaiseRequestCompleteEvent(
                        this, new AppBackend.Events.Models.AppUserEventArgs(requestedAt, true, $"{result.status} - Not Found")
                    );
                }
                else
                {
                    ApiEvents.Instance.AppUser.RaiseRequestCompleteEvent(
                        this, new AppBackend.Events.Models.AppUserEventArgs(requestedAt, false, $"{result.status} - FAILED")
                    );
                }
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }

        private async Task<(HttpStatusCode status, AppUser response)> UserByNumberPOST(string authToken, AppUserByRossoRequest body)
        {
            try
            {
                var apiResponse = GetRestService<IAppUserApi>(Config.BaseUri);

                PolicyResult<ApiResponse<AppUser>> response = null;
                response = await Policy.ExecuteAndCaptureAsync(async () =>
                {
                    return await apiResponse.GetUserByNumber(authToken, body);
                });

                if (response.Result.Content != null)
                {
                    return (HttpStatusCode.OK, response.Result.Content);
                }
                // Only NotFound is passed through from the real response; every other code without
                // content becomes BadRequest.
                if (response.Result.StatusCode == HttpStatusCode.NotFound)
                {
                    return (HttpStatusCode.NotFound, null);
                }
                else
                {
                    return (HttpStatusCode.BadRequest, null);
                }
            }
            catch (UriFormatException ex)
            {
                SentrySdk.CaptureException(ex);
                return (HttpStatusCode.BadRequest, null);
            }
            catch (ArgumentException ex)
            {
                SentrySdk.CaptureException(ex);
                return (HttpStatusCode.BadGateway, null);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                return (HttpStatusCode.InternalServerError, null);
            }
        }
        
        public async Task RequestUser(RequestType reqType, string number)
        {
            if (!IsOnline)
            {              
                ApiEvents.Instance.AppUser.RaiseRequestCompleteEvent(
                    this, new AppBackend.Events.Models.AppUserEventArgs(DateTime.Now, false, $"APP CURRENTLY OFFLINE") { RequestType = reqType }
                );
                return;
            }
            
            if (string.IsNullOrEmpty(_authToken))
            {
                throw new InvalidOperationException("A authentication token is required, please call VersionApi.Setup first.");
            }

            try
            {
                // Any request type other than the two handled here sends an empty reference type.
                string rType = "";
                if (reqType == RequestType.ROSSO) {
                    rType = "r";
                } else if (reqType == RequestType.ONE_SIGNAL) {
                    rType = "o";
                }
                
                AppUserRequest reqBody = new AppUserRequest()
                {
                    AppId = "com.example.realapp",
                    Timestamp = DateTime.UtcNow.Ticks,
                    Reference = GenerateReference(number),
                    ReferenceType = rType,
                };
                
                DateTime requestedAt = DateTime.Now;

                var result = await RequestUserPOST(_authToken, reqBody);              
                if (result.response != null && result.status == HttpStatusCode.OK)
                {
                    ApiEvents.Instance.AppUser.RaiseRequestCompleteEvent(
                        this, new AppBackend.Events.Models.AppUserEventArgs(requestedAt, result.response) { RequestType = reqType }
                    );
                    UserData = result.response;                  
                }
                else if (result.response == null && result.status == HttpStatusCode.OK)
                {                 
                    ApiEvents.Instance.AppUser.RaiseRequestCompleteEvent(
                        this, new AppBackend.Events.Models.AppUserEventArgs(requestedAt, true, $"{result.status} - No Content") { RequestType = reqType }
                    );
                }
                else if (result.status == HttpStatusCode.NotFound)
                {                
                    ApiEvents.Instance.AppUser.RaiseRequestCompleteEvent(
                        this, new AppBackend.Events.Models.AppUserEventArgs(requestedAt, true, $"{result.status} - Not Found") { RequestType = reqType }
                    );
                }
                else
                {
                    ApiEvents.Instance.AppUser.RaiseRequestCompleteEvent(
                        this, new AppBackend.Events.Models.AppUserEventArgs(requestedAt, false, $"{result.status} - FAILED") { RequestType = reqType }
                    );
                }
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// Same status mapping as UserByNumberPOST, so a missing user on this request also reports
        /// NotFound.
        /// </summary>
        private async Task<(HttpStatusCode status, AppUser response)> RequestUserPOST(string authToken, AppUserRequest body)
        {
            try
            {
                var apiResponse = GetRestService<IAppUserApi>(Config.BaseUri);

                PolicyResult<ApiResponse<AppUser>> response = null;
                response = await Policy.ExecuteAndCaptureAsync(async () =>
                {
                    return await apiResponse.RequestUser(authToken, body);
                });

                if (response.Result.Content != null)
                {
                    return (HttpStatusCode.OK, response.Result.Content);
                }
                if (response.Result.StatusCode == HttpStatusCode.NotFound)
                {
                    return (HttpStatusCode.NotFound, null);
                }
                else
                {
                    return (HttpStatusCode.BadRequest, null);
                }
            }
            catch (UriFormatException ex)
            {
                SentrySdk.CaptureException(ex);
                return (HttpStatusCode.BadRequest, null);
            }
            catch (ArgumentException ex)
            {
                SentrySdk.CaptureException(ex);
                return (HttpStatusCode.BadGateway, null);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                return (HttpStatusCode.InternalServerError, null);
            }
        }
        
        /// <summary>
        /// Create a new user by calling the API method of the same name and
        /// forward the result to the event system.
        /// </summary>
        public async Task CreateUser(AppUser user)
        {
            if (!IsOnline)
            {              
                ApiEvents.Instance.AppUser.RaiseOperationCompleteEvent(
                    this, new AppBackend.Events.Models.AppUserEventArgs(DateTime.Now, false, $"APP CURRENTLY OFFLINE")
                );
                return;
            }
            
            if (string.IsNullOrEmpty(_authToken))
            {
                throw new InvalidOperationException("A authentication token is required, please call VersionApi.Setup first.");
            }
            
            try
            {
                DateTime requestedAt = DateTime.Now;

                var result = await CreateUserPOST(_authToken, user);
                // Success here means the service returned non-null content; that content is
                // treated as the new user's id.
                if (result.response != null && result.status == HttpStatusCode.OK)
                {
                    ApiEvents.Instance.AppUser.RaiseOperationCompleteEvent(
                        this, new AppBackend.Events.Models.AppUserEventArgs(requestedAt, true, result.response)
                    );
                    // This blocks the calling thread for 100 ms before the follow-up fetch, rather
                    // than awaiting a delay.
                    System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(100));
                    // The create response is a raw string that may still carry JSON quotes, so
                    // they are removed before it is used as the id. This raises a second,
                    // request-complete event after the operation-complete event above, and the
                    // fetched user replaces UserData.
                    await GetUserById(result.response.Replace("\"", ""));
                }
                else if (result.response == null && result.status == HttpStatusCode.OK)
                {                
                    ApiEvents.Instance.AppUser.RaiseOperationCompleteEvent(
                        this, new AppBackend.Events.Models.AppUserEventArgs(requestedAt, false, $"{result.status} - No Content")
                    );
                }
                else
                {
                    ApiEvents.Instance.AppUser.RaiseOperationCompleteEvent(
                        this, new AppBackend.Events.Models.AppUserEventArgs(requestedAt, false, $"{result.status} - FAILED")
                    );
                }
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }
        
        /// <summary>
        /// Returns the raw response body as a string rather than a deserialized user.
        /// </summary>
        private async Task<(HttpStatusCode status, string response)> CreateUserPOST(string authToken, AppUser body)
        {
            try
            {
                var apiResponse = GetRestService<IAppUserApi>(Config.BaseUri);

                PolicyResult<ApiResponse<string>> response = null;
                response = await Policy.ExecuteAndCaptureAsync(async () =>
                {
                    return await apiResponse.CreateNewUser(authToken, body);
                });

                if (response.Result.Content != null)
                {
                    return (HttpStatusCode.OK, response.Result.Content);
                }
                else
                {
                    return (HttpStatusCode.BadRequest, null);
                }
            }
            catch (UriFormatException ex)
            {
                SentrySdk.CaptureException(ex);
                return (HttpStatusCode.BadRequest, null);
            }
            catch (ArgumentException ex)
            {
                SentrySdk.CaptureException(ex);
                return (HttpStatusCode.BadGateway, null);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                return (HttpStatusCode.InternalServerError, null);
            }
        }

        /// <summary>
        /// Update a user through the API and forward the result to the event system.
        /// </summary>
        public async Task UpdateUser(AppUser user)
        {
            if (!IsOnline)
            {              
                ApiEvents.Instance.AppUser.RaiseOperationCompleteEvent(
                    this, new AppBackend.Events.Models.AppUserEventArgs(DateTime.Now, false, $"APP CURRENTLY OFFLINE")
                );
                return;
            }
            
            if (string.IsNullOrEmpty(_authToken))
            {
                throw new InvalidOperationException("A authentication token is required, please call VersionApi.Setup first.");
            }
            
            try
            {
                DateTime requestedAt = DateTime.Now;

                var result = await UpdateUserPUT(_authToken, user);
                // Any OK status counts as success, whatever the body contains. A success is still
                // reported with the text "No Content".
                if (result.status == HttpStatusCode.OK)
                {
                    ApiEvents.Instance.AppUser.RaiseOperationCompleteEvent(
                        this, new AppBackend.Events.Models.AppUserEventArgs(requestedAt, true, $"{result.status} - No Content")
                    );
                }
                else
                {
                    ApiEvents.Instance.AppUser.RaiseOperationCompleteEvent(
                        this, new AppBackend.Events.Models.AppUserEventArgs(requestedAt, false, $"{result.status} - FAILED")
                    );
                }
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }
        
        /// <summary>
        /// Sends the user's own Id as the path value, so body.Id must be set before calling. A null
        /// body throws inside the policy call.
        /// </summary>
        private async Task<(HttpStatusCode status, string response)> UpdateUserPUT(string authToken, AppUser body)
        {
            try
            {
                var apiResponse = GetRestService<IAppUserApi>(Config.BaseUri);

                PolicyResult<ApiResponse<string>> response = null;
                response = await Policy.ExecuteAndCaptureAsync(async () =>
                {
                    return await apiResponse.UpdateUser(authToken, body.Id, body);
                });

                if (response.Result.Content != null)
                {
                    return (HttpStatusCode.OK, response.Result.Content);
                }
                else
                {
                    return (HttpStatusCode.BadRequest, null);
                }
            }
            catch (UriFormatException ex)
            {
                SentrySdk.CaptureException(ex);
                return (HttpStatusCode.BadRequest, null);
            }
            catch (ArgumentException ex)
            {
                SentrySdk.CaptureException(ex);
                return (HttpStatusCode.BadGateway, null);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                return (HttpStatusCode.InternalServerError, null);
            }
        }

        #region Auth
        /// <summary>
        /// Wraps the number in two 10-digit random pads and Base64-encodes the whole, so the same
        /// number gives a different reference on each call. Example: number "12345" becomes Base64
        /// of "4829105736" + "12345" + "0917264583", a 25-character string. The server must strip
        /// exactly 10 characters from each end to recover the number.
        /// </summary>
        private string GenerateReference(string number)
        {
            string padLeft = RandomString(10);
            string padRight = RandomString(10);

            return Base64Encode(padLeft + number + padRight);
        }

        /// <summary>
        /// Returns a string of decimal digits of the given length; a length of zero gives an empty
        /// string.
        /// </summary>
        private string RandomString(int length)
        {
            const string glyphs = "0123456789";

            // Uses the instance Random, which is not thread-safe, so concurrent calls on the
            // shared instance can interleave on it.
            return new string(Enumerable.Repeat(glyphs, length).Select(s => s[random.Next(s.Length)]).ToArray());
        }
        #endregion
    }
}
