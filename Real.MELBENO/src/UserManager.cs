/*
 * Manages one process-wide user session against a remote account service: logging in with a
 * password or an external provider, registering, recovering a password, refreshing tokens, and
 * reading, updating or deleting the user and their addresses. Init must run first; it creates the
 * single UserManager and picks a BaseProfile that supplies every URL and client credential. Each
 * request method makes a GUID request id, builds the URL, auth header and body from that profile
 * and the current Token, hands success and failure callbacks to LoginComponent or UserComponent,
 * and returns the id at once. Results arrive later through the public event handlers, which carry
 * that id. Token, the cached User and Addresses are the shared state these callbacks read and
 * replace.
 */
using System;
using System.Collections.Generic;
using System.Net;
using RenbeTro.BaseApi.Logging;
using Newtonsoft.Json.Linq;
using Real.MELBENO.Events;
using Real.MELBENO.Http;
using Real.MELBENO.Jobs;
using Real.MELBENO.Profile;
using Real.MELBENO.Profile.Profiles;
using Real.MELBENO.Schemas;
using Real.MELBENO.Schemas.Generated;
using Real.MELBENO.Util;
using Generated = Real.MELBENO.Schemas.Generated;

namespace Real.MELBENO
{
    /// <summary>
    /// Singleton: the constructor is private, and the only instance is created in Init and reached
    /// through Instance.
    /// </summary>
    public class UserManager
    {

        /// <summary>
        /// Prefix that tags every log entry written by this class.
        /// </summary>
        private readonly string TAG = "MELBENO.UserManager";

        /// <summary>
        /// Lock object for the instance assignment in Init; only that assignment is guarded, not
        /// the profile setup that follows it.
        /// </summary>
        private static readonly object _syncroot = new object();
        /// <summary>
        /// Null until Init runs; every later Init call replaces it with a new manager, dropping the
        /// previous Token, User and event subscribers.
        /// </summary>
        private static UserManager _instance;

        /// <summary>
        /// Supplies all endpoint URLs and client credentials; it is assigned only by UpdateProfile,
        /// which always picks one of the three profile types, so it is never null once Init has
        /// finished.
        /// </summary>
        private BaseProfile _profile;
        /// <summary>
        /// Static, so the chosen mode outlives any single instance; changing it goes through the
        /// ActiveProfile setter, which rebuilds _profile.
        /// </summary>
        private static ProfileMode _activeProfile;

        private LoginComponent _loginClient;
        private UserComponent _userClient;

        /// <summary>
        /// User data last received from GetUser, UpdateUser or UpdateUserProperty; a null response
        /// leaves the old value in place, and DeleteUser's success clears it.
        /// </summary>
        private Generated.User _user;

        /// <summary>
        /// These are public delegate fields, not events, so assigning with = replaces any earlier
        /// handlers; use += to add one.
        /// </summary>
        public EventHandler<LoginCompleteEventArgs> LoginComplete;
        public EventHandler<TokenRefreshedEventArgs> TokenRefreshed;

        public EventHandler<UpdateCompleteEventArgs> UpdateCompleted;

        /// <summary>
        /// The shared completion channel for most requests; handlers match the request id in the
        /// args against the id that the request method returned.
        /// </summary>
        public EventHandler<OperationCompleteEventArgs> OperationCompleted;

        // registration required event
        public EventHandler<EventArgs> RegistrationRequired;
        
        /// <summary>
        /// Throws InvalidOperationException until Init has created the instance.
        /// </summary>
        public static UserManager Instance
        {
            get
            {
                if (_instance == null) throw new InvalidOperationException("Please execute Init(profile, platform) first.");
                return _instance;
            }
        }

        public static ProfileMode ActiveProfile
        {
            get
            {
                return _activeProfile;
            }

            // Setting the mode immediately rebuilds the profile through Instance, so this setter
            // throws if Init has not yet created the instance.
            protected set
            {
                _activeProfile = value;
                Instance.UpdateProfile();
            }
        }

        /// <summary>
        /// Read by UpdateProfile when it builds the profile, so it must be set before
        /// ActiveProfile.
        /// </summary>
        protected static ProfilePlatform CurrentPlatform { get; set; }

        /// <summary>
        /// Call order matters: the instance must exist before ActiveProfile is set, because that
        /// setter calls Instance.UpdateProfile, and CurrentPlatform must already be set, because
        /// the new profile is built from it.
        /// </summary>
        public static void Init(ProfileMode profile, ProfilePlatform platform)
        {
            lock (_syncroot)
            {
                _instance = new UserManager();
            }

            // Must stay ahead of the ActiveProfile assignment below; otherwise the profile would
            // be built with the previous or default platform.
            CurrentPlatform = platform;

            ActiveProfile = profile;
        }

