/*
 * Refit client that fetches one store's information by bkz, wrapped in ApiResponse so callers can
 * check the status.
 */
using Real.StoreInfo.Schemas;
using Refit;
using System.Threading.Tasks;

namespace Real.StoreInfo.Interfaces
{
	public interface IStoreInformationService
	{
		[Get("/webservices/storeInformation?bkz={bkz}")]
		Task<ApiResponse<StoreInformationJSON>> GetStore([AliasAs("bkz")]string bkz);
	}
}
