/*
 * Exposes a REST service behind callback-style methods: reading and updating a user profile,
 * deleting the account, password recovery, and listing, adding, replacing and removing addresses.
 * Each public method checks IsOnline, awaits a private helper, and passes the result to success or
 * failure along with the caller's requestId. Each helper gets an IUsers client from GetRestService
 * for the given baseUrl and runs the call through Policy with ExecuteAndCaptureAsync. It then
 * turns the outcome into an (ErrorSchema, body) tuple with GetStatus, and any exception is
 * reported to Sentry and mapped to a fixed status. The class holds no fields of its own. IsOnline,
 * GetRestService, Policy and GetStatus are not declared here, so they come from BaseComponent, and
 * any state shared between calls lives there.
 */
using System;
using Newtonsoft.Json.Linq;
using Real.MELBENO.Interfaces;
using Real.MELBENO.Schemas;
using Real.MELBENO.Schemas.Generated;
using Refit;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Polly;
using Real.MELBENO.Abstractions;
using Sentry;
using Task = System.Threading.Tasks.Task; 

namespace Real.MELBENO.Http
{
    /// <summary>
    /// Every public method returns nothing and answers through callbacks, handing the same
    /// requestId back in either one. Several calls can be in flight at once, nothing here orders
    /// their completions, and the requestId is what ties an answer to its request.
    /// </summary>
    public class UserComponent : BaseComponent
    {
        /// <summary>
        /// Nothing is prepared here. Each call gets its client from the baseUrl it is handed, so
        /// one instance can be used against different base URLs.
        /// </summary>
        public UserComponent()
        {
        }

