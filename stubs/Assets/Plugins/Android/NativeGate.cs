// Stand-in for the game's Android native gate, solroria.game.hos.NativeGate on the device (the
// device is not rebuilt): the native bridge's downstream calls that no .NET class takes. It records
// each call; a reply, as the SDK side would send it, the host gives with NativeBridge.DownstreamCallReturn.
using UnityEngine;

namespace solroria.game.hos
{
    public static class NativeGate
    {
        public static void notify(string target, string method, string arg)
        {
            CallRecord.Add("NativeGate", "notify", target, method, arg);
        }

        public static void call(string target, string method, string arg, string callId)
        {
            CallRecord.Add("NativeGate", "call", target, method, arg, callId);
        }

        public static string syncCall(string target, string method)
        {
            CallRecord.Add("NativeGate", "syncCall", target, method);
            return null;
        }

        public static void upstreamCallReturn(string callId, string result)
        {
            CallRecord.Add("NativeGate", "upstreamCallReturn", callId, result);
        }
    }
}
