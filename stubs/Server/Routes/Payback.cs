// Stand-in server: the routes of PAYBACK (001).
using Microsoft.AspNetCore.Builder;

namespace StubServer
{
    public static class PaybackRoutes
    {
        public static void MapPayback(this WebApplication app, SeedData data)
        {
        }
    }
}
