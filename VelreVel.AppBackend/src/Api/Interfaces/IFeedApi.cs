namespace VelreVel.AppBackend.Api.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Refit;
    using VelreVel.AppBackend.Model;

    /// <summary>
    /// Interface defines a Feed Api.
    /// </summary>
    public interface IFeedApi
    {
        /// <summary>
        /// Gets the feed.
        /// </summary>
        /// <param name="authToken">The authentication token.</param>
        /// <param name="bkz">The BKZ.</param>
        /// <param name="dateStart">The date start.</param>
        /// <param name="dateEnd">The date end.</param>
        /// <returns> An Api result of <see cref="List{FeedItem}"/>.</returns>
        [Get("/api/feed/{bkz}?dateStart={dateStart}&dateEnd={dateEnd}")]
        [Headers("Authorization: Bearer")]
        Task<ApiResponse<IEnumerable<FeedItem>>> GetFeed([Authorize] string authToken, string bkz, DateTime dateStart, DateTime dateEnd);

        /// <summary>
        /// Gets the translated feed.
        /// </summary>
        /// <param name="authToken">The authentication token.</param>
        /// <param name="bkz">The BKZ.</param>
        /// <param name="dateStart">The date start.</param>
        /// <param name="dateEnd">The date end.</param>
        /// <param name="langCode">
        /// Lang Code
        /// <para>EN,ES,IN format.</para>
        /// </param>
        /// <returns>An Api result of <see cref="List{FeedItem}"/>.</returns>
        [Get("/api/feed/{bkz}?dateStart={dateStart}&dateEnd={dateEnd}&langCode={langCode}")]
        [Headers("Authorization: Bearer")]
        Task<ApiResponse<IEnumerable<FeedItem>>> GetTranslatedFeed([Authorize] string authToken, string bkz, DateTime dateStart, DateTime dateEnd, string langCode);
    }
}