        /// <summary>
        /// Holds the access token, the refresh token and the expiry as a string; every
        /// authenticated call reads the access token from it, and a null Token makes those calls
        /// throw before any request is sent.
        /// </summary>
        public RossoToken Token { get; set; }
        
        public Generated.User User => _user;
        /// <summary>
        /// Replaced by each successful GetAddresses response; it is null until the first one
        /// arrives.
        /// </summary>
        public List<Address> Addresses { get; set; }

        /// <summary>
        /// Creates both HTTP components once per instance; every request method reuses them.
        /// </summary>
        private UserManager()
        {
            Log.WriteEntry(TAG, "Ctor called.");
            _loginClient = new LoginComponent();
            _userClient = new UserComponent();
            // Sets the library-wide log level to Error each time an instance is built, after the
            // constructor entry above has already been written.
            Log.ActiveLogLevel = LogLevel.Error;
        }

        ~UserManager()
        {
            Log.WriteEntry(TAG, "Dtor called.");
        }

        /// <summary>
        /// Password grant login. The request id is returned at once; on success, LoginComplete
        /// fires with the new Token, and on a service error, OperationCompleted fires with the code
        /// and message.
        /// </summary>
        public string RequestLogin(string username, string password)
        {
            // Generated before the try block, so a caller still gets an id when setup throws; in
            // that case no event is raised for it.
            string requestId = Guid.NewGuid().ToString();
            try
            {
                Log.WriteEntry(TAG, "RequestLogin() called.");
                var url = _profile.TokenURL;
                var body = new RossoLoginRequest()
                {
                    GrantType = "password",
                    Scope = "openid",
                    ClientId = _profile.ClientID,
                    ClientSecret = _profile.ClientSecret,
                    Username = username,
                    Password = password
                };

                // The status argument is not checked here, so reaching this callback is treated as
                // success whatever code it carries.
                Action<TokenSchema, ErrorSchema, string> successCallback = (TokenSchema data, ErrorSchema status, string id) =>
                {
                    Log.WriteEntry(TAG, "RequestLogin() successful.");
                    // configure new token
                    var tokenExpire = DateTime.Now.AddSeconds(data.Expires_in);
                    // The expiry is absolute: Expires_in seconds are added to the local time and
                    // then turned into Unix time. For example, Expires_in of 3600 stores a time
                    // one hour after the response.
                    var tokenExpireTimeStamp = TimeConverter.GetUnixTime(tokenExpire);
                    Token = new RossoToken(data.Access_token, data.Refresh_token, tokenExpireTimeStamp.ToString() ?? "");
                    
                    LoginComplete?.Invoke(this, new LoginCompleteEventArgs(Token));
                };

                Action<ErrorSchema, string> failCallback = (ErrorSchema error, string id) =>
                {
                    Log.WriteEntry(TAG, "RequestLogin() failed: " + error.Message);
                    OperationCompleted?.Invoke(this, new OperationCompleteEventArgs(id, error.Code ,error.Message));
                };
                //Async Request to MELBENO. Will fire events after success
                _loginClient.RequestLogin(url, body, successCallback, failCallback, requestId);
            }
            catch (Exception ex)
            {
                // Exceptions during request setup, such as a profile value that cannot be read,
                // are logged and swallowed; they do not reach the caller.
                Log.WriteEntry(LogLevel.Error, TAG, "RequestLogin() failed with Message: " + ex.Message, ex);
            }
            return requestId;
        }

