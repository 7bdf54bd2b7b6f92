// Stand-in for the game's own Android side, solroria.game.hos.AndroidSDKManager on the device (the
// device is not rebuilt): the notifications SDKManager sends that a job needs, and the message
// queue it polls. The host fills the queue with Enqueue, as the native SDK would. Each call is
// recorded with CallRecord, except polls of an empty queue (one every frame).
using System.Collections.Generic;
using UnityEngine;

namespace solroria.game.hos
{
    public static class AndroidSDKManager
    {
        private static readonly Queue<string> messages = new Queue<string>();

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
