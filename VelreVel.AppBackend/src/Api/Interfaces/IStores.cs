namespace VelreVel.AppBackend.Api.Interfaces
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Refit;
    using VelreVel.AppBackend.Model;

    /// <summary>
    /// Interface for the stores' states.
    /// </summary>
    public interface IStores
    {
        /// <summary>
        /// A failed call still returns an ApiResponse, so check its status before using Content.
        /// </summary>
        [Get("/stores")]
        [Headers("Authorization: Bearer")]
        Task<ApiResponse<List<StoreInfoModel>>> GetAllStores([Authorize] string authToken);

        /// <summary>
        /// bkz goes into the path exactly as passed.
        /// </summary>
        [Get("/stores/{bkz}")]
        [Headers("Authorization: Bearer")]
        Task<ApiResponse<StoreInfoModel>> GetStoreByBkz([Authorize] string authToken, string bkz);
    }
}
