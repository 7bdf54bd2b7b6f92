// Stand-in for the Helpshift support SDK (the vendor SDK is not rebuilt): the one instance from
// getInstance() and the instance methods SWHelpshiftWrapper reflects on. Each call is recorded
// with CallRecord.
using System.Collections.Generic;
using UnityEngine;

namespace Helpshift
{
    public class HelpshiftSdk
    {
        private static readonly HelpshiftSdk instance = new HelpshiftSdk();

        private HelpshiftSdk()
        {
        }

        public static HelpshiftSdk getInstance()
        {
            CallRecord.Add("HelpshiftSdk", "getInstance");
            return instance;
        }

        public void install()
        {
            CallRecord.Add("HelpshiftSdk", "install");
        }

        public void updateMetaData(Dictionary<string, object> metaData)
        {
            CallRecord.Add("HelpshiftSdk", "updateMetaData", metaData);
        }

        public void showFAQs()
        {
            CallRecord.Add("HelpshiftSdk", "showFAQs");
        }

        public void showConversation()
        {
            CallRecord.Add("HelpshiftSdk", "showConversation");
        }

        public void setSDKLanguage(string locale)
        {
            CallRecord.Add("HelpshiftSdk", "setSDKLanguage", locale);
        }

        public void registerDeviceToken(string deviceToken)
        {
            CallRecord.Add("HelpshiftSdk", "registerDeviceToken", deviceToken);
        }
    }
}
