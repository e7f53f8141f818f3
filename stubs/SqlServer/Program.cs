// A stand-in for SQL Server for this project: it speaks TDS 7.4 (with MARS) to SqlClient on 127.0.0.1
// and stores the data in SQLite. Usage: SqlServer PORT DBFILE SCRIPTFILE (the script creates a new DBFILE).
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            Database db = Database.Open(args[1], args[2]);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new TdsConnection(client, db).Run()) { IsBackground = true }.Start();
            }
        }
    }
}
