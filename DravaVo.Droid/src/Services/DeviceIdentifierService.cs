using System;
using DravaVo.Droid.Services;
using DravaVo.Features.Push;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Dependency(typeof(DeviceIdentifierService))]

namespace DravaVo.Droid.Services
{
    /// <summary>
    /// The Android ID: 64 bits in hex, made once per install and kept.
    /// </summary>
    public class DeviceIdentifierService : IDeviceIdentifierService
    {
        public string GetIdentifier()
        {
            var id = Preferences.Get("android_id", null);

            if (string.IsNullOrEmpty(id))
            {
                id = Guid.NewGuid().ToString("N").Substring(0, 16);
                Preferences.Set("android_id", id);
            }

            return id;
        }
    }
}