        /// <summary>
        /// Logs in with an external provider's access token; a 200 stores a Token, a 428 asks for
        /// registration, and any other code reports failure through OperationCompleted.
        /// </summary>
        public string RequestProviderLogin(string provider, string token)
        {
            string requestId = Guid.NewGuid().ToString();
            try
            {
                Log.WriteEntry(TAG, "RequestProviderLogin() called");
                var url = _profile.BaseProviderAuthUrl;
                var body = new RapLoginRequestBody()
                {
                    Type = provider,
                    AccessToken = token
                };
                
                Action<RapLoginResponseBody, ErrorSchema, string> successCallback = (RapLoginResponseBody data, ErrorSchema status, string id) =>
                {
                    // The success callback can still carry a non-OK status, so the code is checked
                    // and each value takes one of three paths.
                    if (status.Code == (int)HttpStatusCode.OK)
                    {
                        Log.WriteEntry(TAG, "RequestProviderLogin() successful");
                        // Unlike RequestLogin, the Expires value from the response is stored as it
                        // is, with no offset added.
                        Token = new RossoToken(data.AccessToken, data.RefreshToken, data.Expires.ToString() ?? "");
                        // LoginComplete is invoked with a TokenRefreshedEventArgs here, which
                        // compiles only because that type can be used where a
                        // LoginCompleteEventArgs is expected.
                        LoginComplete?.Invoke(this, new TokenRefreshedEventArgs(Token));
                    }
                    else if (status.Code == (int)HttpStatusCode.PreconditionRequired)
                    {
                        // A 428 means the provider account exists but has no linked account here;
                        // the caller should collect the user's details and call
                        // RequestProviderRegister with the same provider token.
                        Log.WriteEntry(TAG, "RequestProviderLogin() successful, but requires registration");
                        // fire register step event
                        RegistrationRequired?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        Log.WriteEntry(TAG, "RequestProviderLogin() failed: " + data.Message);
                        // The code and message come from the response body, not from the status
                        // object.
                        OperationCompleted?.Invoke(this, new OperationCompleteEventArgs(id, data.Code ,data.Message));
                    }
                };

                Action<ErrorSchema, string> failCallback = (ErrorSchema error, string id) =>
                {
                    Log.WriteEntry(TAG, "RequestProviderLogin() failed: " + error.Message);
                    OperationCompleted?.Invoke(this, new OperationCompleteEventArgs(id, error.Code ,error.Message));
                };
                //Async Request to MELBENO. Will fire events after success
                _loginClient.RequestProviderLogin(url, body, successCallback, failCallback, requestId);
            }
            catch (Exception ex)
            {
                Log.WriteEntry(LogLevel.Error, TAG, "RequestProviderLogin() failed with Message: " + ex.Message, ex);
            }
            return requestId;
        }

        /// <summary>
        /// Registers a new account using the client credentials as Basic auth; the outcome always
        /// arrives through OperationCompleted, even when the service rejects the data.
        /// </summary>
        public string Register(RossoRegisterRequestBody body)
        {
            string requestId = Guid.NewGuid().ToString();
            try
            {
                Log.WriteEntry(TAG, "Register() called");

                // Create the standard MELBENO register url
                var url = _profile.BasePlatformUrl;
                // The Basic header is built from the profile's client id and secret, not from any
                // user token, so registering needs no prior login.
                var auth = _loginClient.FormatBasicAuthHeader(_profile.ClientID, _profile.ClientSecret);
                
                Action<RossoRegisterResponseBody, ErrorSchema, string> successCallback = (RossoRegisterResponseBody data, ErrorSchema status, string id) =>
                {
                    // from api documentation, response may be resulting 200 with a logical error
                    if (data.Response.Equals("OK"))
                    {
                        Log.WriteEntry(TAG, "Register() successful");
                        
                        OperationCompleted?.Invoke(this, new OperationCompleteEventArgs(id, status.Code ,status.Message));
                    }
                    else
                    {
                        // email has been already registered
                        if (data.Errors != null && data.Errors.RegisterEmail != null)
                        {
                            // The email-specific error is preferred because it names the exact
                            // cause; the generic status message is only the fallback.
                            Log.WriteEntry(TAG, "Register() registration error: " + data.Errors.RegisterEmail.Message);

                            // The service sends this error code as a string; int.Parse throws
                            // FormatException if it is not a whole number.
                            OperationCompleted?.Invoke(this,
                                new OperationCompleteEventArgs(id, int.Parse(data.Errors.RegisterEmail.Code), data.Errors.RegisterEmail.Message));
                        }
                        else
                        {
                            // A response other than "OK" without an email error still reports the
                            // HTTP status, which can be a 200.
                            Log.WriteEntry(TAG, "Register() registration error: " + status.Message);

                            OperationCompleted?.Invoke(this,
                                new OperationCompleteEventArgs(id, status.Code, status.Message));
                        }
                    }
                };

                Action<ErrorSchema, string> failCallback = (ErrorSchema error, string id) =>
                {
                    Log.WriteEntry(TAG, "Register() failed: " + error.Message);

                    OperationCompleted?.Invoke(this, new OperationCompleteEventArgs(id, error.Code ,error.Message));
                };
                
                //Async Request to MELBENO. Will fire event after success
                _loginClient.Register(url, auth, body, successCallback, failCallback, requestId);
            }
            catch (Exception ex)
            {
                Log.WriteEntry(LogLevel.Error, TAG, "Register() failed with Message: " + ex.Message, ex);
            }
            return requestId;
        }

