// Stand-in for the Plugin.DeviceInfo package (not served by NuGet): only GenerateAppId, which the
// app sends with the push token.
using System;

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static DeviceInfoImplementation Current { get; } = new DeviceInfoImplementation();
    }

    public class DeviceInfoImplementation
    {
        /// <summary>A new unique id on every call.</summary>
        public string GenerateAppId(bool usingPhoneId = false, string prefix = null, string suffix = null)
        {
            return prefix + Guid.NewGuid().ToString("N") + suffix;
        }
    }
}
