/*
 * Finds product data for a scanned barcode. It asks a first REST service and, only when that
 * yields nothing, falls back to a second service whose plain-text reply is parsed into a result
 * object. RequestBarcodeProducts calls GetBarcodeProducts, which checks connectivity and then
 * calls GetFromAaaS and, if needed, GetFromGTIN, which hands the reply to ConvertToGTINResult.
 * Callers ignore the inner methods' status codes and decide only by whether the result is null.
 * Each method logs its exceptions through Track.Exception under its operation label and turns them
 * into a null result.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ROSSO;
using ROSSO.Interface;
using RenbeTro.BaseApi.Abstractions;
using Polly;
using Refit;
using VelvaRia.BarcodeSearch.Models;

namespace VelvaRia.BarcodeSearch
{
    /*
    A BarcodeSearchComponent is used to find out the products to a scanned barcode.
    */
    public class BarcodeSearchComponent : BaseComponent
    {
        // The URL (base address) for the AaaS service
        public static string BaseAaasUrl = "https://www.retailer.example/webservices/product/searchbyeanorname";
        /// <summary>
        /// Sent as the second argument of every request to the first service; being public and
        /// static, a change applies to all instances from their next lookup.
        /// </summary>
        public static string _AaasStore = "8715";
        // The default; the environment variable GTIN_BASE_URL, when set, names another server.
        private readonly string _baseGTINUrl = "http://opengtindb.org/";
        /// <summary>
        /// Passed with every request to the fallback service.
        /// </summary>
        private readonly string _userId = "YOUR_OPENGTINDB_USER_ID";

        public BarcodeSearchComponent() { }

        // ==========
        // PUBLIC API

        public async Task<(System.Net.HttpStatusCode, Object)> RequestBarcodeProducts(string ean)
        {
            var op = $"{this}.RequestBarcodeProducts";

            try
            {
                (_, Object result) = await GetBarcodeProducts(ean);
                // Only a non-null result counts as success; a null result or an exception yields
                // BadRequest, so this method returns just OK or BadRequest, whatever status the
                // inner lookup chose.
                if ( null != result )
                    return (HttpStatusCode.OK, result);
            }
            catch (Exception e)
            {
                Track.Exception(op, e);
            }

            return (HttpStatusCode.BadRequest, null);
        }

        // ============
        // INTERNAL API

        private async Task<(System.Net.HttpStatusCode, Object)> GetBarcodeProducts(string barcode)
        {
            var op = $"{this}.GetBarcodeProducts";
            try
            {
                // Without connectivity no request is made at all.
                if (!IsOnline) return (HttpStatusCode.GatewayTimeout, null);

                (_, AaaSResultJSON aaas_result) = await GetFromAaaS(barcode);

                // The first service wins; the fallback is queried only when GetFromAaaS gave null,
                // which happens for a missing or empty product list or an exception.
                if (null != aaas_result)
                    return (HttpStatusCode.OK, aaas_result);
                else
                {
                    (_, GTINResultJSON gtin_result) = await GetFromGTIN(barcode);
                    if (null != gtin_result)
                        return (HttpStatusCode.OK, gtin_result);
                }

                return (HttpStatusCode.BadRequest, null);
            }
            catch (UriFormatException e)
            {
                // The two lookups catch their own exceptions, so these handlers map only what
                // escapes them: URI format errors to BadRequest, argument errors to BadGateway,
                // anything else to InternalServerError.
                Track.Exception(op, e);
                return (HttpStatusCode.BadRequest, null);
            }
            catch (ArgumentException e)
            {
                Track.Exception(op, e);
                return (HttpStatusCode.BadGateway, null);
            }
            catch (Exception e)
            {
                Track.Exception(op, e);
                return (HttpStatusCode.InternalServerError, null);
            }
        }

        private async Task<(HttpStatusCode, AaaSResultJSON)> GetFromAaaS(string barcode)
        {
            var op = $"{this}.GetFromAaaS";
            try
            {
                // BaseAaasUrl is read on each call, so a new value takes effect on the next
                // lookup.
                var api = GetRestService<IAAASRequest>(BaseAaasUrl);

                PolicyResult<ApiResponse<AaaSResultJSON>> result = await Policy
                    .ExecuteAndCaptureAsync(async () => {
                        return await api.Get(barcode, _AaasStore); 
                    });

                // A missing body, a missing product list or an empty list ends in NotFound; only a
                // list with at least one product is returned.
                if (null != result.Result.Content?.Products)
                {
                    var apiResponse = result.Result;
                    if (null != apiResponse.Content &&
                        null != apiResponse.Content.Products &&
                        0 < apiResponse.Content.Products.Count)
                    {
                        return (HttpStatusCode.OK, apiResponse.Content);
                    }
                }

                return (HttpStatusCode.NotFound, null);
            }
            catch (Exception e)
            {
                Track.Exception(op, e);
            }

            return (HttpStatusCode.BadRequest, null);
        }

        private async Task<(HttpStatusCode, GTINResultJSON)> GetFromGTIN(string barcode)
        {
            var op = $"{this}.GetFromGTIN";
            try
            {
                // GTIN_BASE_URL is read on each call; when it is unset the built-in default
                // address is used.
                var api = GetRestService<IGTINRequest>(Environment.GetEnvironmentVariable("GTIN_BASE_URL") ?? _baseGTINUrl);

                PolicyResult<ApiResponse<HttpContent>> result = await Policy
                    .ExecuteAndCaptureAsync(async () => {
                        return await api.Get(barcode, "query", _userId); 
                    });

                if (null != result.Result.Content)
                {
                    var apiResponse = result.Result;
                    if (null != apiResponse.Content)
                    {
                        // The parsed object is null when the reply reports an error, yet the
                        // status is still OK, so GetBarcodeProducts then falls through to
                        // BadRequest.
                        var gtinResult = await ConvertToGTINResult(apiResponse);
                        return (HttpStatusCode.OK, gtinResult);
                    }
                }

                return (HttpStatusCode.NotFound, null);
            }
            catch (Exception e)
            {
                Track.Exception(op, e);
            }

            return (HttpStatusCode.BadRequest, null);
        }

        private async Task<GTINResultJSON> ConvertToGTINResult(ApiResponse<HttpContent> result)
        {
            var op = $"{this}.ConvertToGTINResult";

            try
            {
                var gTINresult = new GTINResultJSON();

                var source = await result.Content.ReadAsByteArrayAsync();
                var lines = Encoding.UTF8.GetString(source).Split('\n');

                foreach ( var line in lines )
                {
                    // Splitting on every '=' and dropping empty parts means a line with no '=' or
                    // an empty value is skipped, and only text up to a second '=' is kept:
                    // "name=A=B" gives Name "A".
                    var kvp = line.Split( '=' , StringSplitOptions.RemoveEmptyEntries );
                    if (2 > kvp.Length) continue;

                    switch ( kvp[0] )
                    {
                        case "error":
                            // Any error value other than exactly "0" discards everything parsed so
                            // far; with no error line the object is returned as filled.
                            if ("0" != kvp[1]) return null;
                            break;
                        case "name":
                            gTINresult.Name = kvp[1];
                            break;
                        case "detailname":
                            // Description is always set here, and Name only if no name came first;
                            // a later name line still overwrites it, and for repeated keys the
                            // last line wins.
                            if (string.IsNullOrEmpty(gTINresult.Name))
                                gTINresult.Name = kvp[1];
                            gTINresult.Description = kvp[1];
                            break;
                        case "vendor":
                            gTINresult.Vendor = kvp[1];
                            break;
                        case "origin":
                            gTINresult.Origin = kvp[1];
                            break;
                    }
                }

                return gTINresult;
            }
            catch (Exception e)
            {
                Track.Exception(op, e);
            }

            return null;
        }

    }
}