        /// <summary>
        /// Completes a provider login that returned 428: it sends the provider token together with
        /// the user's email and names.
        /// </summary>
        public string RequestProviderRegister(string provider, string token, string email, string firstName, string familyName)
        {
            string requestId = Guid.NewGuid().ToString();
            try
            {
                Log.WriteEntry(TAG, "RequestProviderRegister() called");

                // Create the standard MELBENO register url
                var url = _profile.FallbackRossoUrl;
                // AcceptedTC is always sent as true, so callers must have obtained the user's
                // acceptance of the terms before calling this.
                var body = new RapRegisterRequestBody
                {
                    Type = provider,
                    AccessToken = token,
                    AcceptedTC = true,
                    Email = email,
                    FirstName = firstName,
                    FamilyName = familyName
                };

                Action<RapRegisterResponseBody, ErrorSchema, string> successCallback = (RapRegisterResponseBody data, ErrorSchema status, string id) =>
                {
                    Log.WriteEntry(TAG, "RequestProviderRegister() successful");
                    OperationCompleted?.Invoke(this, new OperationCompleteEventArgs(id, status.Code ,status.Message));
                };

                Action<ErrorSchema, string> failCallback = (ErrorSchema error, string id) =>
                {
                    Log.WriteEntry(TAG, "RequestProviderRegister() failed: " + error.Message);

                    OperationCompleted?.Invoke(this, new OperationCompleteEventArgs(id, error.Code ,error.Message));
                };

                //Async Request to MELBENO. Will fire event after success
                _loginClient.RequestProviderRegister(url, body, successCallback, failCallback, requestId);
            }
            catch (Exception ex)
            {
                Log.WriteEntry(LogLevel.Error, TAG, "RequestProviderLogin() failed with Message: " + ex.Message, ex);
            }
            return requestId;
        }

        /// <summary>
        /// Asks the service to send a recovery message to the given email; it needs no Token, and
        /// both outcomes fire OperationCompleted.
        /// </summary>
        public string PasswordRecovery(string username)
        {
            string requestId = Guid.NewGuid().ToString();
            try
            {
                //Create the password recovery Url
                var url = _profile.RecoveryUrl;
                var body = "{\"email\":\"" + username + "\"}";

                Action<RossoRecoveryResponseBody, ErrorSchema, string> successCallback = (RossoRecoveryResponseBody data, ErrorSchema status, string id) =>
                {
                    OperationCompleted?.Invoke(this, new OperationCompleteEventArgs(id, status.Code ,status.Message));
                };

                Action<ErrorSchema, string> failCallback = (ErrorSchema error, string id) =>
                {
                    OperationCompleted?.Invoke(this, new OperationCompleteEventArgs(id, error.Code ,error.Message));
                };

                // The profile's token link template is passed along with the body to the user
                // component.
                _userClient.PasswordRecovery(url, _profile.TokenLinkTemplateUrl, body, successCallback, failCallback, requestId);
            }
            catch (Exception ex)
            {
                Log.WriteEntry(LogLevel.Error, TAG, "RequestProviderLogin() failed with Message: " + ex.Message, ex);
            }
            return requestId;
        }

        /// <summary>
        /// Fetches the logged-in user; a non-null result replaces the cached User before
        /// OperationCompleted fires.
        /// </summary>
        public string GetUser()
        {
            Log.WriteEntry(TAG, "GetUser() called.");
            // This check runs outside the try block, so a missing Token reaches the caller as an
            // exception instead of being logged.
            if (Token == null)
            {
                throw new NullReferenceException(
                    "Please specify the MELBENO Token credentails using the 'Token' Property.");
            }

            string requestId = Guid.NewGuid().ToString();
            try
            {
       
                var url = _profile.UserMeURL;
                var auth = _userClient.FormatOAuthBearerHeader(Token.AccessToken);

                Action<Generated.User, ErrorSchema, string> successCallback = (Generated.User data, ErrorSchema status, string id) =>
                {
                    if(data != null)
                    {
                        // A null result keeps the previous cached user rather than clearing it.
                        _user = data;
                    }
                    
                    OperationCompleted?.Invoke(this, new OperationCompleteEventArgs(id, status.Code ,status.Message));
                };

                Action<ErrorSchema, string> failCallback = (ErrorSchema error, string id) =>
                {
                    OperationCompleted?.Invoke(this, new OperationCompleteEventArgs(id, error.Code ,error.Message));
                };
                //Async Request to MELBENO. Will fire event after success
                _userClient.GetUser(url, auth, successCallback, failCallback, requestId);
            }
            catch (Exception ex)
            {
                Log.WriteEntry(LogLevel.Error, TAG, "GetUser() failed with Message: " + ex.Message, ex);
            }
            return requestId;
        }

