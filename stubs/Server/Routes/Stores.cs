// Stand-in server: the routes of store search and store information (010).
using Microsoft.AspNetCore.Builder;

namespace StubServer
{
    public static class StoresRoutes
    {
        public static void MapStores(this WebApplication app, SeedData data)
        {
        }
    }
}