        /// <summary>
        /// This is async void, so callers cannot await it or observe its exceptions. The outcome
        /// arrives only through the callbacks. An exception thrown inside success or failure is
        /// caught below and sent to Sentry, and no callback fires after it.
        /// </summary>
        public async void PasswordRecovery(
            string baseUrl,
            string linkTemplate,
             string body,
            Action<RossoRecoveryResponseBody, ErrorSchema,string> success,
            Action<ErrorSchema,string> failure, string requestId)
        {
            // IsOnline is read once per call, before the request. If connectivity changes while
            // the request is in flight, the helper still runs to completion and its own status
            // decides the callback.
            try
            {
                // The offline check runs before any request is built. When offline, failure always
                // gets code 521 and no network call is made. Callers can tell this case apart from
                // HTTP errors by that code.
                if (!IsOnline)
                {
                    // Worked case: with IsOnline false and requestId "r1", failure receives Code
                    // 521, the message "App is offline" and "r1". Success is never called.
                    failure(new ErrorSchema {Code = 521, Message = "App is offline"}, requestId);
                    // Returning here keeps the helper from running, so no Sentry report is made
                    // for the offline case.
                    return;
                }

                // No ConfigureAwait is used, so the callback after this await runs on whatever
                // context the await resumes on. This class does not move callbacks to any
                // particular thread.
                var response = await PasswordRecoveryPOST(baseUrl, linkTemplate, body);
                // The tuple is (status, body). A non-null body always means success, and the
                // status is passed along with it. A null body means failure, and only the status
                // is passed.
                if (response.Item2 != null)
                    success(response.Item2, response.Item1, requestId);
                else
                    failure(response.Item1, requestId);
            }
            catch (Exception ex)
            {
                // Only reporting happens here. Neither callback runs after an exception, so the
                // caller gets no answer for this requestId.
                SentrySdk.CaptureException(ex);
            }
        }
        /// <summary>
        /// Every private helper follows the same contract: it never throws, and it always returns a
        /// status. The body is non-null only on success. Exceptions are mapped to 400, 502 or 500
        /// and reported to Sentry.
        /// </summary>
        private async Task<(ErrorSchema, RossoRecoveryResponseBody)> PasswordRecoveryPOST(
            string baseUrl,
            string linkTemplate,
             string body
        )
        {
            // Declared outside the try but assigned and used only inside it. The lambda below
            // captures it, so every attempt the policy makes uses the same client.
            IUsers apiResponse;
            try
            {
                // A REST client for IUsers is obtained for each call from baseUrl. A malformed
                // baseUrl is expected to throw UriFormatException, which is mapped to 400 below.
                apiResponse = GetRestService<IUsers>(baseUrl);
                // response.Result is Refit's ApiResponse. The other parts of the captured outcome
                // on PolicyResult are never read in this helper.
                PolicyResult<ApiResponse<RossoRecoveryResponseBody>> response = null;
                // ExecuteAndCaptureAsync returns the outcome instead of rethrowing. If every
                // attempt fails with an exception, response.Result is the default value, null. The
                // null access below then lands in the general catch and maps to 500.
                response = await Policy.ExecuteAndCaptureAsync(async () =>
                    await apiResponse.PasswordRecovery(linkTemplate, body));

                // A deserialized body is treated as success whatever the status code is. The
                // status is still derived from the actual code and reason phrase.
                if (response.Result.Content != null)
                {
                    var responseResult = response.Result;
                    // On success the status is built from the real code and the reason phrase,
                    // with null details. For example, a 200 answer with reason phrase "OK" gives
                    // GetStatus(200, "OK", null).
                    return (GetStatus(responseResult.StatusCode, responseResult.ReasonPhrase, null),
                        responseResult.Content);
                }

                // Refit puts a non-success HTTP answer into Error. Its message and stack trace
                // become the status details, and the body stays null.
                if (response.Result.Error != null)
                {
                    var responseResult = response.Result;

                    // Here the exception message replaces the reason phrase and the stack trace
                    // goes in as details. What failure reports therefore depends on the text of
                    // the exception Refit created.
                    return (GetStatus(
                            responseResult.StatusCode,
                            responseResult.Error.Message,
                            responseResult.Error.StackTrace),
                        null);
                }

                // This is reached when there is neither content nor an error, for example a
                // success status with an empty body. It is reported as 400 even though the server
                // did not send 400.
                return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
            }
            catch (UriFormatException ex)
            {
                // UriFormatException is not an ArgumentException, so it needs its own clause. The
                // general Exception clause has to stay last, because the compiler rejects specific
                // clauses placed after it.
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
            }
            catch (ArgumentException ex)
            {
                // Any ArgumentException subtype, such as ArgumentNullException or
                // ArgumentOutOfRangeException, also lands here and is reported as 502, not 400.
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.BadGateway, "Bad Gateway", null), null);
            }
            catch (Exception ex)
            {
                // Every other exception type ends here. The caller only sees 500 and cannot tell
                // the original type, because the exception itself goes only to Sentry.
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.InternalServerError, "Internal Server Error", null), null);
            }
        }



        /// <summary>
        /// Reads the profile of the user identified by the authorization value. The success
        /// callback gets the user and the status.
        /// </summary>
        public async void GetUser(
            string baseUrl,
            string authorization,
            Action<Schemas.Generated.User, ErrorSchema,string> success,
            Action<ErrorSchema,string> failure, string requestId)
        {
            // Follows the same pattern as PasswordRecovery: an offline check first, then the
            // helper, then routing on a null or non-null body, with exceptions only reported.
            try
            {
                if (!IsOnline)
                {
                    failure(new ErrorSchema {Code = 521, Message = "App is offline"}, requestId);
                    return;
                }

                // authorization is forwarded exactly as given. Nothing in this class adds a scheme
                // or prefix to it or checks it for null or empty.
                var response = await UserGET(baseUrl,authorization);
                // A user in the body counts as success, and the status passed with it carries the
                // code the service actually sent.
                if (response.Item2 != null)
                    success(response.Item2, response.Item1, requestId);
                else
                    failure(response.Item1, requestId);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
            }
        }
        /// <summary>
        /// Returns (status, user). The user is null on every failure path, and GetUser relies on
        /// that to pick the failure callback.
        /// </summary>
        private async Task<(ErrorSchema, Schemas.Generated.User)> UserGET(
            string baseUrl,
            string authorization
        )
        {
            IUsers apiResponse;
            try
            {
                apiResponse = GetRestService<IUsers>(baseUrl);
                PolicyResult<ApiResponse<Schemas.Generated.User>> response = null;
                response = await Policy.ExecuteAndCaptureAsync(async () =>
                    await apiResponse.GetUser(authorization));

                // If the body is the JSON literal null, Content is null even with a 200 answer.
                // The code then moves on to the Error check, and since a success status carries no
                // Error, it ends in the 400 result.
                if (response.Result.Content != null)
                {
                    var responseResult = response.Result;
                    return (GetStatus(responseResult.StatusCode, responseResult.ReasonPhrase, null),
                        responseResult.Content);
                }

                if (response.Result.Error != null)
                {
                    var responseResult = response.Result;

                    return (GetStatus(
                            responseResult.StatusCode,
                            responseResult.Error.Message,
                            responseResult.Error.StackTrace),
                        null);
                }

                return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
            }
            catch (UriFormatException ex)
            {
                // Same exception mapping as in PasswordRecoveryPOST: 400 for a malformed URI, 502
                // for argument errors, 500 for anything else.
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
            }
            catch (ArgumentException ex)
            {
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.BadGateway, "Bad Gateway", null), null);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.InternalServerError, "Internal Server Error", null), null);
            }
        }

        /// <summary>
        /// Reads a single profile field selected by path. The raw string body is passed on as it
        /// is, without JSON parsing.
        /// </summary>
        public async void GetUserProperty(
            string baseUrl,
            string authorization,
            string path,
            Action<string, ErrorSchema,string> success,
            Action<ErrorSchema,string> failure, string requestId)
        {
            try
            {
                if (!IsOnline)
                {
                    failure(new ErrorSchema {Code = 521, Message = "App is offline"}, requestId);
                    return;
                }

                // path is forwarded unchanged, with no check or escaping here, so an empty or null
                // path goes to the helper as it is.
                var response = await UserPropertyGET(baseUrl,authorization,path);
                if (response.Item2 != null)
                    success(response.Item2, response.Item1, requestId);
                else
                    failure(response.Item1, requestId);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
            }
        }
        /// <summary>
        /// Returns (status, text), with the text null on every failure path.
        /// </summary>
        private async Task<(ErrorSchema, string)> UserPropertyGET(
            string baseUrl,
            string authorization,
            string path
        )
        {
            IUsers apiResponse;
            try
            {
                apiResponse = GetRestService<IUsers>(baseUrl);
                PolicyResult<ApiResponse<string>> response = null;
                // Both authorization and path are captured by the lambda, so each attempt the
                // policy runs sends the same values.
                response = await Policy.ExecuteAndCaptureAsync(async () =>
                    await apiResponse.GetUserProperty(authorization,path));

                // An empty string body is still non-null here, so it counts as success.
                if (response.Result.Content != null)
                {
                    var responseResult = response.Result;
                    return (GetStatus(responseResult.StatusCode, responseResult.ReasonPhrase, null),
                        responseResult.Content);
                }

                if (response.Result.Error != null)
                {
                    var responseResult = response.Result;

                    return (GetStatus(
                            responseResult.StatusCode,
                            responseResult.Error.Message,
                            responseResult.Error.StackTrace),
                        null);
                }

                return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
            }
            catch (UriFormatException ex)
            {
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
            }
            catch (ArgumentException ex)
            {
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.BadGateway, "Bad Gateway", null), null);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.InternalServerError, "Internal Server Error", null), null);
            }
        }



        /// <summary>
        /// Replaces the whole profile with data through PUT. The success callback receives the user
        /// returned by the service, not the data that was sent.
        /// </summary>
        public async void UpdateUser(
            string baseUrl,
            string authorization,
            Schemas.Generated.User data,
            Action<Schemas.Generated.User, ErrorSchema,string> success,
            Action<ErrorSchema,string> failure, string requestId)
        {
            try
            {
                if (!IsOnline)
                {
                    failure(new ErrorSchema {Code = 521, Message = "App is offline"}, requestId);
                    return;
                }

                // data is passed on without any null check at this level. Whatever the request
                // layer does with it decides the outcome.
                var response = await UpdateUserPUT(baseUrl,authorization,data);
                if (response.Item2 != null)
                    success(response.Item2, response.Item1, requestId);
                else
                    failure(response.Item1, requestId);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
            }
        }
        /// <summary>
        /// Same tuple contract as the other helpers, with the user sent back by the service as the
        /// body.
        /// </summary>
        private async Task<(ErrorSchema, Schemas.Generated.User)> UpdateUserPUT(
            string baseUrl,
            string authorization,
            Schemas.Generated.User data
        )
        {
            IUsers apiResponse;
            try
            {
                apiResponse = GetRestService<IUsers>(baseUrl);
                PolicyResult<ApiResponse<Schemas.Generated.User>> response = null;
                // A PUT answered with 204 has no body and no Error. It therefore ends in the
                // generic 400 branch and reaches failure, not success.
                response = await Policy.ExecuteAndCaptureAsync(async () =>
                    await apiResponse.UpdateUser(authorization,data));

                if (response.Result.Content != null)
                {
                    var responseResult = response.Result;
                    return (GetStatus(responseResult.StatusCode, responseResult.ReasonPhrase, null),
                        responseResult.Content);
                }

                if (response.Result.Error != null)
                {
                    var responseResult = response.Result;

                    return (GetStatus(
                            responseResult.StatusCode,
                            responseResult.Error.Message,
                            responseResult.Error.StackTrace),
                        null);
                }

                return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
            }
            catch (UriFormatException ex)
            {
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
            }
            catch (ArgumentException ex)
            {
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.BadGateway, "Bad Gateway", null), null);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.InternalServerError, "Internal Server Error", null), null);
            }
        }


        /// <summary>
        /// Applies a list of patch operations to the profile. An empty array is still sent, and the
        /// service decides how to handle it.
        /// </summary>
        public async void UpdateUserProperty(
            string baseUrl,
            string authorization,
            PatchSchema[] data,
            Action<Schemas.Generated.User, ErrorSchema,string> success,
            Action<ErrorSchema,string> failure
            , string requestId)
        {
            try
            {
                if (!IsOnline)
                {
                    failure(new ErrorSchema {Code = 521, Message = "App is offline"}, requestId);
                    return;
                }

                // The patch array goes to the helper unchecked. A null array is not turned into an
                // empty one here.
                var response = await UpdateUserPropertyPATCH(baseUrl,authorization,data);
                if (response.Item2 != null)
                    success(response.Item2, response.Item1, requestId);
                else
                    failure(response.Item1, requestId);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
            }
        }
        /// <summary>
        /// Returns (status, user) after the patch, with the user null on every failure path.
        /// </summary>
        private async Task<(ErrorSchema, Schemas.Generated.User)> UpdateUserPropertyPATCH(
            string baseUrl,
            string authorization,
            PatchSchema[] data
        )
        {
            IUsers apiResponse;
            try
            {
                apiResponse = GetRestService<IUsers>(baseUrl);
                PolicyResult<ApiResponse<Schemas.Generated.User>> response = null;
                // The operations are sent in the order given. This code does not reorder, merge or
                // remove duplicate entries.
                response = await Policy.ExecuteAndCaptureAsync(async () =>
                    await apiResponse.UpdateUserProperty(authorization,data));

                // Success carries the user the service returns after applying the patch, not an
                // echo of the operations.
                if (response.Result.Content != null)
                {
                    var responseResult = response.Result;
                    return (GetStatus(responseResult.StatusCode, responseResult.ReasonPhrase, null),
                        responseResult.Content);
                }

                if (response.Result.Error != null)
                {
                    var responseResult = response.Result;

                    return (GetStatus(
                            responseResult.StatusCode,
                            responseResult.Error.Message,
                            responseResult.Error.StackTrace),
                        null);
                }

                return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
            }
            catch (UriFormatException ex)
            {
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
            }
            catch (ArgumentException ex)
            {
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.BadGateway, "Bad Gateway", null), null);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.InternalServerError, "Internal Server Error", null), null);
            }
        }


        /// <summary>
        /// Deletes the account identified by uuid, sending data along with the request. Unlike the
        /// other calls, success is decided by status code, not by the presence of a response body.
        /// </summary>
        public async void DeleteUser(
            string baseUrl,
            string authorization,
            Dictionary<string, string> data,
            string uuid,
            Action<string, ErrorSchema,string> success,
            Action<ErrorSchema,string> failure
            , string requestId)
        {
            try
            {
                if (!IsOnline)
                {
                    failure(new ErrorSchema {Code = 521, Message = "App is offline"}, requestId);
                    return;
                }

                // success here always receives the literal "success", never a response body, so
                // callers cannot read any text from the service through it.
                var response = await DeleteUserDELETE(baseUrl,authorization,data,uuid);
                if (response.Item2 != null)
                    success(response.Item2, response.Item1, requestId);
                else
                    failure(response.Item1, requestId);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
            }
        }
        /// <summary>
        /// Returns (status, "success") for the three accepted codes, and (status, null) otherwise.
        /// </summary>
        private async Task<(ErrorSchema, string)> DeleteUserDELETE(
            string baseUrl,
            string authorization,
            Dictionary<string, string> data,
            string uuid
        )
        {
            IUsers apiResponse;
            try
            {
                apiResponse = GetRestService<IUsers>(baseUrl);
                PolicyResult<ApiResponse<string>> response = null;
                // IUsers.DeleteUser takes uuid before data, the reverse of this helper's parameter
                // order. Keep that in mind when changing either signature.
                response = await Policy.ExecuteAndCaptureAsync(async () =>
                    await apiResponse.DeleteUser(authorization,uuid,data));

                // Only these three statuses count as success here, and success passes the literal
                // "success" instead of a body. So a 412 or a 409 from the service reaches the
                // success callback, not the failure one. Adding or removing a status here changes
                // which callback the caller sees for that answer.
                if (response.Result.StatusCode == HttpStatusCode.NoContent || response.Result.StatusCode == HttpStatusCode.PreconditionFailed  || response.Result.StatusCode == HttpStatusCode.Conflict)
                {
                    // Worked case: a 409 answer carries a Refit Error, yet it matches this check
                    // first. GetStatus gets 409 with its reason phrase, and success runs.
                    var responseResult = response.Result;
                    return (GetStatus(responseResult.StatusCode, responseResult.ReasonPhrase, null),
                        "success");
                }

                // Reached only for codes outside the three above. For example, a 404 answer
                // carries an Error and goes to failure with that exception's message and stack
                // trace.
                if (response.Result.Error != null)
                {
                    var responseResult = response.Result;

                    return (GetStatus(
                            responseResult.StatusCode,
                            responseResult.Error.Message,
                            responseResult.Error.StackTrace),
                        null);
                }

                // A 200 answer, with or without a body, has no Error and matches none of the three
                // codes, so it ends here as 400 and reaches failure.
                return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
            }
            catch (UriFormatException ex)
            {
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
            }
            catch (ArgumentException ex)
            {
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.BadGateway, "Bad Gateway", null), null);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.InternalServerError, "Internal Server Error", null), null);
            }
        }





        /// <summary>
        /// Lists delivery addresses. An empty list from the service is non-null, so it still goes
        /// to success, not failure.
        /// </summary>
        public async void GetAddresses(
            string baseUrl,
            string authorization, 
            Action<List<Schemas.Generated.Address>, ErrorSchema,string> success,
            Action<ErrorSchema,string> failure, string requestId)
        {
            try
            {
                if (!IsOnline)
                {
                    failure(new ErrorSchema {Code = 521, Message = "App is offline"}, requestId);
                    return;
                }

                // Same offline check and routing as the other public methods. The list handed to
                // success is the one the service deserialized.
                var response = await GetAddressesGET(baseUrl,authorization);
                if (response.Item2 != null)
                    success(response.Item2, response.Item1, requestId);
                else
                    failure(response.Item1, requestId);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
            }
        }
        /// <summary>
        /// Returns (status, list), with the list null only on failure paths.
        /// </summary>
        private async Task<(ErrorSchema, List<Schemas.Generated.Address>)> GetAddressesGET(
            string baseUrl,
            string authorization
        )
        {
            IUsers apiResponse;
            try
            {
                apiResponse = GetRestService<IUsers>(baseUrl);
                PolicyResult<ApiResponse<List<Schemas.Generated.Address>>> response = null;
                // If the body is JSON null instead of an array, Content is null. For a success
                // status that then leads to the 400 result, not to an empty list.
                response = await Policy.ExecuteAndCaptureAsync(async () =>
                    await apiResponse.GetAddresses(authorization));

                // An empty JSON array deserializes to an empty list, not null, and is therefore
                // returned as success.
                if (response.Result.Content != null)
                {
                    var responseResult = response.Result;
                    return (GetStatus(responseResult.StatusCode, responseResult.ReasonPhrase, null),
                        responseResult.Content);
                }

                if (response.Result.Error != null)
                {
                    var responseResult = response.Result;

                    return (GetStatus(
                            responseResult.StatusCode,
                            responseResult.Error.Message,
                            responseResult.Error.StackTrace),
                        null);
                }

                return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
            }
            catch (UriFormatException ex)
            {
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
            }
            catch (ArgumentException ex)
            {
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.BadGateway, "Bad Gateway", null), null);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.InternalServerError, "Internal Server Error", null), null);
            }
        }





        /// <summary>
        /// Creates an address from data. Success carries the address returned by the service, which
        /// may differ from data.
        /// </summary>
        public async void AddAddress(
            string baseUrl,
            string authorization, 
            Schemas.Generated.Address data,
            Action<Schemas.Generated.Address, ErrorSchema,string> success,
            Action<ErrorSchema,string> failure, string requestId)
        {
            try
            {
                if (!IsOnline)
                {
                    failure(new ErrorSchema {Code = 521, Message = "App is offline"}, requestId);
                    return;
                }

                // data goes to the helper unchanged. The address passed to success comes only from
                // the response.
                var response = await AddAddressPOST(baseUrl, authorization, data);
                if (response.Item2 != null)
                    success(response.Item2, response.Item1, requestId);
                else
                    failure(response.Item1, requestId);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
            }
        }
        /// <summary>
        /// Returns (status, created address), with the address null on every failure path.
        /// </summary>
        private async Task<(ErrorSchema, Schemas.Generated.Address)> AddAddressPOST(
            string baseUrl,
            string authorization,
            Schemas.Generated.Address data
        )
        {
            IUsers apiResponse;
            try
            {
                apiResponse = GetRestService<IUsers>(baseUrl);
                PolicyResult<ApiResponse<Schemas.Generated.Address>> response = null;
                response = await Policy.ExecuteAndCaptureAsync(async () =>
                    await apiResponse.AddAddress(authorization,data));

                // Worked case: a 201 answer with the created address in its body lands here, and
                // the status passed on is 201, not 200.
                if (response.Result.Content != null)
                {
                    var responseResult = response.Result;
                    return (GetStatus(responseResult.StatusCode, responseResult.ReasonPhrase, null),
                        responseResult.Content);
                }

                if (response.Result.Error != null)
                {
                    var responseResult = response.Result;

                    return (GetStatus(
                            responseResult.StatusCode,
                            responseResult.Error.Message,
                            responseResult.Error.StackTrace),
                        null);
                }

                return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
            }
            catch (UriFormatException ex)
            {
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
            }
            catch (ArgumentException ex)
            {
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.BadGateway, "Bad Gateway", null), null);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.InternalServerError, "Internal Server Error", null), null);
            }
        }


        /// <summary>
        /// Replaces the address identified by uuid with data.
        /// </summary>
        public async void UpdateAddress(
            string baseUrl,
            string authorization,
            Schemas.Generated.Address data,
            string uuid,
            Action<Schemas.Generated.Address, ErrorSchema,string> success,
            Action<ErrorSchema,string> failure, string requestId)
        {
            try
            {
                if (!IsOnline)
                {
                    failure(new ErrorSchema {Code = 521, Message = "App is offline"}, requestId);
                    return;
                }

                // uuid and data are forwarded independently. Nothing here ties the uuid to any
                // field inside data.
                var response = await UpdateAddressPUT(baseUrl,authorization,data,uuid);
                if (response.Item2 != null)
                    success(response.Item2, response.Item1, requestId);
                else
                    failure(response.Item1, requestId);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
            }
        }
        /// <summary>
        /// Returns (status, address), with the address null on every failure path.
        /// </summary>
        private async Task<(ErrorSchema, Schemas.Generated.Address)> UpdateAddressPUT(
            string baseUrl,
            string authorization, 
            Schemas.Generated.Address data,
            string uuid
        )
        {
            IUsers apiResponse;
            try
            {
                apiResponse = GetRestService<IUsers>(baseUrl);
                PolicyResult<ApiResponse<Schemas.Generated.Address>> response = null;
                // As with DeleteUser, the interface takes uuid before data, the reverse of this
                // helper's parameter order.
                response = await Policy.ExecuteAndCaptureAsync(async () =>
                    await apiResponse.UpdateAddress(authorization,uuid,data));

                if (response.Result.Content != null)
                {
                    var responseResult = response.Result;
                    return (GetStatus(responseResult.StatusCode, responseResult.ReasonPhrase, null),
                        responseResult.Content);
                }

                if (response.Result.Error != null)
                {
                    var responseResult = response.Result;

                    return (GetStatus(
                            responseResult.StatusCode,
                            responseResult.Error.Message,
                            responseResult.Error.StackTrace),
                        null);
                }

                return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
            }
            catch (UriFormatException ex)
            {
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
            }
            catch (ArgumentException ex)
            {
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.BadGateway, "Bad Gateway", null), null);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.InternalServerError, "Internal Server Error", null), null);
            }
        }



        /// <summary>
        /// Removes the address identified by uuid. Unlike DeleteUser, success here requires a
        /// non-null body.
        /// </summary>
        public async void DeleteAddress(
            string baseUrl,
            string authorization, 
            string uuid,
            Action<string, ErrorSchema,string> success,
            Action<ErrorSchema,string> failure
            , string requestId)
        {
            try
            {
                if (!IsOnline)
                {
                    failure(new ErrorSchema {Code = 521, Message = "App is offline"}, requestId);
                    return;
                }

                // The string passed to success is whatever body the service sent. This differs
                // from DeleteUser's fixed "success" text, so callers of the two cannot treat the
                // value the same way.
                var response = await DeleteAddressDELETE(baseUrl, authorization, uuid);
                if (response.Item2 != null)
                    success(response.Item2, response.Item1, requestId);
                else
                    failure(response.Item1, requestId);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
            }
        }
        /// <summary>
        /// Returns (status, body text), with the text null on every failure path.
        /// </summary>
        private async Task<(ErrorSchema, string)> DeleteAddressDELETE(
            string baseUrl,
            string authorization, 
            string uuid
        )
        {
            IUsers apiResponse;
            try
            {
                apiResponse = GetRestService<IUsers>(baseUrl);
                PolicyResult<ApiResponse<string>> response = null;
                response = await Policy.ExecuteAndCaptureAsync(async () =>
                    await apiResponse.DeleteAddress(authorization,uuid));

                // This uses a content check instead of status codes. An empty 204 answer therefore
                // yields a null body and falls through to the error branch or the generic 400, not
                // success.
                if (response.Result.Content != null)
                {
                    var responseResult = response.Result;
                    return (GetStatus(responseResult.StatusCode, responseResult.ReasonPhrase, null),
                        responseResult.Content);
                }

                // For example, a 404 answer carries an Error and reaches failure with that
                // exception's message and stack trace, not the reason phrase.
                if (response.Result.Error != null)
                {
                    var responseResult = response.Result;

                    return (GetStatus(
                            responseResult.StatusCode,
                            responseResult.Error.Message,
                            responseResult.Error.StackTrace),
                        null);
                }

                // A 204 answer ends here as 400 because of the content check above, so failure
                // runs even though 204 is a success status.
                return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
            }
            catch (UriFormatException ex)
            {
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
            }
            catch (ArgumentException ex)
            {
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.BadGateway, "Bad Gateway", null), null);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.InternalServerError, "Internal Server Error", null), null);
            }
        }
    }
}
