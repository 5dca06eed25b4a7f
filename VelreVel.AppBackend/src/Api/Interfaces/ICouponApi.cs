namespace VelreVel.AppBackend.Api.Interfaces
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using VelreVel.AppBackend.Model;
    using Refit;

    /// <summary>
    /// Interface provides various methods for Coupon Api.
    /// </summary>
    public interface ICouponApi
    {
        /// <summary>
        /// Gets coupons.
        /// </summary>
        /// <param name="body">The body <see cref="AppUserBasedRequest"/>.</param>
        /// <param name="authToken">The authentication token.</param>
        /// <param name="langCode">
        /// Lang Code
        /// <para>EN,ES,IN format.</para>
        /// </param>
        /// <returns>An Api response with <see cref="List{CouponDetails}"/>.</returns>
        [Post("/api/coupons?langCode={langCode}")]
        [Headers("Authorization: Bearer")]
        Task<ApiResponse<IEnumerable<CouponDetails>>> GetCoupons([Authorize] string authToken, string langCode, [Body] AppUserBasedRequest body);

        /// <summary>
        /// Gets available coupons.
        /// </summary>
        /// <param name="body">The body <see cref="AppUserBasedRequest"/>.</param>
        /// <param name="authToken">The authentication token.</param>
        /// <returns>API response of type <see cref="CouponsAvailableResponse"/>.</returns>
        [Post("/api/coupons/available")]
        [Headers("Authorization: Bearer")]
        Task<ApiResponse<CouponsAvailableResponse>> GetAvailableCoupons([Authorize] string authToken, [Body] AppUserBasedRequest body);

        /// <summary>
        /// Sends coupon view event.
        /// </summary>
        /// <param name="authToken">The authentication token.</param>
        /// <param name="body">The body.</param>
        /// <returns>A simple task.</returns>
        [Post("/api/coupons/logEvent")]
        [Headers("Authorization: Bearer")]
        Task SendCouponViewEvent([Authorize] string authToken, [Body] CouponViewEvent body);

        /// <summary>
        /// Activatecoupons the specified authentication token.
        /// </summary>
        /// <param name="authToken">The authentication token.</param>
        /// <param name="body">The body.</param>
        /// <returns>A simple task.</returns>
        [Post("/api/coupons/activate")]
        [Headers("Authorization: Bearer")]
        Task Activatecoupon([Authorize] string authToken, [Body] CouponActivationRequest body);
    }
}
