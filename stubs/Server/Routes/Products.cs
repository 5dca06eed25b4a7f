// Stand-in server: the routes of product lookup by EAN (VelvaRia). /products is the retailer's search: the products of
// data/products.json that the given store lists, by EAN or by a part of the name. /gtin is the public GTIN
// database: every product by EAN, answered in key=value lines ("error=0" found, "error=1" unknown).
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace StubServer
{
    public static class ProductsRoutes
    {
        public static void MapProducts(this WebApplication app, SeedData data)
        {
            var products = data.Load("products").AsArray();

            app.MapGet("/products", (string ean, string store) =>
            {
                if (string.IsNullOrWhiteSpace(ean))
                    return Results.BadRequest("ean is required");
                var found = new JsonArray();
                foreach (var p in products.Where(p => p["stores"].AsArray().Any(s => (string)s == store)))
                {
                    if ((string)p["ean"] == ean || ((string)p["name"]).Contains(ean, StringComparison.OrdinalIgnoreCase))
                        found.Add(new JsonObject
                        {
                            ["ean"] = (string)p["ean"],
                            ["titel"] = (string)p["name"],
                            ["preis"] = (string)p["price"],
                            ["bilder"] = p["images"].DeepClone()
                        });
                }
                return Results.Json(new JsonObject { ["products"] = found });
            });

            app.MapGet("/gtin", (string ean) =>
            {
                var p = products.FirstOrDefault(x => (string)x["ean"] == ean);
                if (p == null)
                    return Results.Text("error=1\n", "text/plain", Encoding.UTF8);
                return Results.Text($"error=0\n---\nname={p["name"]}\ndetailname={p["detail"]}\nvendor={p["vendor"]}\norigin={p["origin"]}\n---\n",
                    "text/plain", Encoding.UTF8);
            });
        }
    }
}
