// Stand-in for the game's Android native gate, solroria.game.hos.NativeGate on the device (the
// device is not rebuilt): the native bridge's notifies that no .NET class takes. It records each one.
using UnityEngine;

namespace solroria.game.hos
{
    public static class NativeGate
    {
        public static void notify(string target, string method, string arg)
        {
            CallRecord.Add("NativeGate", "notify", target, method, arg);
        }
    }
}
