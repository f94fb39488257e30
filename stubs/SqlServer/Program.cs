// Stand-in for a SQL Server, not Microsoft's: starts the TDS server of TdsServer.cs.
// Usage: SqlServer.StandIn.exe PORT DATABASE_FILE
using System;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 2 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: SqlServer.StandIn.exe PORT DATABASE_FILE");
                return 2;
            }
            TdsServer server = new TdsServer(args[1], port);
            server.Start();
            Console.WriteLine("SQL Server stand-in on 127.0.0.1," + server.Port + ", database file " + args[1]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