        /// <summary>
        /// Requests one property of the current user; path is passed to
        /// UserComponent.GetUserProperty together with the user endpoint.
        /// </summary>
        public string GetUserProperty(string path)
        {
            Log.WriteEntry(TAG, "GetUserProperty() called with path = '" + path + "'");
            if (Token == null)
            {
                throw new NullReferenceException(
                    "Please specify the MELBENO Token credentails using the 'Token' Property.");
            }

            string requestId = Guid.NewGuid().ToString();
            try
            {
                string endpoint = _profile.UserMeURL;
                string auth = _userClient.FormatOAuthBearerHeader(Token.AccessToken);
                
                Action<string, ErrorSchema, string> successCallback = (data, status, id) =>
                {
                    // The raw string result is passed as the fourth argument of the event args;
                    // the cached User is not touched.
                    OperationCompleted?.Invoke(this, new OperationCompleteEventArgs(id, status.Code ,status.Message, data));
                };

                Action<ErrorSchema, string> failCallback = (ErrorSchema error, string id) =>
                {
                    OperationCompleted?.Invoke(this, new OperationCompleteEventArgs(id, error.Code ,error.Message));
                };
                //Async Request to MELBENO. Will fire event after success
                _userClient.GetUserProperty(endpoint, auth, path, successCallback, failCallback, requestId);
            }
            catch (Exception ex)
            {
                Log.WriteEntry(LogLevel.Error, TAG, "GetUserProperty() failed with Message: " + ex.Message, ex);
            }
            return requestId;
        }

        /// <summary>
        /// Trades the stored refresh token for a new token pair; success fires TokenRefreshed,
        /// while failure fires OperationCompleted instead.
        /// </summary>
        public string RefreshToken()
        {
            if (Token == null)
            {
                throw new NullReferenceException
                    ("Please specify the MELBENO Token credentails using the 'Token' Property.");
            }

            string requestId = Guid.NewGuid().ToString();
            try
            {
                //Create the correct Refresh Login request body:
                var url = _profile.TokenURL;
                var auth = _loginClient.FormatBasicAuthHeader(_profile.ClientID, _profile.ClientSecret);
                // Only the grant type and the refresh token go in the body; the client credentials
                // travel in the Basic auth header built above.
                var body = new RossoRefreshTokenRequest
                {
                    GrantType = "refresh_token",
                    RefreshToken = Token.RefreshToken
                };

                // fires when success
                Action<TokenSchema, ErrorSchema, string> successCallback = (TokenSchema data, ErrorSchema status, string id) =>
                {
                    // The expiry is Expires_in added to TimeConverter.GetUnixTime(). For example,
                    // a current value of 1000 and Expires_in of 3600 store "4600".
                    Token = new RossoToken(data.Access_token, data.Refresh_token, (TimeConverter.GetUnixTime() + data.Expires_in).ToString() ?? "");
                    TokenRefreshed?.Invoke(this, new TokenRefreshedEventArgs(Token));
                };

                // fires when something went wrong
                Action<ErrorSchema, string> failCallback = (ErrorSchema error, string id) => { OperationCompleted?.Invoke(this, new OperationCompleteEventArgs(id, error.Code ,error.Message)); };

                _loginClient.RefreshToken(url, auth, body, successCallback, failCallback, requestId);
            }
            catch (Exception ex)
            {
                Log.WriteEntry(LogLevel.Error, TAG, "RefreshToken() failed with Message: " + ex.Message, ex);
            }
            return requestId;
        }

        /// <summary>
        /// Sends the whole cached User back, so GetUser must have filled it first; results arrive
        /// through UpdateCompleted, not OperationCompleted.
        /// </summary>
        [Obsolete("UpdateUser is deprecated. Use UpdateUserProperty instead.")]
        public string UpdateUser()
        {
            if (Token == null)
            {
                throw new NullReferenceException("Please specify the MELBENO Token credentails using the 'Token' Property.");
            }

            string requestId = Guid.NewGuid().ToString();
            try
            {
                var url = _profile.UserMeURL;
                var auth = _userClient.FormatOAuthBearerHeader(Token.AccessToken);
                
                // fires when success
                Action<Generated.User, ErrorSchema, string> successCallback = (Generated.User data, ErrorSchema status, string id) =>
                {
                    if(data != null)
                    {
                        _user = data;
                    }
                    
                    UpdateCompleted?.Invoke(this, new UpdateCompleteEventArgs(id, status.Code, status.Message));
                };

                // fires when something went wrong
                Action<ErrorSchema, string> failCallback = (ErrorSchema error, string id) =>                    UpdateCompleted?.Invoke(this, new UpdateCompleteEventArgs(id, error.Code, error.Message, error));

                // User is read when the request is built, so changes made to the cached object
                // before this call are what gets sent.
                _userClient.UpdateUser(url, auth, User, successCallback, failCallback, requestId);
            }
            catch (Exception ex)
            {
                Log.WriteEntry(LogLevel.Error, TAG, "UpdateUser() failed with Message: " + ex.Message, ex);
            }
            return requestId;
        }
        
