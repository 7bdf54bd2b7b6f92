// Stand-in for the servers that are not here (the game's server and the DalneRio SDK's servers):
// one program on 127.0.0.1 that serves every host by its Host header, until it is killed.
using System;
using System.Threading;

namespace Servers
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            StandInServers servers = StandInServers.Start(port);
            foreach (string host in StandInServers.Hosts)
            {
                Console.WriteLine("serving " + host + " at http://127.0.0.1:" + servers.Port + "/");
            }
            foreach (GameAccount account in servers.GameAccounts)
            {
                Console.WriteLine("game account " + account.Account + "/" + account.Password + " uid " + account.Uid
                    + " bind code " + account.BindCode);
            }
            foreach (SdkAccount account in servers.SdkAccounts)
            {
                Console.WriteLine("sdk account uid " + account.Uid + " token " + account.Token
                    + (account.Verified ? " (verified)" : " (guest)"));
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
