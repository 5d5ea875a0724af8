// A stand-in for SQL Server, for the Data library's jobs and tests on machines without SQL Server.
// It listens on 127.0.0.1, speaks enough TDS 7.4 for SqlClient, and runs every statement on a
// SQLite database file through Microsoft.Data.Sqlite; results come from SQLite.
// Start: dotnet SqlServerStandIn.dll PORT DATABASE-FILE
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: SqlServerStandIn PORT DATABASE-FILE");
                return 2;
            }
            string database = Path.GetFullPath(args[1]);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}, database {database}");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(() => Session.Serve(client, database)) { IsBackground = true }.Start();
            }
        }
    }
}
