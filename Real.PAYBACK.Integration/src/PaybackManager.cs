/*
 * Keeps the PAYBACK state for the signed-in user in one shared object. It builds the service web
 * addresses from the chosen environment and sends account requests (balance, structure, consents,
 * token status, cache deletion, disconnect) through the endpoint component on background tasks.
 * Replies come back through static PaybackEvents events, and their handlers update cached fields
 * and sometimes start the next request: token status received leads to CheckTokenExpireInfo, and
 * then to VerifyUser and the balance. After a login completes, the user is fetched,
 * OnRossoUserReceived matches the request id, and OnLogin loads marketing settings and checks the
 * token. The constructor reads Environment once, so set it before the first access to Instance.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Real.PAYBACK.Integration.Components;
using Real.PAYBACK.Integration.Events;
using Real.PAYBACK.Integration.Resources;
using Real.PAYBACK.Integration.Schemas;
using Real.MELBENO;
using Real.MELBENO.Events;
using RenbeTro.BaseApi.Logging;
using Sentry;
using System.Web;

namespace Real.PAYBACK.Integration
{
	/// <summary>
	/// Only one instance exists, reached through Instance. Its constructor attaches the event
	/// handlers, so every endpoint result and every login completion is handled by that one object.
	/// </summary>
	public class PaybackManager
	{
		#region Fields

		/// <summary>
		/// Created on first access to Instance, under _syncRoot.
		/// </summary>
		private static PaybackManager _instance;
		private static object _syncRoot = new Object();
		/// <summary>
		/// Static, so it can be chosen before the instance exists. None means not chosen, and the
		/// constructor replaces it with Live.
		/// </summary>
		private static PaybackEnvironment _environment = PaybackEnvironment.None;

		private EndpointComponent _endpoint;
		private MarketingComponent _marketing;

		private string _baseUrl;
		private PaybackAccountBalance _dataBalance;
		private PaybackMarketingSettings _dataMarketingSettings;
		private List<PaybackAccountStructure> _dataStructure;
		/// <summary>
		/// Null means no token status is known yet, and ServiceStatus treats that as active for a
		/// PAYBACK user.
		/// </summary>
		private PaybackTokenStatus _dataTokenStatus;

		private UserManager _userManager;
		/// <summary>
		/// Stops OnLogin from starting a second token-status request while one is pending. Both
		/// token-status handlers clear it.
		/// </summary>
		private bool _requestTokenStatusRunning;
		/// <summary>
		/// Holds the id returned by GetUser, so OnRossoUserReceived can ignore completions of other
		/// user-manager operations.
		/// </summary>
		private string _rossoUserRequestId;
		private string _oAuthRedirectURL;
		#endregion

		#region Public Members

		public static PaybackManager Instance
		{
			get
			{
				// Locks on every read, so callers arriving at the same moment on first access
				// share one instance.
				lock (_syncRoot)
				{
					if (_instance == null)
					{
						_instance = new PaybackManager();
					}
				}

				return _instance;
			}
		}

		public static PaybackEnvironment Environment
		{
			get
			{
				return _environment;
			}

			// Changing this after the instance exists does not change its web addresses.
			// OverrideConfig does that.
			set
			{
				if (_environment == value)
				{
					return;
				}

				_environment = value;
			}
		}

		public string EVoucherCenter
		{
			get
			{
				// Returns an empty string unless ServiceStatus is active.
				if (ServiceStatus != ServiceStatusStates.active)
				{
					return "";
				}

				string token = "";

				if (UserManager.Instance.Token != null)
				{
					token = UserManager.Instance.Token.AccessToken;
				}

				// The access token is appended straight after the endpoint text, with no separator
				// or encoding. Without a token the address ends at the endpoint text.
				return _baseUrl + "/" + Services.EndpointEVoucher + token;
			}
		}

		public string ECouponsCenter
		{
			get
			{
				if (ServiceStatus != ServiceStatusStates.active)
				{
					return "";
				}

				string token = "";

				if (UserManager.Instance.Token != null)
				{
					token = UserManager.Instance.Token.AccessToken;
				}

				return _baseUrl + "/" + Services.EndpointECoupons + token;
			}
		}

		public string PaybackOAuth
		{
			get
			{
				string endpoint = Services.EndpointMethodOAuthSite;
				// The redirect address is URL-encoded because it is placed inside this address.
				// The bearer token is appended without encoding.
				string oAuth = HttpUtility.UrlEncode(_oAuthRedirectURL);
				string bearer = "";

				if (UserManager.Instance.Token != null)
				{
					bearer = UserManager.Instance.Token.AccessToken;
				}

				return _baseUrl + "/" + endpoint + oAuth + "&bearer=" + bearer;
			}
		}

		public string PbRegistration
		{
			get
			{
				string endpoint = Services.EndpointRegistration;
				// Unlike the voucher and coupon addresses, this has no service-status guard.
				string token = "";

				if (UserManager.Instance.Token != null)
				{
					token = UserManager.Instance.Token.AccessToken;
				}

				return _baseUrl + "/" + endpoint + token;
			}
		}

		public bool IsPbEweConsents
		{
			get
			{
				// Returns true only for a verified user with active service and a granted status.
				// A stored grant is ignored otherwise.
				if (IsUserVerified && (ServiceStatus == ServiceStatusStates.active))
				{
					if (EWEConsents == ConsentsStatus.grant)
					{
						return true;
					}
				}

				return false;
			}
		}

		public bool IsPbMarketingConsents
		{
			get
			{
				if (IsUserVerified && (ServiceStatus == ServiceStatusStates.active))
				{
					if (MarketingConsents == ConsentsStatus.grant)
					{
						return true;
					}

					//update consents
					if (MarketingConsents == ConsentsStatus.none)
					{
						ValidateMarketingConsents();
						return false;
					}
				}

				return false;
			}
		}

		public ConsentsStatus EWEConsents
		{
			get;
			set;
		}

		public ConsentsStatus MarketingConsents
		{
			get;
			set;
		}

		public bool IsUserVerified
		{
			get
			{
				// Verified here only means that a user object is loaded.
				return _userManager.User != null;
			}
		}

		/// <summary>
		/// Example: a user with the payback permission and a 10-character number, with no token
		/// status yet, gives active. If the status has oauth.valid false, it gives tokenExpire.
		/// Without the permission it gives inactive.
		/// </summary>
		public ServiceStatusStates ServiceStatus
		{
			get
			{
				// if there is no ROSSO user, we cannot request PAYBACK services
				if (_userManager.User == null)
				{
					return ServiceStatusStates.inactive;
				}

				// if ROSSO user has a valid payback number, we can request PAYBACK services
				if (IsPbUser)
				{
					// if TokenStatus == null then we need to validate token on login (full flow)
					if (_dataTokenStatus != null)
					{
						if (_dataTokenStatus.oauth.valid)
						{
							return ServiceStatusStates.active;
						}
						else
						{
							return ServiceStatusStates.tokenExpire;
						}
					}
					else
					{
						return ServiceStatusStates.active;
					}
				}
				else
				{
					return ServiceStatusStates.inactive;
				}
			}
		}

		public PaybackAccountBalance Balance
		{
			get
			{
				return _dataBalance;
			}
		}

		public bool IsPbUser
		{
			get
			{
				// The && short-circuit means the parameterless ValidatePAYBACKNumber, which reads
				// User.PaybackNumber, runs only when User is not null.
				if (_userManager.User != null && _userManager.User.SitePermissions.Payback && ValidatePAYBACKNumber())
				{
					return true;
				}

				return false;
			}
		}

		public PaybackRegistration PaybackRegistrationData
		{
			get;
			set;
		}

		public string OAuthRedirectURL
		{
			get
			{
				return _oAuthRedirectURL;
			}
		}

		#endregion

		#region Contructor/Destructor

		private PaybackManager()
		{
			Log.WriteEntry(this.ToString(), "Ctor called.");

			// Defaults the static environment to Live, so the later branches see a concrete value.
			if (Environment == PaybackEnvironment.None)
			{
				//set default
				Environment = PaybackEnvironment.Live;
			}

			_endpoint = new EndpointComponent();
			_marketing = new MarketingComponent();
			_oAuthRedirectURL = Services.OAuthRedirectURL;

			// Picks the API base address for the environment. The final else runs only for an
			// environment value other than the three named ones, and then the endpoint's BaseUrl
			// is left unset.
			if (Environment == PaybackEnvironment.Live)
			{
				_baseUrl = Services.PaybackBaseURL;
				_endpoint.BaseUrl = _baseUrl;
			}
			else if (Environment == PaybackEnvironment.PreProd)
			{
				_baseUrl = Services.PaybackBaseURLPreProd;
				_endpoint.BaseUrl = _baseUrl;
			}
			else if (Environment == PaybackEnvironment.Testing)
			{
				_baseUrl = Services.PaybackBaseURLTesting;
				_endpoint.BaseUrl = _baseUrl;
			}
			else
			{
				//none
				_baseUrl = "";
			}

			// PreProd and Testing share the staging teaser address. Any other value falls back to
			// the live teaser address.
			if (Environment == PaybackEnvironment.Live)
			{
				_marketing.BaseUrl = Services.PaybackTeaserBaseUrl;
			}
			else if (Environment == PaybackEnvironment.PreProd)
			{
				_marketing.BaseUrl = Services.PaybackTeaserBaseUrlStaging;
			}
			else if (Environment == PaybackEnvironment.Testing)
			{
				_marketing.BaseUrl = Services.PaybackTeaserBaseUrlStaging;
			}
			else
			{
				_marketing.BaseUrl = Services.PaybackTeaserBaseUrl;
			}

			// Must be assigned before SubscribeEvents, which attaches to
			// _userManager.LoginComplete.
			_userManager = UserManager.Instance;

			EWEConsents = ConsentsStatus.none;
			MarketingConsents = ConsentsStatus.none;

			// Handlers attached here stay attached for the object's lifetime. Token-status,
			// consent and disconnect handlers are attached per request instead, and each detaches
			// itself when its reply arrives.
			SubscribeEvents();
		}

		~PaybackManager()
		{
			Log.WriteEntry(this.ToString(), "Dtor called.");

			UnsubscribeEvents();
		}

		#endregion

		#region Public Methods

		private void SubscribeEvents()
		{
			Log.WriteEntry(this.ToString(), "SubscribeEvents called.");

			PaybackEvents.PaybackAccountBalanceReceived +=
				new EventHandler<ObjectEventArgs>(OnAccountBalanceReceived);

			PaybackEvents.PaybackAccountBalanceFail +=
				new EventHandler<ObjectEventArgs>(OnAccountBalanceFail);

			PaybackEvents.PaybackDeleteCacheSuccess +=
				new EventHandler<ObjectEventArgs>(OnDeleteCacheSuccess);

			PaybackEvents.PaybackDeleteCacheFail +=
				new EventHandler<ObjectEventArgs>(OnDeleteCacheFail);

			PaybackEvents.PaybackUnauthorized +=
				new EventHandler<ObjectEventArgs>(OnPaybackUnauthorized);

			PaybackEvents.PaybackAccountStructureReceived +=
				new EventHandler<ObjectEventArgs>(OnAccountStructureReceived);

			_userManager.LoginComplete +=
				new EventHandler<LoginCompleteEventArgs>(OnRossoLoginComplete);
		}

		private void UnsubscribeEvents()
		{
			Log.WriteEntry(this.ToString(), "UnsubscribeEvents called.");

			// Removing a freshly created delegate works because delegates compare equal by target
			// and method.
			PaybackEvents.PaybackAccountBalanceReceived -=
				new EventHandler<ObjectEventArgs>(OnAccountBalanceReceived);

			PaybackEvents.PaybackAccountBalanceFail -=
				new EventHandler<ObjectEventArgs>(OnAccountBalanceFail);

			PaybackEvents.PaybackDeleteCacheSuccess -=
				new EventHandler<ObjectEventArgs>(OnDeleteCacheSuccess);

			PaybackEvents.PaybackDeleteCacheFail -=
				new EventHandler<ObjectEventArgs>(OnDeleteCacheFail);

			PaybackEvents.PaybackUnauthorized -=
				new EventHandler<ObjectEventArgs>(OnPaybackUnauthorized);

			PaybackEvents.PaybackAccountStructureReceived -=
				new EventHandler<ObjectEventArgs>(OnAccountStructureReceived);

			_userManager.LoginComplete -=
				new EventHandler<LoginCompleteEventArgs>(OnRossoLoginComplete);
		}

		/// <summary>
		/// Ignores numbers that fail the length check and users who already have a number. When no
		/// user is loaded, the null-conditional yields null, so the update still goes ahead.
		/// </summary>
		public void ActivatePayback(string paybackNumber)
		{
			Log.WriteEntry(this.ToString(), "ActivatePayback called.");

			if (!ValidatePAYBACKNumber(paybackNumber))
			{
				return;
			}

			if (_userManager.User?.PaybackNumber != null)
			{
				return;
			}

			// Activation takes two steps. First the number is stored; when that update completes,
			// OnActivatePaybackSuccess detaches itself and sets the payback permission. The
			// handler is attached before the update starts so the completion cannot be missed.
			_userManager.UpdateCompleted += OnActivatePaybackSuccess;
			_userManager.UpdateUserProperty("/paybackNumber", paybackNumber, null);
		}

		public void DeactivatePayback()
		{
			Log.WriteEntry(this.ToString(), "DeactivatePayback called.");

			try
			{
				if (_userManager.User == null)
				{
					return;
				}

				//wait request and update rosso when response
				PaybackEvents.PaybackDisconnectSuccess += OnDisconnectSuccess;

				Task.Factory.StartNew(() =>
				{
					try
					{
						if (_userManager.Token != null)
						{
							_endpoint.Disconnect(_userManager.Token.AccessToken);
						}
					}
					catch (Exception ex)
					{
						SentrySdk.CaptureException(ex);
					}
				});
			}
			catch (Exception ex)
			{
				SentrySdk.CaptureException(ex);
			}
		}

		public void VerifyPbTokenStatus()
		{
			Log.WriteEntry(this.ToString(), "VerifyPbTokenStatus");

			try
			{
				PaybackEvents.PaybackTokenStatusReceived += OnTokenStatusReceived;
				PaybackEvents.PaybackTokenStatusFail += OnTokenStatusFail;

				// Set before the background task starts, so OnLogin sees a pending request at
				// once.
				_requestTokenStatusRunning = true;
				Task.Factory.StartNew(() =>
				{
					try
					{
						if (_userManager.Token != null)
						{
							_endpoint.GetAccountTokenStatus(_userManager.Token.AccessToken);
						}
						else
						{
							// Without a token, the fail handler is called directly on the
							// background thread. It detaches both handlers and clears the running
							// flag.
							OnTokenStatusFail(this, new ObjectEventArgs(null));
						}
					}
					catch (Exception ex)
					{
						SentrySdk.CaptureException(ex);
					}
				});
			}
			catch (Exception ex)
			{
				SentrySdk.CaptureException(ex);
			}
		}

		public void OnLogin()
		{
			Log.WriteEntry(this.ToString(), "OnLogin called.");

			if (_userManager.User == null)
			{
				return;
			}

			// if there is a PAYBACK user, then reset token status to request a valid token
			if (IsPbUser)
			{
				// Marketing settings are loaded on every login of a PAYBACK user, before the token
				// check.
				LoadMarketingSettings();

				// Token status is requested only when no earlier request is still waiting for its
				// reply.
				if (!_requestTokenStatusRunning)
				{
					VerifyPbTokenStatus();
					_requestTokenStatusRunning = true;
				}
			}
		}

		public void LoadMarketingSettings()
		{
			Log.WriteEntry(this.ToString(), "LoadMarketingSettings called.");

			if (_dataMarketingSettings == null)
			{
				_dataMarketingSettings = new PaybackMarketingSettings();
			}

			// Creates the settings object once and then reloads it on every call.
			_dataMarketingSettings.Load();
		}

		public void OnLogout()
		{
			Log.WriteEntry(this.ToString(), "OnLogout called.");

			// Replaces the stored marketing settings with a new, unloaded instance and saves it.
			_dataMarketingSettings = new PaybackMarketingSettings();
			_dataMarketingSettings.Save();

			_dataBalance = null;
			_dataStructure = null;

			EWEConsents = ConsentsStatus.none;
			MarketingConsents = ConsentsStatus.none;
			// With the token status cleared, ServiceStatus reports active for a PAYBACK user until
			// a new status arrives.
			_dataTokenStatus = null;
		}

		/// <summary>
		/// Requests the account balance. The result arrives through OnAccountBalanceReceived or
		/// OnAccountBalanceFail. Without a token nothing is sent.
		/// </summary>
		public void VerifyUser()
		{
			try
			{
				Log.WriteEntry(this.ToString(), "VerifyPbUser");
				Task.Factory.StartNew(() =>
				{
					try
					{
						if (_userManager.Token != null)
						{
							_endpoint.GetAccountBalance(_userManager.Token.AccessToken);
						}
					}
					catch (Exception ex)
					{
						SentrySdk.CaptureException(ex);
					}
				});
			}
			catch (Exception ex)
			{
				SentrySdk.CaptureException(ex);
			}
		}

		/// <summary>
		/// A successful deletion raises PaybackDeleteCacheSuccess, whose handler calls VerifyUser
		/// to fetch the balance again.
		/// </summary>
		public void DeletePbCache()
		{
			Log.WriteEntry(this.ToString(), "DeletePbCache");

			try
			{
				Task.Factory.StartNew(() =>
				{
					try
					{
						if (_userManager.Token != null)
						{
							_endpoint.DeleteCache(_userManager.Token.AccessToken);
						}
					}
					catch (Exception ex)
					{
						SentrySdk.CaptureException(ex);
					}
				});
			}
			catch (Exception ex)
			{
				SentrySdk.CaptureException(ex);
			}
		}

		/// <summary>
		/// The returned list is stored by OnAccountStructureReceived. Nothing here raises a further
		/// event for it.
		/// </summary>
		public void LoadPaybackStructure()
		{
			Log.WriteEntry(this.ToString(), "LoadPbStructure");

			try
			{
				Task.Factory.StartNew(() =>
				{
					try
					{
						if (_userManager.Token != null)
						{
							_endpoint.GetAccountStructure(_userManager.Token.AccessToken);
						}
					}
					catch (Exception ex)
					{
						SentrySdk.CaptureException(ex);
					}
				});
			}
			catch (Exception ex)
			{
				SentrySdk.CaptureException(ex);
			}
		}

		/// <summary>
		/// Sends the consent change without waiting and without changing MarketingConsents or
		/// EWEConsents. Those change only when GetConsents receives a reply.
		/// </summary>
		public void UpdateConsents(ConsentsType consentsType, ActionType actionType)
		{
			Log.WriteEntry(this.ToString(), "UpdateConsentsPb");

			try
			{
				Task.Factory.StartNew(() =>
				{
					try
					{
						if (_userManager.Token != null)
						{
							// The consent type goes over the wire as its enum member name.
							_endpoint.UpdateAccountConsents(_userManager.Token.AccessToken, consentsType.ToString(), actionType);
						}
					}
					catch (Exception ex)
					{
						SentrySdk.CaptureException(ex);
					}
				});
			}
			catch (Exception ex)
			{
				SentrySdk.CaptureException(ex);
			}
		}

		public void GetConsents(ConsentsType consentsType)
		{
			Log.WriteEntry(this.ToString(), "GetConsentsPb");

			try
			{
				// Adds one subscription per call. Each reply removes one, so overlapping calls
				// each keep a handler until a reply arrives.
				PaybackEvents.PaybackAccountConsentsStateReceived += OnSuccessRequestConsentsState;

				Task.Factory.StartNew(() =>
				{
					try
					{
						if (_userManager.Token != null)
						{
							_endpoint.GetAccountConsents(_userManager.Token.AccessToken, consentsType.ToString());
						}
					}
					catch (Exception ex)
					{
						SentrySdk.CaptureException(ex);
					}
				});
			}
			catch (Exception ex)
			{
				SentrySdk.CaptureException(ex);
			}
		}

		public void ValidateMarketingConsents()
		{
			Log.WriteEntry(this.ToString(), "ValidateMarketingConsentsPayback");

			GetConsents(ConsentsType.INTEGRATION_MARKETING);
		}

		/// <summary>
		/// Replaces the addresses chosen in the constructor without changing Environment.
		/// </summary>
		public void OverrideConfig(string baseUrl, string oAuthRedirectURL, string paybackTeaserBaseUrl)
		{
			_baseUrl = baseUrl;
			_endpoint.BaseUrl = _baseUrl;
			_oAuthRedirectURL = oAuthRedirectURL;
			_marketing.BaseUrl = paybackTeaserBaseUrl;
		}
		#endregion

		#region Event Handlers

		private void OnAccountBalanceReceived(object sender, ObjectEventArgs e)
		{
			Log.WriteEntry(this.ToString(), "OnAccountBalanceReceived called.");

			// Expects the event content to be a PaybackAccountBalance. The value is cached and
			// then raised again as a balance event for other listeners.
			_dataBalance = (PaybackAccountBalance)e.Content;
			PaybackEvents.RaisePaybackBalanceReceived(this, new ObjectEventArgs(_dataBalance));
		}

		private void OnAccountBalanceFail(object sender, ObjectEventArgs e)
		{
			Log.WriteEntry(this.ToString(), "OnAccountBalanceFail called.");

			// A failed balance request clears the cached balance, so Balance then returns null.
			_dataBalance = null;
		}

		private void OnAccountStructureReceived(object sender, ObjectEventArgs e)
		{
			Log.WriteEntry(this.ToString(), "OnAccountStructureReceived called.");

			_dataStructure = (List<PaybackAccountStructure>)e.Content;
		}

		private void OnActivatePaybackSuccess(object sender, UpdateCompleteEventArgs e)
		{
			Log.WriteEntry(this.ToString(), "OnActivatePaybackSuccess called.");
			_userManager.UpdateCompleted -= OnActivatePaybackSuccess;
			_userManager.UpdateUserProperty("/sitePermissions/payback", true, null);
		}

		private bool ValidatePAYBACKNumber()
		{
			Log.WriteEntry(this.ToString(), "ValidatePAYBACKNumber called.");

			// Requires a loaded User, because it reads User.PaybackNumber.
			return ValidatePAYBACKNumber(_userManager.User.PaybackNumber);
		}

		private bool ValidatePAYBACKNumber(string paybackNumber)
		{
			Log.WriteEntry(this.ToString(), "ValidatePAYBACKNumber(" + paybackNumber + ") called.");

			//not empty, not null and exactly 10 characters
			if (!string.IsNullOrEmpty(paybackNumber))
			{
				// Only the length is checked, not the characters. For example, "ABCDEFGHIJ" passes
				// and "123" fails.
				if (paybackNumber.Length == 10)
				{
					return true;
				}
			}

			return false;
		}

		private void OnTokenStatusReceived(object sender, ObjectEventArgs e)
		{
			Log.WriteEntry(this.ToString(), "OnTokenStatusReceived called.");

			// Both handlers are detached, so one reply ends the request whichever event carries
			// it.
			PaybackEvents.PaybackTokenStatusReceived -= OnTokenStatusReceived;
			PaybackEvents.PaybackTokenStatusFail -= OnTokenStatusFail;
			_requestTokenStatusRunning = false;

			// This cast assumes a PaybackTokenStatus. CheckTokenExpireInfo then reads oauth.valid
			// from it.
			_dataTokenStatus = (PaybackTokenStatus)e.Content;
			CheckTokenExpireInfo();
		}

		private void OnTokenStatusFail(object sender, ObjectEventArgs e)
		{
			Log.WriteEntry(this.ToString(), "OnTokenStatusFail called.");

			PaybackEvents.PaybackTokenStatusReceived -= OnTokenStatusReceived;
			PaybackEvents.PaybackTokenStatusFail -= OnTokenStatusFail;
			_dataTokenStatus = null;
			_requestTokenStatusRunning = false;
		}

		private void CheckTokenExpireInfo()
		{
			Log.WriteEntry(this.ToString(), "CheckTokenExpireInfo called.");

			// An invalid token raises the token-expired event and stops there. A valid token goes
			// on to a balance request.
			if (!_dataTokenStatus.oauth.valid)
			{
				PaybackEvents.RaisePaybackTokenExpired(this, new ObjectEventArgs(null));
				return;
			}

			VerifyUser();
		}

		private void OnSuccessRequestConsentsState(object sender, ObjectEventArgs e)
		{
			Log.WriteEntry(this.ToString(), "OnSuccessRequestConsentsState");

			PaybackEvents.PaybackAccountConsentsStateReceived -= OnSuccessRequestConsentsState;

			PaybackConsents consents = (PaybackConsents)e.Content;
			// A consent reply gives only grant or revoked, never none. After the first reply,
			// IsPbMarketingConsents stops asking again.
			ConsentsStatus status = consents.status ? ConsentsStatus.grant : ConsentsStatus.revoked;

			// The reply's shortName is compared with the enum member names. Any other name is
			// ignored.
			if (consents.shortName == ConsentsType.INTEGRATION_MARKETING.ToString())
			{
				MarketingConsents = status;
			}
			else if (consents.shortName == ConsentsType.INTEGRATION_OIMIKI.ToString())
			{
				EWEConsents = status;
			}
		}

		private void OnDeleteCacheFail(object sender, ObjectEventArgs e)
		{
			Log.WriteEntry(this.ToString(), "PaybackDeleteCache failed");
		}

		private void OnDeleteCacheSuccess(object sender, ObjectEventArgs e)
		{
			Log.WriteEntry(this.ToString(), "PaybackDeleteCache was successfull");

			VerifyUser();
		}

		private void OnDisconnectSuccess(object sender, ObjectEventArgs e)
		{
			Log.WriteEntry(this.ToString(), "OnDisconnectSuccess called.");

			PaybackEvents.PaybackDisconnectSuccess -= OnDisconnectSuccess;

			//delete pbuser
			_userManager.UpdateUserProperty("/paybackNumber", null, null);
			_userManager.UpdateUserProperty("/sitePermissions/payback", false, null);
		}

		private void OnPaybackUnauthorized(object sender, ObjectEventArgs e)
		{
			Log.WriteEntry(this.ToString(), "OnPaybackUnauthorized called.");

			// An unauthorized reply from PAYBACK only asks the user manager to refresh its token.
			// Nothing here repeats the failed request.
			_userManager.RefreshToken();
		}

		private void OnRossoLoginComplete(object sender, LoginCompleteEventArgs e)
		{
			Log.WriteEntry(this.ToString(), "OnRossoLoginComplete");

			try
			{
				// Attached before GetUser starts. It stays attached until a completion with the
				// matching request id arrives.
				_userManager.OperationCompleted += OnRossoUserReceived;
				Task.Factory.StartNew(() =>
				{
					try
					{
						_rossoUserRequestId = _userManager.GetUser();
					}
					catch (Exception ex)
					{
						SentrySdk.CaptureException(ex);
					}
				});
			}
			catch (Exception ex)
			{
				SentrySdk.CaptureException(ex);
			}
		}

		private void OnRossoUserReceived(object sender, OperationCompleteEventArgs e)
		{
			// Completions that come before the id is stored, or that carry another id, are ignored
			// and leave the handler attached.
			if (String.IsNullOrEmpty(_rossoUserRequestId) == false)
			{
				if (e.RequestId.Equals(_rossoUserRequestId))
				{
					Log.WriteEntry(this.ToString(), "OnRossoUserReceived");

					_userManager.OperationCompleted -= OnRossoUserReceived;
					OnLogin();
				}
			}
		}

		#endregion
	}
}
