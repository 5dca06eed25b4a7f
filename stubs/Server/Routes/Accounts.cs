// Stand-in server: the routes of accounts (011).
using Microsoft.AspNetCore.Builder;

namespace StubServer
{
    public static class AccountsRoutes
    {
        public static void MapAccounts(this WebApplication app, SeedData data)
        {
        }
    }
}
