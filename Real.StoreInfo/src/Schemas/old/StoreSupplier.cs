/*
 * Member-less StoreSupplier class; serializing an instance yields an empty JSON object.
 */
namespace Real.StoreInfo.Schemas.old
{
    public class StoreSupplier
    {
    }
}
