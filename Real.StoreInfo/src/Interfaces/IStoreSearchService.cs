/*
 * Refit client for the store finder: one call lists all stores, the other filters them by
 * coordinates and radius.
 */
using Real.StoreInfo.Schemas.Search;
using Refit;
using System.Threading.Tasks;

namespace Real.StoreInfo.Interfaces
{
	public interface IStoreSearchService
	{
		[Get("/v4/realmaerkte.json?mode=full")]
		Task<ApiResponse<StoreFinderResult>> GetAllStores();

		/// <summary>
		/// AliasAs binds each argument to its placeholder in the query string.
		/// </summary>
		[Get("/v4/realmaerkte.json?lat={lat}&lng={lng}&radius={radius}&mode=full")]
		Task<ApiResponse<StoreFinderResult>> GetStoresNearby([AliasAs("lat")]double latitude, [AliasAs("lng")]double longitude, [AliasAs("radius")]int radius);
	}
}
