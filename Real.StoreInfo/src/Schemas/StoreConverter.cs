/*
 * Declares StoreConverter as a member-less class deriving only from object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Real.StoreInfo.Schemas
{
    public class StoreConverter
    {
    }
}
