// Stand-in for the F.O.X SDK's config (the vendor SDK is not rebuilt): the public fields that
// SWFoxWrapper sets by reflection.
namespace Cyz
{
    public class FoxConfig
    {
        public int iOSAppId;
        public string iOSAppKey;
        public string iOSAppSalt;
        public int androidAppId;
        public string androidAppKey;
        public string androidAppSalt;
        public bool isDebug;

        public override string ToString()
        {
            return "FoxConfig(iOSAppId=" + iOSAppId + ", iOSAppKey=" + iOSAppKey + ", iOSAppSalt=" + iOSAppSalt
                + ", androidAppId=" + androidAppId + ", androidAppKey=" + androidAppKey
                + ", androidAppSalt=" + androidAppSalt + ", isDebug=" + (isDebug ? "true" : "false") + ")";
        }
    }
}
