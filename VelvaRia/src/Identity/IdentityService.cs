/*
 * Manages the user's session through one lazily created instance that holds a State object, which
 * is replaced on login, logout and token refresh. Login, registration, password recovery, profile
 * updates and social-provider login each attach handlers to UserManager.Instance events before
 * sending the request. Those handlers detach themselves when their work is done and publish the
 * outcome on MessageBus. Tokens from a login or refresh are copied into AccessData, handed back to
 * UserManager.Token and saved through Gateway storage on a background task. The constructor
 * subscribes once to IdentityLoadedEvent and SocialLoadedEvent, which restore saved tokens and
 * provider data. State stays null until Start or OnIdentityLoaded sets it, and several members
 * read it directly.
 */
using EventBus;
using EventBus.Interfaces;
using TortaRex;
using Real.MELBENO;
using Real.MELBENO.Events;
using Real.MELBENO.Schemas;
using Real.MELBENO.Schemas.Generated;
using Real.MELBENO.Util;
using VelvaRia;
using VelvaRia.Events;
using VelvaRia.Identity;
using VelvaRia.Identity.Models;
using Sentry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using User = Real.MELBENO.Schemas.Generated.User;

namespace VelvaRia.Identity
{

    /// <summary>
    /// Sealed, with a private constructor, so the Instance property is the only way to get an
    /// object.
    /// </summary>
    public sealed class IdentityService
    {
        // Member Variables
        private static IdentityService _instance = null;
        /// <summary>
        /// Guards only the creation of _instance in the Instance getter.
        /// </summary>
        private static readonly object syncRoot = new object();

        /// <summary>
        /// Kept from PerformRegistration until OnRegistrationComplete, so that a successful
        /// registration can log in with the same email and password. Every branch of that handler
        /// clears it.
        /// </summary>
        private RossoRegisterRequestBody _registrationData = null;
        private User _user = null;
        private SocialLoginProviderData _socialLoginProvider = null;
        /// <summary>
        /// Holds the request id returned by the latest provider login request.
        /// </summary>
        private string _rapRequestId = null;

        // Properties and Accessors

        public static IdentityService Instance
        {
            get
            {
                // The lock makes concurrent first reads create a single instance. _instance is
                // never reset afterwards, so every later read returns that same object.
                lock (syncRoot)
                {
                    if (_instance == null)
                    {
                        _instance = new IdentityService();
                    }
                }
                return _instance;
            }
        }
        private ISubscription<IdentityLoadedEvent> IdentityLoadedSub { get; set; }