        /// <summary>
        ///     Updates the user property.
        /// </summary>
        /// <param name="path">Which property to update on the user object e.g. /title</param>
        /// <param name="value">The value of the property, which should be changed e.g. Sir</param>
        /// <param name="operation">The operation which should be performed on the user object. Defaults to 'replace'. (string)</param>
        /// <returns>The request id. (string)</returns>
        public string UpdateUserProperty(string path, object value, string operation = null)
        {
            // Like every Token check in this class, this throws to the caller before a request id
            // exists.
            if (Token == null)
            {
                throw new NullReferenceException("Please specify the MELBENO Token credentails using the 'Token' Property.");
            }

            string requestId = Guid.NewGuid().ToString();
            try
            {
                var url = _profile.UserMeURL;
                var auth = _userClient.FormatOAuthBearerHeader(Token.AccessToken);
                
                //Default Operation:
                var op = operation ?? "replace";

                //Create the Body Object:
                //The Operation is optional and defaults to 'replace'
                var body = new[]
                {
                    new PatchSchema()
                    {
                        // A null operation falls back to "replace", so the body is a
                        // single-element array. For example, path "/title" with value "Sir"
                        // becomes one replace entry for /title.
                        Operation = op,
                        Path = path,
                        Value = value
                    }
                };
                
                // fires when success
                Action<Generated.User, ErrorSchema, string> successCallback = (Generated.User data, ErrorSchema status, string id) =>
                {
                    if(data != null)
                    {
                        _user = data;
                    }

                    // The service's updated user, when present, replaces the cached User before
                    // UpdateCompleted fires, so handlers can read User directly.
                    UpdateCompleted?.Invoke(this, new UpdateCompleteEventArgs(id, status.Code, status.Message));
                };

                // fires when something went wrong
                Action<ErrorSchema, string> failCallback = (ErrorSchema error, string id) => UpdateCompleted?.Invoke(this,
                    new UpdateCompleteEventArgs(id, error.Code, error.Message, error));

                _userClient.UpdateUserProperty(url, auth, body, successCallback, failCallback, requestId);
            }
            catch (Exception ex)
            {
                Log.WriteEntry(LogLevel.Error, TAG, "UpdateUserProperty() failed with Message: " + ex.Message, ex);
            }
            return requestId;
        }

        /// <summary>
        /// Deletes the current account, sending the reason in the body; the account id comes from
        /// the cached User, so GetUser must have succeeded first.
        /// </summary>
        public string DeleteUser(string reason)
        {
            if (Token == null)
            {
                throw new NullReferenceException("Please specify the MELBENO Token credentails using the 'Token' Property.");
            }

            string requestId = Guid.NewGuid().ToString();
            try
            {
                var url = _profile.UsersURL;
                var auth = _userClient.FormatOAuthBearerHeader(Token.AccessToken);
                
                // A one-entry map whose key is "reason", holding the caller's text.
                Dictionary<string, string> body = new Dictionary<string, string>()
                {
                    {"reason", reason}
                };

                // fires when success
                Action<string, ErrorSchema, string> successCallback = (string data, ErrorSchema status, string id) =>
                {
                    // On success the session is dropped: later calls that check Token throw until
                    // a new login sets one.
                    Token = null;
                    _user = null;
                    
                    // The response text is passed where the other callbacks pass the status
                    // message.
                    OperationCompleted?.Invoke(this, new OperationCompleteEventArgs(id, status.Code, data));
                };

                // fires when something went wrong
                Action<ErrorSchema, string> failCallback = (ErrorSchema error, string id) =>
                {
                    OperationCompleted?.Invoke(this, new OperationCompleteEventArgs(id, error.Code, error.Message, error));
                };

                // If User is still null here, reading User.Uuid throws inside the try; the
                // exception is logged and no event fires.
                _userClient.DeleteUser(url, auth, body, User.Uuid, successCallback, failCallback, requestId);
            }
            catch (Exception ex)
            {
                Log.WriteEntry(LogLevel.Error, TAG, "DeleteUser() failed with Message: " + ex.Message, ex);
            }
            return requestId;
        }

