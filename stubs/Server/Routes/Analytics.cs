// Stand-in server: the routes of analytics (004).
using Microsoft.AspNetCore.Builder;

namespace StubServer
{
    public static class AnalyticsRoutes
    {
        public static void MapAnalytics(this WebApplication app, SeedData data)
        {
        }
    }
}
