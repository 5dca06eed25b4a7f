using System.Threading.Tasks;
using Refit;
using VelvaRia.BarcodeSearch.Models;

namespace ROSSO.Interface
{
    /// <summary>
    /// The retailer's product search; the base address is the search itself.
    /// </summary>
    public interface IAAASRequest
    {
        [Get("/")]
        Task<ApiResponse<AaaSResultJSON>> Get(string ean, string store);
    }
}