        /// <summary>
        /// Fetches the addresses data of the currently logged in user.
        /// An operation complete event will fire with the data. 
        /// </summary>
        /// <returns>The Request Id</returns>
        public string GetAddresses()
        {
            // Results come as DataReceivedEventArgs through OperationCompleted, so handlers must
            // cast the args to reach the list or the error.
            Log.WriteEntry(TAG, "GetAddresses() called.");
            if (Token == null)
            {
                throw new NullReferenceException(
                    "Please specify the MELBENO Token credentails using the 'Token' Property.");
            }

            string requestId = Guid.NewGuid().ToString();
            try
            {
                var url = _profile.UserMeURL;
                var auth = _userClient.FormatOAuthBearerHeader(Token.AccessToken);
                
                Action<List<Address>, ErrorSchema, string> successCallback = (List<Address> data, ErrorSchema status, string id) =>
                {
                    // Replaces Addresses with whatever the service returned, including null.
                    Addresses = data;

                    //For now use the operationComplete Event
                    OperationCompleted?.Invoke(this, new DataReceivedEventArgs(id, status.Code ,status.Message, data));
                };

                Action<ErrorSchema, string> failCallback = (ErrorSchema error, string id) =>
                {
                    OperationCompleted?.Invoke(this, new DataReceivedEventArgs(id, error.Code ,error.Message, error));
                };

                _userClient.GetAddresses(url, auth, successCallback, failCallback, requestId);
            }
            catch (Exception ex)
            {
                Log.WriteEntry(LogLevel.Error, TAG, "GetUser() failed with Message: " + ex.Message, ex);
            }
            return requestId;
        }

        /// <summary>
        /// Adds an address for the current user; the created address, or the error, comes back in a
        /// DataReceivedEventArgs through OperationCompleted.
        /// </summary>
        public string AddAddress(Generated.Address address)
        {
            string requestId = Guid.NewGuid().ToString();
            try
            {
                var url = _profile.UserMeURL;
                // No Token check runs first, so a null Token throws here inside the try; the
                // exception is logged, the id is still returned, and no event fires.
                var auth = _userClient.FormatOAuthBearerHeader(Token.AccessToken);
                
                Action<Generated.Address, ErrorSchema, string> successCallback = (Generated.Address data, ErrorSchema status, string id) =>
                {
                    OperationCompleted?.Invoke(this, new DataReceivedEventArgs(id, status.Code ,status.Message, data));
                };

                Action<ErrorSchema, string> failCallback = (ErrorSchema error, string id) =>
                {
                    OperationCompleted?.Invoke(this, new DataReceivedEventArgs(id, error.Code ,error.Message, error));
                };

                _userClient.AddAddress(url, auth, address, successCallback, failCallback, requestId);
            }
            catch (Exception ex)
            {
                Log.WriteEntry(LogLevel.Error, TAG, "AddAddress() failed with Message: " + ex.Message, ex);
            }
            return requestId;
        }
        
        /// <summary>
        /// Updates an existing address, which is found by the Uuid on the address object passed in,
        /// so that field must be set.
        /// </summary>
        public string UpdateAddress(Generated.Address address)
        {
            string requestId = Guid.NewGuid().ToString();
            try
            {
                var url = _profile.UserMeURL;
                var auth = _userClient.FormatOAuthBearerHeader(Token.AccessToken);

                Action<Generated.Address, ErrorSchema, string> successCallback = (Generated.Address data, ErrorSchema status, string id) =>
                {
                    OperationCompleted?.Invoke(this, new DataReceivedEventArgs(id, status.Code, status.Message, data));
                };

                Action<ErrorSchema, string> failCallback = (ErrorSchema error, string id) =>
                {
                    OperationCompleted?.Invoke(this, new DataReceivedEventArgs(id, error.Code, error.Message, error));
                };

                // The whole address object is sent as the body, and its Uuid is passed on to
                // UserComponent.UpdateAddress.
                _userClient.UpdateAddress(url, auth, address, address.Uuid, successCallback, failCallback, requestId);
            }
            catch (Exception ex)
            {
                Log.WriteEntry(LogLevel.Error, TAG, "AddAddress() failed with Message: " + ex.Message, ex);
            }
            return requestId;
        }

        /// <summary>
        /// Deletes an address by its id; success carries the raw response string in a
        /// DataReceivedEventArgs.
        /// </summary>
        public string DeleteAddress(string uuid)
        {
            if (Token == null)
            {
                throw new NullReferenceException("Please specify the MELBENO Token credentails using the 'Token' Property.");
            }

            string requestId = Guid.NewGuid().ToString();
            try
            {
                var url = _profile.UserMeURL;
                var auth = _userClient.FormatOAuthBearerHeader(Token.AccessToken);

                Action<string, ErrorSchema, string> successCallback = (string data, ErrorSchema status, string id) =>
                {
                    OperationCompleted?.Invoke(this, new DataReceivedEventArgs(id, status.Code, status.Message, data));
                };

                Action<ErrorSchema, string> failCallback = (ErrorSchema error, string id) =>
                {
                    OperationCompleted?.Invoke(this, new DataReceivedEventArgs(id, error.Code, error.Message, error));
                };

                // Addresses is not changed here, so callers should run GetAddresses again to
                // refresh the cached list.
                _userClient.DeleteAddress(url, auth, uuid, successCallback, failCallback, requestId);
            }
            catch (Exception ex)
            {
                Log.WriteEntry(LogLevel.Error, TAG, "DeleteAddress() failed with Message: " + ex.Message, ex);
            }
            return requestId;
        }

