// Stand-in for the F.O.X attribution SDK (the vendor SDK is not rebuilt): the statics that
// SWFoxWrapper reflects on. Each call is recorded with CallRecord.
using UnityEngine;

namespace Cyz
{
    public static class Fox
    {
        public static void activate(FoxConfig config)
        {
            CallRecord.Add("Fox", "activate", config);
        }

        public static void trackInstall()
        {
            CallRecord.Add("Fox", "trackInstall");
        }

        public static void trackSession()
        {
            CallRecord.Add("Fox", "trackSession");
        }

        public static void trackEvent(FoxEvent foxEvent)
        {
            CallRecord.Add("Fox", "trackEvent", foxEvent);
        }
    }
}
