// Stand-in server: the routes of app backend (005).
using Microsoft.AspNetCore.Builder;

namespace StubServer
{
    public static class AppBackendRoutes
    {
        public static void MapAppBackend(this WebApplication app, SeedData data)
        {
        }
    }
}
