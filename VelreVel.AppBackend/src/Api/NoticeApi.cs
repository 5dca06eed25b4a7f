/*
 * Requests the app notice for an app id and platform and delivers the outcome through the
 * AppNotice request-complete event rather than a return value. It follows the same shape as
 * GeofenceApi: a lock-guarded singleton, a static encoded token set by Setup, and a private helper
 * that maps the captured Refit call to a status code and model. Subscribers get available: true
 * with the model only on success. Offline or unsuccessful requests raise available: false.
 */
using Polly;
using Polly.Retry;
using VelreVel.AppBackend.Api.Interfaces;
using VelreVel.AppBackend.Resources;
using VelreVel.AppBackend.Security;
using Refit;
using System;
using System.Net;
using System.Threading.Tasks;
using Sentry;
using VelreVel.AppBackend.Events;
using VelreVel.AppBackend.Events.Models;
using VelreVel.AppBackend.Model;

namespace VelreVel.AppBackend.Api
{
	public class NoticeApi : ApiBase
	{
		private static NoticeApi _instance = null;
		private static object _syncroot = new object();
		private static string _authToken;

		public static NoticeApi Instance
		{
			get
			{
				lock (_syncroot)
				{
					if (_instance == null)
					{
						_instance = new NoticeApi();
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

			_authToken = Instance.Base64Encode(authenticationToken);
		}

		private NoticeApi()
		{
			SslValidator.Initialize();
		}

		/// <summary>
		/// Exceptions inside the try go to Sentry and raise no event, so subscribers hear nothing
		/// in that case. A missing token throws before any event is raised.
		/// </summary>
		public async Task GetNotice(string appId, string platform)
		{
			if (IsOnline)
			{
				if (string.IsNullOrEmpty(_authToken))
				{
					throw new InvalidOperationException("A authentication token is required, please call VersionApi.Setup first.");
				}

				try
				{
					// Captured before the request, so the event carries when the notice was asked
					// for, not when the request finished.
					var requestedAt = DateTime.Now;
					var result = await NoticeGET(_authToken, appId, platform);

					if (result.Response != null)
					{
						if (result.statusCode == HttpStatusCode.OK)
						{
							ApiEvents.Instance.AppNotice.RaiseRequestCompleteEvent(this, new AppNoticeEventArgs(available: true, result.Response, requestedAt));
							// Returns early so the unavailable event below is not also raised.
							return;
						}
						else
							ApiEvents.Instance.AppNotice.RaiseRequestCompleteEvent(this, new AppNoticeEventArgs(available: false, requestedAt));
					}
					else
						ApiEvents.Instance.AppNotice.RaiseRequestCompleteEvent(this, new AppNoticeEventArgs(available: false, requestedAt));
				}
				catch (Exception ex)
				{
					SentrySdk.CaptureException(ex);
				}
			}
			else
				ApiEvents.Instance.AppNotice.RaiseRequestCompleteEvent(this, new AppNoticeEventArgs(available: false, DateTime.Now));
		}

		/// <summary>
		/// Uses the same mapping as GeofencesGET: non-null content is OK; null content or a
		/// UriFormatException is BadRequest; an ArgumentException is BadGateway; anything else is
		/// InternalServerError.
		/// </summary>
		private async Task<(HttpStatusCode statusCode, AppNoticeModel Response)> NoticeGET(string authToken, string appId, string platform)
		{
			(HttpStatusCode statusCode, AppNoticeModel response) result = default;

			try
			{
				var apiResponse = GetRestService<INoticeApi>(Config.BaseUri);

				var policyResult = await Policy
				   .ExecuteAndCaptureAsync(async () => await apiResponse.GetNotice(authToken, appId, platform));

				if (policyResult.Result.Content != null)
				{

					result = (HttpStatusCode.OK, policyResult.Result.Content);

				}
				else
				{
					result = (HttpStatusCode.BadRequest, null);
				}
			}
			catch (UriFormatException ex)
			{
				SentrySdk.CaptureException(ex);
				result = (HttpStatusCode.BadRequest, null);
			}
			catch (ArgumentException ex)
			{
				SentrySdk.CaptureException(ex);
				result = (HttpStatusCode.BadGateway, null);
			}
			catch (Exception ex)
			{
				SentrySdk.CaptureException(ex);
				result = (HttpStatusCode.InternalServerError, null);
			}

			return result;
		}
	}
}
