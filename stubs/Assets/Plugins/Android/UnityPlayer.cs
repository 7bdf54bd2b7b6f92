// Stand-in for the Android device's com.unity3d.player.UnityPlayer (the device is not rebuilt):
// the current activity that the SDK reaches through AndroidJavaClass. A host or a test may set
// currentActivity to null for a device without one.
namespace com.unity3d.player
{
    public static class UnityPlayer
    {
        public static UnityPlayerActivity currentActivity = new UnityPlayerActivity();
    }
}