        /// <summary>
        /// Temp. Wrapper function.
        /// </summary>
        /// <returns></returns>
        public string ChangeFamilyName(string newFamilyName)
        {
            // Like the other Change methods below, this only fixes the patch path and uses the
            // default replace operation.
            return UpdateUserProperty("/familyName", newFamilyName, null);
        }

        /// <summary>
        /// Temp. Wrapper function.
        /// </summary>
        /// <returns></returns>
        public string ChangeGivenName(string newGivenName)
        {
            return UpdateUserProperty("/givenName", newGivenName, null);
        }

        /// <summary>
        /// Temp. Wrapper function.
        /// </summary>
        /// <returns></returns>
        public string ChangeGender(bool isFemale)
        {
            // Maps the flag to the service's gender codes: true sends "w" and false sends "m".
            var value = isFemale ? "w" : "m";
            return UpdateUserProperty("/gender", value, null);
        }

        /// <summary>
        /// Temp. Wrapper function.
        /// </summary>
        /// <returns></returns>
        public string ChangeTitle(string newTitle)
        {
            return UpdateUserProperty("/title", newTitle, null);
        }
        
        /// <summary>
        /// Temp. Wrapper function. It might not be presentable for final client side implementation
        /// </summary>
        /// <returns></returns>
        public string ChangeBirthday(DateTime newBirthday)
        {
            // The date parts are not zero-padded. For example, March 7, 2001 becomes "2001-3-7".
            return UpdateUserProperty("/birthday", $"{newBirthday.Year}-{newBirthday.Month}-{newBirthday.Day}", null);
        }

        /// <summary>
        /// Temp. Wrapper function.
        /// </summary>
        /// <returns></returns>
        public string ChangeEmail(string newEmail)
        {
            return UpdateUserProperty("/email", newEmail, null);
        }

        /// <summary>
        /// Will fire an email confirmation on the api side. Wait about 5 seconds and then retrieve the status. 
        /// </summary>
        /// <returns></returns>
        public bool GetEmailChangeStatus()
        {
            // Blocks the calling thread, spinning until the job reports completion, then returns
            // its result; the job is disposed when the using block ends.
            using (GetEmailChangeJob job = new GetEmailChangeJob())
            {
                job.Execute();
                // This loop has no timeout or delay, so the call returns only once JobComplete
                // becomes true.
                while (!job.JobComplete) { }
                return job.Result;
            }
        }

        /// <summary>
        /// Sends the new password as an object with type "plain", not as a bare string like the
        /// other Change methods.
        /// </summary>
        public string ChangePassword(string newPassword)
        {
           Password p = new Password()
           {
               value = newPassword,
               type = "plain"
           };
           return UpdateUserProperty("/password", p,null);
        }

        /// <summary>
        /// Temp. Wrapper function.
        /// </summary>
        /// <returns></returns>
        public string ChangePrimaryBillingAddress(string addressUuid)
        {
            // The value is the id of an address that already exists, as returned by GetAddresses
            // or AddAddress.
            return UpdateUserProperty("/shoppingAttributes/primaryBillingAddress", addressUuid, null);
        }

        /// <summary>
        /// Temp. Wrapper function.
        /// </summary>
        /// <returns></returns>
        public string ChangePrimaryDeliveryAddress(string addressUuid)
        {
            return UpdateUserProperty("/shoppingAttributes/primaryDeliveryAddress", addressUuid, null);
        }

        /// <summary>
        /// Changes settings on the current profile only; a later Init call builds a new profile, so
        /// overrides must be applied again after it.
        /// </summary>
        public void OverrideProfile(ProfileOverrideParameters p)
        {
            _profile.OverrideProfile(p);
        }

        /// <summary>
        /// Builds a new profile for the active mode and current platform each time, throwing away
        /// any overrides made on the old one.
        /// </summary>
        protected void UpdateProfile()
        {
            switch (ActiveProfile)
            {
                case ProfileMode.Live:
                    _profile = new Live(CurrentPlatform);
                    Log.WriteEntry(TAG, "Active Profile: Live");
                    break;
                case ProfileMode.PreProd:
                    _profile = new PreProd(CurrentPlatform);
                    Log.WriteEntry(TAG, "Active Profile: PreProd");
                    break;
                case ProfileMode.Testing:
                    _profile = new Testing(CurrentPlatform);
                    // The Testing mode is logged under the name "Dev".
                    Log.WriteEntry(TAG, "Active Profile: Dev");
                    break;
                default:
                    // Any mode value that is not listed falls back to the Live profile.
                    _profile = new Live(CurrentPlatform);
                    Log.WriteEntry(TAG, "Active Profile: Live");
                    break;
            }
        }
    }
}