        private ISubscription<SocialLoadedEvent> SocialLoadedSub { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Delegates to State, so this throws NullReferenceException while State is still null,
        /// before Start or OnIdentityLoaded has run.
        /// </summary>
        public bool IsLoggedIn => State.IsLoggedIn;

        /// <summary>
        /// Also reads State directly and so has the same precondition as IsLoggedIn.
        /// </summary>
        public AccessData Access => State.Access;

        public void RequestUserData()
        {
            try
            {
                // AnonymousState throws NotImplementedException here. Calling this while logged
                // out only logs a warning.
                State.RequestUserData();
            }
            catch (NotImplementedException e)
            {
                Track.Warning($"{this}.RequestUserData", e.Message);
                // there is no provided data source... nothing to do here
            }
        }

        public State State { get; set; }

        public List<string> RequestIDList { get; set; }

        public User User
        {
            get
            {
                // Falls back to UserManager.Instance.User whenever the cached field is null.
                // Setting the property to null therefore makes the next read fetch it again.
                if (_user == null)
                {
                    _user = UserManager.Instance.User;
                }

                return _user;
            }

            set
            {
                _user = value;
            }
        }

        public SocialLoginProviderData SocialLoginProvider
        {
            get
            {
                return _socialLoginProvider;
            }
        }

        /// <summary>
        /// Set to true by the provider Login overload. It is cleared when tokens arrive, or by the
        /// failure branch of OnRegistrationComplete.
        /// </summary>
        public bool IsProviderLoginPending { get; set; }

        // Constructors
        private IdentityService()
        {
            try
            {
                // The subscriptions are stored so that each handler can unsubscribe itself. As a
                // result, each loading event is handled only once.
                IdentityLoadedSub = MessageBus.Instance.Subscribe<IdentityLoadedEvent>(OnIdentityLoaded);
                SocialLoadedSub = MessageBus.Instance.Subscribe<SocialLoadedEvent>(OnSocialLoaded);
                IsProviderLoginPending = false;
            }
            catch (Exception e)
            {
                // A failure is only logged, so Instance still returns an object that may lack its
                // subscriptions.
                Track.Exception($"{this}.ctor", e);
            }
        }

        // Methods
        public void Start()
        {
            try
            {
                // Creates an anonymous state only when none exists, so a state already set by
                // OnIdentityLoaded is kept.
                if (State == null)
                {
                    State = new AnonymousState();
                }
            }
            catch (Exception e)
            {
                Track.Exception($"{this}.Start", e);
            }
        }

        public string Login(string username, string password)
        {
            try
            {
                // Both handlers are removed by OnRapTokenReceived and by OnRapTokenFailed, so
                // whichever outcome fires first detaches both.
                UserManager.Instance.LoginComplete += OnRapTokenReceived;
                UserManager.Instance.OperationCompleted += OnRapTokenFailed;
                //login null is not and issue since both fields are required (endpoint provided errors message)
                return UserManager.Instance.RequestLogin(username?.Trim().ToLower(), password);
            }
            catch (Exception e)
            {
                Track.Exception($"{this}.Login", e);
                // A null return means no request id was produced because the request threw.
                return null;
            }
        }

        public void Logout()
        {
            try
            {
                // On an AnonymousState this throws NotImplementedException. The catch below then
                // logs it and skips every remaining step.
                State.RequestLogout();
                State = new AnonymousState();
                Track.State($"{this}.Logout", "User is now logged out.");
                // Replaced with an empty User rather than null, so the User getter does not fall
                // back to UserManager.Instance.User.
                User = new User();
                // The Face ID flag is cleared both in memory and in storage.
                Gateway.Instance.IsFaceIdEnabled = false;
                Gateway.Instance.Storage.SaveFaceId(false);
                MessageBus.Instance.Publish(new UserStateChangedEvent(User, false, true));

                // Clears the Sentry scope user, so later error reports are not tied to the
                // previous account.
                SentrySdk.ConfigureScope(scope =>
                {
                    scope.User = null;
                });
            }
            catch (Exception e)
            {
                Track.Exception($"{this}.Logout", e);
            }
        }

        public void UpdateUser(string gender, string firstName, string lastName)
        {
            try
            {
                UserManager.Instance.UpdateCompleted += OnUserUpdateCompleted;
                // A new list is created on every call. Each changed field adds the request id
                // returned by its change call, and OnUserUpdateCompleted removes ids as those
                // requests finish.
                RequestIDList = new List<string>();

                // "0" maps to M and any other value to W. For example, "1" and "" both become W.
                if (User.Gender != (gender == "0" ? UserGender.M : UserGender.W))
                {
                    User.Gender = gender == "0" ? UserGender.M : UserGender.W;
                    // ChangeGender receives true for W and false for M.
                    RequestIDList.Add(UserManager.Instance.ChangeGender(User.Gender == UserGender.W ? true : false));
                }

                if (User.GivenName != firstName)
                {
                    User.GivenName = firstName;
                    RequestIDList.Add(UserManager.Instance.ChangeGivenName(User.GivenName));
                }

                if (User.FamilyName != lastName)
                {
                    User.FamilyName = lastName;
                    RequestIDList.Add(UserManager.Instance.ChangeFamilyName(User.FamilyName));
                }

                // When no field changed, no completion will ever arrive. The handler is therefore
                // detached here and the completion event is published directly.
                if (!RequestIDList.Any())
                {
                    UserManager.Instance.UpdateCompleted -= OnUserUpdateCompleted;
                    MessageBus.Instance.Publish(new UpdateUserCompletedEvent(false));
                }
            }
            catch (Exception e)
            {
                Track.Exception($"{this}.UpdateUser", e);
            }
        }

        public void DeleteUser()
        {
            try
            {
                // Sends a fixed reason string, and no completion handler is attached for this
                // request.
                UserManager.Instance.DeleteUser("noReason");
            }
            catch (Exception e)
            {
                Track.Exception($"{this}.DeleteUser", e);
            }
        }

        public void PerformRegistration(string gender, string firstName, string lastName, string email, string password, bool aggreementSwitch)
        {
            try
            {
                UserManager.Instance.OperationCompleted += OnRegistrationComplete;

                string registerGender = "";

                // "Herr" maps to "m", "Frau" to "w", and any other value to a single space.
                if (gender == "Herr")
                {
                    registerGender = "m";
                }
                else if (gender == "Frau")
                {
                    registerGender = "w";
                }
                else
                {
                    registerGender = " ";
                }

                // Stored in the field so that OnRegistrationComplete can reuse the email and
                // password.
                _registrationData = new RossoRegisterRequestBody(email, password, aggreementSwitch, firstName, lastName, registerGender);
                UserManager.Instance.Register(_registrationData);
            }
            catch (Exception e)
            {
                Track.Exception($"{this}.PerformRegistration", e);
            }
        }

        public void RecoverPassword(string email)
        {
            try
            {
                UserManager.Instance.OperationCompleted += OnPasswordRecoveryCompleted;
                // The email is normalized the same way as the login username.
                UserManager.Instance.PasswordRecovery(email.Trim().ToLower());
            }
            catch (Exception e)
            {
                Track.Exception($"{this}.RecoverPassword", e);
            }
        }

        public User GetUserData()
        {
            try
            {
                // Requests fresh data only when online and the cached user lacks a given or family
                // name. In that case the method returns null, because RequestUserData does not
                // return a user. When offline, the cached User is returned even if incomplete.
                if (Gateway.Instance.IsOnline &&
                    (User == null || string.IsNullOrWhiteSpace(User.GivenName) ||
                    string.IsNullOrWhiteSpace(User.FamilyName)))
                {
                    RequestUserData();
                }
                else
                {
                    return User;
                }
            }
            catch (Exception e)
            {
                Track.Exception($"{this}.GetUserData", e);
            }


            return null;
        }

        public AccessData ProcessTokens(RossoToken token)
        {
            try
            {
                var accessData = new AccessData();
                accessData.IdentityProviderAccessToken = token.AccessToken;
                accessData.IdentityProviderRefreshToken = token.RefreshToken;
                // The expiry is stored as a Unix-time string, which is the format
                // IsIdentityProviderExpired parses back.
                accessData.IdentityProviderExpires = token.Expires.GetUnixTime().ToString() ?? "";
                // UserManager keeps its own copy of the tokens, and later calls such as
                // RefreshToken use that copy.
                UserManager.Instance.Token = new RossoToken(accessData.IdentityProviderAccessToken ?? string.Empty,
                    accessData.IdentityProviderRefreshToken ?? string.Empty,
                    accessData.IdentityProviderExpires ?? string.Empty);
                // Storage writes run on the thread pool so the event handler is not blocked. They
                // save the returned accessData, so they do not depend on when the caller moves the
                // tokens into State.
                var saveAccessDataTask = new Task(() =>
                {
                    Gateway.Instance.Storage.SaveIdentityTokens(accessData);
                    Gateway.Instance.Storage.SaveUser(User);
                });

                // Task.Start queues the work on the default scheduler. An exception thrown inside
                // it is not caught by the catch block below.
                saveAccessDataTask.Start();

                return accessData;
            }
            catch (Exception e)
            {
                Track.Exception($"{this}.ProcessTokens", e);
                // On failure the caller passes null to State.RequestLogin, and
                // AnonymousState.RequestLogin returns itself for null input.
                return null;
            }
        }

        private void OnRapTokenReceived(object sender, LoginCompleteEventArgs e)
        {
            try
            {
                UserManager.Instance.LoginComplete -= OnRapTokenReceived;
                UserManager.Instance.OperationCompleted -= OnRapTokenFailed;
                // RegistrationRequired is only attached by the provider login, and removing it
                // here covers that path as well.
                UserManager.Instance.RegistrationRequired -= OnRapRegistrationRequired;
                IsProviderLoginPending = false;
                // Published before the tokens are processed and State is replaced, so subscribers
                // may still see the old State when they react.
                MessageBus.Instance.Publish(new LoginCompleteEvent());
                var accessData = ProcessTokens(e?.Token);
                // From an AnonymousState this returns a new OnlineState. It returns the same state
                // when accessData is null, and null if the transition throws.
                State = State.RequestLogin(accessData);
            }
            catch (Exception exception)
            {
                Track.Exception($"{this}.OnRapTokenReceived", exception);
            }
        }

        private void OnRapTokenFailed(object sender, OperationCompleteEventArgs e)
        {
            try
            {
                UserManager.Instance.LoginComplete -= OnRapTokenReceived;
                UserManager.Instance.OperationCompleted -= OnRapTokenFailed;
                UserManager.Instance.RegistrationRequired -= OnRapRegistrationRequired;
                string logEvent = $"Status: {e.StatusCode}, Message: {e.Message}";
                // The failure's status code and message are not passed on; subscribers only get
                // LoginFailedEvent.
                MessageBus.Instance.Publish(new LoginFailedEvent(true));
            }
            catch (Exception exception)
            {
                Track.Exception($"{this}.OnRapTokenFailed", exception);
            }
        }

        public void OnIdentityLoaded(IdentityLoadedEvent obj)
        {
            try
            {
                // Unsubscribes first, so saved identity is processed only once even if the event
                // is published again.
                MessageBus.Instance.UnSubscribe(IdentityLoadedSub);

                if (!Gateway.Instance.IsOnline)
                {
                    // When offline, the saved user is loaded and an OnlineState is built from the
                    // stored tokens without checking their expiry.
                    Gateway.Instance.Storage.SecureDrive.LoadUser();

                    if (User != null)
                    {
                        State = new OnlineState(obj.accessData);
                    }

                    return;
                }

                // If any token field is missing, the service falls back to anonymous.
                if (obj.accessData == null ||
                    obj.accessData?.IdentityProviderAccessToken == null ||
                    obj.accessData?.IdentityProviderRefreshToken == null ||
                    obj.accessData?.IdentityProviderExpires == null)
                {
                    State = new AnonymousState();
                    return;
                }

                // For an expired token, the stored tokens are handed to UserManager and a refresh
                // is requested. OnTokenRefreshed then completes the login.
                if (obj.accessData.IsIdentityProviderExpired)
                {
                    UserManager.Instance.Token = new RossoToken(obj.accessData.IdentityProviderAccessToken ?? string.Empty,
                        obj.accessData.IdentityProviderRefreshToken ?? string.Empty,
                        obj.accessData.IdentityProviderExpires ?? string.Empty);
                    UserManager.Instance.TokenRefreshed += OnTokenRefreshed;
                    UserManager.Instance.RefreshToken();
                }
                else if ((State == null || !IsLoggedIn) && Gateway.Instance.IsOnline)
                {
                    // State may still be null here if Start was not called, so a fresh
                    // AnonymousState stands in for it. A state that is already logged in is left
                    // untouched.
                    State = (State ?? new AnonymousState()).RequestLogin(obj?.accessData);
                }
            }
            catch (Exception e)
            {
                Track.Exception($"{this}.OnIdentityLoaded", e);
            }
        }

        private void OnRegistrationComplete(object sender, OperationCompleteEventArgs e)
        {
            try
            {
                UserManager.Instance.OperationCompleted -= OnRegistrationComplete;
                // A missing argument is treated as a registration failure.
                if (e == null)
                {
                    MessageBus.Instance.Publish(new RegistrationFailedEvent("", false));
                    _registrationData = null;
                    return;
                }

                // Only 200 counts as success here. Provider registration also accepts 201, and
                // password recovery accepts any 2xx status.
                if (e.StatusCode == 200)
                {
                    // Starts a normal login with the stored credentials, which finishes through
                    // OnRapTokenReceived or OnRapTokenFailed. RegistrationCompletedEvent is
                    // published as soon as the login request is sent.
                    Login(_registrationData.Email, _registrationData.Password);
                    _registrationData = null;
                    MessageBus.Instance.Publish(new RegistrationCompletedEvent("", false));
                }
                else
                {
                    string logEvent = $"Status: {e.StatusCode}, Message: {e.Message}";

                    // IsProviderLoginPending marks that a social login attempt is under way. That failure
                    // is reported as a validation failure instead of a registration failure.
                    if (IsProviderLoginPending)
                    {
                        IsProviderLoginPending = false;
                        MessageBus.Instance.Publish(new UserValidationFailedEvent(logEvent, true));
                    }
                    else
                    {
                        MessageBus.Instance.Publish(new RegistrationFailedEvent("", false));
                    }

                    _registrationData = null;
                }
            }
            catch (Exception exception)
            {
                Track.Exception($"{this}.OnRegistrationComplete", exception);
            }
        }

        private void OnUserUpdateCompleted(object sender, UpdateCompleteEventArgs e)
        {
            try
            {
                // Each completion removes its own id. The user is saved and the event published
                // once the last pending change is done. If no field changed, UpdateUser detaches
                // the handler and publishes the event itself.
                // Completions arrive on several threads at once, so the list is changed under a lock.
                bool isLast;
                lock (RequestIDList)
                {
                    RequestIDList.Remove(e.RequestId);
                    isLast = !RequestIDList.Any();
                }
                if (isLast)
                {
                    // Storage is written once, after all field changes have completed.
                    Gateway.Instance.Storage.SaveUser(User);
                    MessageBus.Instance.Publish(new UpdateUserCompletedEvent(false));
                    UserManager.Instance.UpdateCompleted -= OnUserUpdateCompleted;
                }
            }
            catch (Exception exception)
            {
                // Detached on error, so any remaining completions from this batch are ignored.
                UserManager.Instance.UpdateCompleted -= OnUserUpdateCompleted;
                Track.Exception($"{this}.OnUserUpdateCompleted", exception);
            }
        }

        public void OnPasswordRecoveryCompleted(object sender, EventArgs e)
        {
            try
            {
                UserManager.Instance.OperationCompleted -= OnPasswordRecoveryCompleted;
                // Only OperationCompleteEventArgs with a 2xx status counts as success. Anything
                // else is ignored without publishing.
                var succeed = e is OperationCompleteEventArgs args && args.StatusCode >= 200 && args.StatusCode < 300;
                if (!succeed)
                {
                    return;
                }

                MessageBus.Instance.Publish(new PasswordRecoverySuccessfulEvent(false));
            }
            catch (Exception exception)
            {
                Track.Exception($"{this}.OnPasswordRecoveryCompleted", exception);
            }
        }

        public void OnTokenRefreshed(object sender, TokenRefreshedEventArgs e)
        {
            try
            {
                Analytics.Instance.OnTokenRefreshed();
                // The refreshed tokens are written into the current State.Access object in place.
                State.Access.IdentityProviderAccessToken = e.Token.AccessToken;
                State.Access.IdentityProviderRefreshToken = e.Token.RefreshToken;
                State.Access.IdentityProviderExpires = e.Token.Expires.GetUnixTime().ToString() ?? "";
                // Unlike ProcessTokens, this task reads State.Access when it runs. It therefore
                // saves whatever Access the State holds at that moment.
                var saveAccessDataTask = new Task(() =>
                {
                    Gateway.Instance.Storage.SaveIdentityTokens(State.Access);
                    Gateway.Instance.Storage.SaveUser(User);
                });

                saveAccessDataTask.Start();
                // RequestLogin receives the same Access object, so the existing state moves on
                // with the refreshed tokens.
                State = State.RequestLogin(State.Access);
            }
            catch (Exception exception)
            {
                Track.Exception($"{this}.OnTokenRefreshed", exception);
            }
        }

        public void SaveProviderData(string provider, string userid, string email, string name, string token)
        {
            string tag = "SaveProviderData";
            try
            {
                // Created on the first save and reused afterwards, so each call overwrites every
                // field.
                if (_socialLoginProvider == null)
                {
                    _socialLoginProvider = new SocialLoginProviderData();
                }

                _socialLoginProvider.Provider = provider;
                _socialLoginProvider.Email = email;
                _socialLoginProvider.FullName = name;
                _socialLoginProvider.UserId = userid;
                _socialLoginProvider.Token = token;
                Gateway.Instance.Storage.SaveSocialData(_socialLoginProvider);
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }
        public void OnSocialLoaded(SocialLoadedEvent obj)
        {
            try
            {
                MessageBus.Instance.UnSubscribe(SocialLoadedSub);
                // Replaces any provider data set earlier by SaveProviderData.
                _socialLoginProvider = obj.SocialData;
            }
            catch (Exception e)
            {
                Track.Exception($"{this}.OnSocialLoaded", e);
            }
        }

        public void Login(SocialLoginProviders provider, string providerToken)
        {
            string tag = "Login";
            try
            {
                // Marks the provider flow, so that OnRegistrationComplete reports failures as
                // validation failures.
                this.IsProviderLoginPending = true;
                UserManager.Instance.LoginComplete += OnRapTokenReceived;
                UserManager.Instance.OperationCompleted += OnRapTokenFailed;
                // Only the provider login listens for RegistrationRequired, which
                // OnRapRegistrationRequired turns into a RegistrationRequiredEvent.
                UserManager.Instance.RegistrationRequired += OnRapRegistrationRequired;
                _rapRequestId = UserManager.Instance.RequestProviderLogin(provider.Name, providerToken);
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        public void ProviderRegister()
        {
            string tag = "ProviderRegister";
            try
            {
                // Without saved provider data there is nothing to register, so the method returns
                // without attaching a handler.
                if (_socialLoginProvider == null )
                    return;

                string firstName= "";
                string lastName = "";
                // Only the first two space-separated parts are used. For example, "Ana Maria
                // Lopez" gives first "Ana" and last "Maria", while "Ana" gives first "Ana" and
                // last "". An empty or null name sends null for both.
                if (!string.IsNullOrEmpty(_socialLoginProvider.FullName) && _socialLoginProvider.FullName.Contains(" "))
                { 
                    string[] splitName = _socialLoginProvider.FullName.Split(' ');
                    firstName = splitName[0];
                    lastName = splitName[1];
                }
                else if(!string.IsNullOrEmpty(_socialLoginProvider.FullName))
                {
                    firstName = _socialLoginProvider.FullName;
                }
                else
                {
                    firstName = null;
                    lastName = null;
                }
                // Attached just before the request, and OnProviderRegisterComplete detaches it on
                // its first call.
                UserManager.Instance.OperationCompleted += OnProviderRegisterComplete;
                UserManager.Instance.RequestProviderRegister(_socialLoginProvider.Provider, _socialLoginProvider.Token, _socialLoginProvider.Email, firstName, lastName);
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }
        private void OnRapRegistrationRequired(object sender, EventArgs e)
        {
            try
            {
                UserManager.Instance.LoginComplete -= OnRapTokenReceived;
                UserManager.Instance.OperationCompleted -= OnRapTokenFailed;
                UserManager.Instance.RegistrationRequired -= OnRapRegistrationRequired;
                // The status 428 is fixed text in the message, not a value read from a response.
                var logEvent = $"Status: {428}, Message: Registration required";
                MessageBus.Instance.Publish(new RegistrationRequiredEvent(logEvent, true));
            }
            catch (Exception exception)
            {
                Track.Exception($"{this}.OnRapTokenFailed", exception);
            }
        }

        private void OnProviderRegisterComplete(object sender, OperationCompleteEventArgs e)
        {
            try
            {
                UserManager.Instance.OperationCompleted -= OnProviderRegisterComplete;

                string logEvent = $"Status: {e.StatusCode}, Message: {e.Message}";

                // Both 200 and 201 count as success. The provider login is then retried with the
                // saved provider name and token, and it completes through OnRapTokenReceived.
                if (e.StatusCode == 200 || e.StatusCode == 201)
                {
                    Login(new SocialLoginProviders(_socialLoginProvider.Provider), _socialLoginProvider.Token);
                }
                else
                {
                    // On failure, a validation failure and a login failure are both published.
                    MessageBus.Instance.Publish(new UserValidationFailedEvent(logEvent, true));
                    MessageBus.Instance.Publish(new LoginFailedEvent(true));
                }
            }
            catch (Exception exception)
            {
                Track.Exception($"{this}.OnProviderRegisterComplete", exception);
            }
        }

    }
}
