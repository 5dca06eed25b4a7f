using System.Net.Http;
using System.Threading.Tasks;
using Refit;

namespace ROSSO.Interface
{
    /// <summary>
    /// The public GTIN database; it answers in key=value lines.
    /// </summary>
    public interface IGTINRequest
    {
        [Get("/")]
        Task<ApiResponse<HttpContent>> Get(string ean, string cmd, [AliasAs("queryid")] string userId);
    }
}
