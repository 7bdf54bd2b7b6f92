// Stand-in for the game's own Android side, solroria.game.hos.AndroidSDKManager on the device (the
// device is not rebuilt): every name SDKManager sends it in the android flows, and the message
// queue it polls. Nothing here answers for the native SDK: the host fills the queue with Enqueue
// (the example's `queue` line), as the native SDK would. Each call is recorded with CallRecord
// (method and arguments), except polls of an empty queue (one every frame).
using System.Collections.Generic;
using UnityEngine;

namespace solroria.game.hos
{
    public static class AndroidSDKManager
    {
        private static Queue<string> messages = new Queue<string>();

        public static void OnGameLogicAwake()
        {
            CallRecord.Add("AndroidSDKManager", "OnGameLogicAwake");
        }

        public static void onWillInitGame()
        {
            CallRecord.Add("AndroidSDKManager", "onWillInitGame");
        }

        public static void onWillCloseGame()
        {
            CallRecord.Add("AndroidSDKManager", "onWillCloseGame");
        }

        public static void onApplicationResume()
        {
            CallRecord.Add("AndroidSDKManager", "onApplicationResume");
        }

        public static void logoutSDK()
        {
            CallRecord.Add("AndroidSDKManager", "logoutSDK");
        }

        public static void loginSDK()
        {
            CallRecord.Add("AndroidSDKManager", "loginSDK");
        }

        public static void getFacebookInviteCount()
        {
            CallRecord.Add("AndroidSDKManager", "getFacebookInviteCount");
        }

        public static void getCachedAccount()
        {
            CallRecord.Add("AndroidSDKManager", "getCachedAccount");
        }

        public static void clearChachedAccount()
        {
            CallRecord.Add("AndroidSDKManager", "clearChachedAccount");
        }

        public static void hasCachedAccount()
        {
            CallRecord.Add("AndroidSDKManager", "hasCachedAccount");
        }

        public static void onUserCheckIn()
        {
            CallRecord.Add("AndroidSDKManager", "onUserCheckIn");
        }

        public static void onRequestRecrodPermission()
        {
            CallRecord.Add("AndroidSDKManager", "onRequestRecrodPermission");
        }

        public static void facebookInvite()
        {
            CallRecord.Add("AndroidSDKManager", "facebookInvite");
        }

        public static void pay(string arg)
        {
            CallRecord.Add("AndroidSDKManager", "pay", arg);
        }

        public static void facebookShare(string arg)
        {
            CallRecord.Add("AndroidSDKManager", "facebookShare", arg);
        }

        public static void facebookInvite(string arg)
        {
            CallRecord.Add("AndroidSDKManager", "facebookInvite", arg);
        }

        public static void sharePersistentPngToFacebook(string arg)
        {
            CallRecord.Add("AndroidSDKManager", "sharePersistentPngToFacebook", arg);
        }

        public static void setExtra(string arg)
        {
            CallRecord.Add("AndroidSDKManager", "setExtra", arg);
        }

        public static void onGameEvent(string arg)
        {
            CallRecord.Add("AndroidSDKManager", "onGameEvent", arg);
        }

        public static void onGuideComplete(string arg)
        {
            CallRecord.Add("AndroidSDKManager", "onGuideComplete", arg);
        }

        public static void setHelpshiftMetadata(string arg)
        {
            CallRecord.Add("AndroidSDKManager", "setHelpshiftMetadata", arg);
        }

        public static void onSystemButton(string arg)
        {
            CallRecord.Add("AndroidSDKManager", "onSystemButton", arg);
        }

        public static void onFacadeButton(string arg)
        {
            CallRecord.Add("AndroidSDKManager", "onFacadeButton", arg);
        }

        public static void Enqueue(string json)
        {
            CallRecord.Add("AndroidSDKManager", "Enqueue", json);
            lock (messages)
            {
                messages.Enqueue(json);
            }
        }

        public static string dequeueMessage()
        {
            lock (messages)
            {
                if (messages.Count == 0)
                {
                    return null;
                }
                CallRecord.Add("AndroidSDKManager", "dequeueMessage");
                return messages.Dequeue();
            }
        }
    }
}
