// Stand-in for the servers that are not here: serves every host on 127.0.0.1 until it is killed.
using System;
using System.Threading;

namespace Servers
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            StandInServers servers = StandInServers.Start(args.Length > 0 ? int.Parse(args[0]) : 5080);
            Console.WriteLine("serving " + string.Join(", ", StandInServers.Hosts) + " at http://127.0.0.1:" + servers.Port + "/");
            foreach (GameAccount account in servers.GameAccounts)
            {
                Console.WriteLine("game account " + account.Account + "/" + account.Password + " uid " + account.Uid + " bind code " + account.BindCode);
            }
            foreach (SdkAccount account in servers.SdkAccounts)
            {
                Console.WriteLine("sdk account uid " + account.Uid + " token " + account.Token + (account.Verified ? " (verified)" : " (guest)"));
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
