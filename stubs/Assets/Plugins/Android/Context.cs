// Stand-in for the Android device's android.content.Context (the device is not rebuilt): the
// service name that SWSDKCore reads.
namespace android.content
{
    public static class Context
    {
        public static readonly string TELEPHONY_SERVICE = "phone";
    }
}
