// Stand-in for the Mobile Center SDK 0.x (Microsoft.Azure.Mobile.MobileCenter, .Analytics.Analytics,
// .Crashes.Crashes): an analytics service, not rebuilt; Start records the services asked for and
// nothing is sent.
using System;

namespace Microsoft.Azure.Mobile
{
    public static class MobileCenter
    {
        public static Type[] StartedServices { get; private set; } = new Type[0];

        public static void Start(string appSecret, params Type[] services)
        {
            StartedServices = services;
        }
    }
}

namespace Microsoft.Azure.Mobile.Analytics
{
    public static class Analytics
    {
    }
}

namespace Microsoft.Azure.Mobile.Crashes
{
    public static class Crashes
    {
    }
}
