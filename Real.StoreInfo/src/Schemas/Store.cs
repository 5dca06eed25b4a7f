/*
 * Declares Store with no members, so Newtonsoft maps no JSON keys onto it.
 */
using Newtonsoft.Json;

namespace Real.StoreInfo.Schemas
{
    public class Store
    {
    }
}
