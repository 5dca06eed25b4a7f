/*
 * Declares a Refit client that fetches store catalog data for one bkz, either for the default week
 * or for an explicit week.
 */
using System.Threading.Tasks;
using QualaLia.Schemas.Catalog;
using Refit;

namespace QualaLia.Interfaces
{
    public interface IStoreCatalogService
    {
        [Get("/blaetterkatalog/webservice/?pid=YOUR_PID&bkz={bkz}&device=app")]
        Task<ApiResponse<StoreCatalogSchema>> Get([AliasAs("bkz")] string bkz);

        /// <summary>
        /// Same request as Get, with one added week query value passed as a string.
        /// </summary>
        [Get("/blaetterkatalog/webservice/?pid=YOUR_PID&bkz={bkz}&device=app&week={week}")]
        Task<ApiResponse<StoreCatalogSchema>> GetForWeek([AliasAs("bkz")] string bkz, [AliasAs("week")] string week);
    }
}
