// Stand-in for the Android device's android.content.ContentResolver (the device is not
// rebuilt): only handed to Settings.Secure.getString.
namespace android.content
{
    public class ContentResolver
    {
        public override string ToString()
        {
            return "ContentResolver";
        }
    }
}
