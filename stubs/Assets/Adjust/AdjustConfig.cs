// Stand-in for the Adjust SDK's config (the vendor SDK is not rebuilt). The environment is an
// int (0 sandbox, 1 production, as SWAdjustWrapper passes it): CoreCLR's
// Activator.CreateInstance does not convert an int argument to an enum parameter.
using UnityEngine;

namespace com.adjust.sdk
{
    public class AdjustConfig
    {
        public readonly string appToken;
        public readonly int environment;
        public readonly bool suppressLogLevel;
        public int logLevel;
        public bool sendInBackground;
        public bool eventBufferingEnabled;
        public bool launchDeferredDeeplink;

        public AdjustConfig(string appToken, int environment, bool suppressLogLevel)
        {
            this.appToken = appToken;
            this.environment = environment;
            this.suppressLogLevel = suppressLogLevel;
        }

        /// <summary>
        /// The Adjust SDK's setLogLevel takes its AdjustLogLevel enum; this stub takes a plain int.
        /// </summary>
        public void setLogLevel(int logLevel)
        {
            CallRecord.Add("AdjustConfig", "setLogLevel", logLevel);
            this.logLevel = logLevel;
        }

        public void setSendInBackground(bool sendInBackground)
        {
            CallRecord.Add("AdjustConfig", "setSendInBackground", sendInBackground);
            this.sendInBackground = sendInBackground;
        }

        public void setEventBufferingEnabled(bool eventBufferingEnabled)
        {
            CallRecord.Add("AdjustConfig", "setEventBufferingEnabled", eventBufferingEnabled);
            this.eventBufferingEnabled = eventBufferingEnabled;
        }

        public void setLaunchDeferredDeeplink(bool launchDeferredDeeplink)
        {
            CallRecord.Add("AdjustConfig", "setLaunchDeferredDeeplink", launchDeferredDeeplink);
            this.launchDeferredDeeplink = launchDeferredDeeplink;
        }

        public override string ToString()
        {
            return "AdjustConfig(appToken=" + appToken + ", environment=" + environment
                + ", suppressLogLevel=" + Text(suppressLogLevel) + ", logLevel=" + logLevel
                + ", sendInBackground=" + Text(sendInBackground)
                + ", eventBufferingEnabled=" + Text(eventBufferingEnabled)
                + ", launchDeferredDeeplink=" + Text(launchDeferredDeeplink) + ")";
        }

        private static string Text(bool value)
        {
            return value ? "true" : "false";
        }
    }
}
