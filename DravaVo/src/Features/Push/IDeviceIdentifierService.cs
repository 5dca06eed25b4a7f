/*
 * Platform contract that supplies a device identifier as a string.
 */
namespace DravaVo.Features.Push
{
    public interface IDeviceIdentifierService
    {
        string GetIdentifier();
    }
}
