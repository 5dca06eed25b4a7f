// Stand-in server: the routes of leaflet, offers and categories (006).
using Microsoft.AspNetCore.Builder;

namespace StubServer
{
    public static class CatalogRoutes
    {
        public static void MapCatalog(this WebApplication app, SeedData data)
        {
        }
    }
}
