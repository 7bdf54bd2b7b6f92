// Stand-in for the Android device's game activity (the device is not rebuilt): runOnUiThread
// runs the runnable at once, and the activity hands out the content resolver and, for
// Context.TELEPHONY_SERVICE, the telephony manager. Each call is recorded with CallRecord.
using android.content;
using android.telephony;
using UnityEngine;

namespace com.unity3d.player
{
    public class UnityPlayerActivity
    {
        private readonly ContentResolver contentResolver = new ContentResolver();
        private readonly TelephonyManager telephonyManager = new TelephonyManager();

        public void runOnUiThread(AndroidJavaRunnable runnable)
        {
            CallRecord.Add("UnityPlayerActivity", "runOnUiThread", runnable);
            runnable();
        }

        public ContentResolver getContentResolver()
        {
            CallRecord.Add("UnityPlayerActivity", "getContentResolver");
            return contentResolver;
        }

        public object getSystemService(string name)
        {
            CallRecord.Add("UnityPlayerActivity", "getSystemService", name);
            return name == Context.TELEPHONY_SERVICE ? telephonyManager : null;
        }

        public override string ToString()
        {
            return "UnityPlayerActivity";
        }
    }
}
