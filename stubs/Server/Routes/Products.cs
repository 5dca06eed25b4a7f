// Stand-in server: the routes of product lookup by EAN (009).
using Microsoft.AspNetCore.Builder;

namespace StubServer
{
    public static class ProductsRoutes
    {
        public static void MapProducts(this WebApplication app, SeedData data)
        {
        }
    }
}
